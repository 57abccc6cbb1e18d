/// <summary>
/// Event lifecycle from Pending at 0 to Completed at 2, so an unset status reads as Pending.
/// </summary>
public enum BattleEventStatus
{
	Pending,
	Progressing,
	Completed
}
