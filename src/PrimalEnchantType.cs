/// <summary>
/// Five break enchants, BreakMoon at 0 to BreakRandom at 4; there is no None value.
/// </summary>
public enum PrimalEnchantType
{
	BreakMoon,
	BreakStar,
	BreakSun,
	BreakPower,
	BreakRandom
}
