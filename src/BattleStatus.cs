/// <summary>
/// Battle lifecycle with NotStarted as the zero default and End at 2.
/// </summary>
public enum BattleStatus
{
	NotStarted,
	Started,
	End
}
