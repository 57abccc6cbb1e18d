/// <summary>
/// Trigger events, None at 0; BreakSun to BreakPower are 2 to 5, an order unlike
/// PrimalEnchantType's.
/// </summary>
public enum TriggerEventType
{
	None,
	EndTurn,
	BreakSun,
	BreakMoon,
	BreakStar,
	BreakPower,
	Attack,
	EnemyHeal,
	EnemyShield,
	ReceiveDamage,
	ReceiveHeal,
	ReceiveShield,
	ReceiveShieldBreak,
	BreakShield,
	Dodge,
	DealCritical,
	ReceiveLifeSteal,
	LifeSteal
}
