/// <summary>
/// Start, progress and end hooks, each given the battle controller; the first two report a bool.
/// </summary>
public interface BattleEventBase
{
	bool StartEvent(AxieBattleController controller);

	bool ProgressEvent(AxieBattleController controller);

	void EndEvent(AxieBattleController controller);
}
