/// <summary>
/// Twelve battle event kinds, Damage at 0 up to Burn at 11, in declaration order.
/// </summary>
public enum BattleEventType
{
	Damage,
	Heal,
	Shield,
	GainResources,
	DestroyResources,
	StealResources,
	ConvertResources,
	StealHealth,
	BreakShield,
	BreakBoardGems,
	ConsumeResources,
	Burn
}
