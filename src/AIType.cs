/// <summary>
/// How well the computer plays a side: Easy takes the first move it finds, Normal and Hard score
/// every move.
/// </summary>
public enum AIType
{
	Easy,
	Normal,
	Hard
}
