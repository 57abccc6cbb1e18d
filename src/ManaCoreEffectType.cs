/// <summary>
/// Eight mana core effects valued 0 to 7, with None as the zero default.
/// </summary>
public enum ManaCoreEffectType
{
	None,
	Damage,
	Heal,
	Shield,
	GainStar,
	GainSun,
	GainMoon,
	GainRandom
}
