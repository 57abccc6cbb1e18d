/// <summary>
/// Primal effects with None at 0; Destroy, Gain and Steal each come in Moon, Star, Sun and Random
/// forms.
/// </summary>
public enum PrimalEffectType
{
	None,
	Damage,
	Shield,
	Heal,
	StealHealth,
	BreakShield,
	DestroyMoon,
	DestroyStar,
	DestroySun,
	DestroyRandom,
	GainMoon,
	GainStar,
	GainSun,
	GainRandom,
	StealMoon,
	StealStar,
	StealSun,
	StealRandom
}
