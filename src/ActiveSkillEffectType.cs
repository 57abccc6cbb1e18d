/*
 * Active skill effects from None at 0 to Burn at 29; Gain, Steal and Destroy come in Moon, Star,
 * Sun and Random forms, and Convert covers all six ordered pairs.
 */
using System;
using System.Runtime.CompilerServices;

[Serializable]
public enum ActiveSkillEffectType
{
	None,
	Damage,
	Shield,
	Heal,
	BreakShield,
	StealHealth,
	GainMoon,
	GainStar,
	GainSun,
	GainRandom,
	StealMoon,
	StealStar,
	StealSun,
	StealRandom,
	DestroyMoon,
	DestroyStar,
	DestroySun,
	DestroyRandom,
	ConvertMoonToStar,
	ConvertMoonToSun,
	ConvertStarToMoon,
	ConvertStarToSun,
	ConvertSunToMoon,
	ConvertSunToStar,
	BreakMoon,
	BreakStar,
	BreakSun,
	BreakPower,
	BreakRandom,
	Burn
}
