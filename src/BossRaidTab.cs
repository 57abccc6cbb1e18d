/// <summary>
/// Three boss raid tabs valued 0 to 2; Active is the default.
/// </summary>
public enum BossRaidTab
{
	Active,
	MyRaids,
	Completed
}
