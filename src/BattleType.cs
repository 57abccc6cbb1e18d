/// <summary>
/// Six battle modes valued 0 to 5; WildHunt is 0 and so the default for unset values.
/// </summary>
public enum BattleType
{
	WildHunt,
	BossRaid,
	Arena,
	ChallengeDojo,
	SparDojo,
	SparArena
}
