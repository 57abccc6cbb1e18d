/// <summary>
/// Passive skill effects with None as the zero default, so IncHealth is 1 here but 0 in
/// MetaTraitType.
/// </summary>
public enum PassiveSkillEffectType
{
	None,
	IncHealth,
	IncSpeed,
	IncSkill,
	IncMorale,
	DecHealth,
	DecSpeed,
	DecSkill,
	DecMorale,
	SwapHealthToSpeed,
	SwapHealthToSkill,
	SwapHealthToMorale,
	SwapSpeedToHealth,
	SwapSpeedToSkill,
	SwapSpeedToMorale,
	SwapSkillToHealth,
	SwapSkillToSpeed,
	SwapSkillToMorale,
	SwapMoraleToHealth,
	SwapMoraleToSpeed,
	SwapMoraleToSkill,
	IncMaxHealth,
	IncDamage,
	IncHealPower,
	IncShieldPower,
	/// <summary>
	/// IncSkillAffinity (25) comes before IncDodgeRate (26) here, reversing the MetaTraitType
	/// order.
	/// </summary>
	IncSkillAffinity,
	IncDodgeRate,
	IncAccuracyRate,
	IncCriticalRate,
	IncDefenseRate,
	IncSun,
	IncMoon,
	IncStar,
	IncPower
}
