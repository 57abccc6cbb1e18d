/// <summary>
/// Four ways a lobby request can be shown, InlineMutation at 0 to SceneTransition at 3.
/// </summary>
public enum LobbyRequestVisualMode
{
	InlineMutation,
	PanelRefresh,
	BlockingOperation,
	SceneTransition
}
