/*
 * The factors of the battle formulas: a creature's base stats and their growth per level and
 * spirit grade, how speed, skill and morale turn into dodge, skill cost reduction and critical
 * chance, the critical multiplier, the base defense, the start shield and the turns a burn lasts.
 */
using System;

[Serializable]
public class BattleFactorObj
{
	public float baseHealth;
	public float healthPerLevel;
	public float baseSpeed;
	public float speedPerLevel;
	public float baseSkill;
	public float skillPerLevel;
	public float baseMorale;
	public float moralePerLevel;
	public float spiritGradeFactor;
	public float skillAffinityPerSkill;
	public float maxSkillAffinity;
	public float dodgePerSpeed;
	public float criticalPerMorale;
	public float criticalMultiplier;
	public float baseDefense;
	public float startShieldFactor;
	public int burnTicks;
}
