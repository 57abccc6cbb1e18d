/*
 * One slot of a side: the creature in it, its index in the team and whether the slot holds one.
 * The team editor's slots and picker cards each carry one for the creature they show. In battle it
 * also holds the creature's stats, worked out by CalculateStats from its level, spirit grade, part
 * passives and meta crystal, its equipped cores, its skill cost and readiness, and the formulas of
 * what its skills, triggers, primal core and mana core do.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AxieState
{
	public Axie axie;
	public int axieIndex;
	public bool hasAxie;
	public string config;

	public int initialHealth;
	public int initialSpeed;
	public int initialSkill;
	public int initialMorale;
	public int finalHealth;
	public int finalSpeed;
	public int finalSkill;
	public int finalMorale;
	public int maxHealth;
	public int damagePower;
	public int healingPower;
	public int shieldingPower;
	public float skillAffinity;
	public float dodgeFactor;
	public float accuracyFactor;
	public float criticalFactor;
	public float defenseFactor;
	public float damageIncrease;
	public float healIncrease;
	public float shieldIncrease;
	public BoardModifier initialSkillRequirement;
	public BoardModifier finalSkillRequirement;
	public BoardModifier realTimeSkillRequirement;
	public bool skillReady;
	public int skillCastCount;
	public int manaCharge;

	[NonSerialized] public MetaObj meta;
	[NonSerialized] public ManaCoreObj manaCore;
	[NonSerialized] public AxieMixerController mixerController;

	/// <summary>
	/// Base stats grow with level and spirit grade; the creature's own passives and crystal traits
	/// and the given modifier (the other side's debuffs) are added to them.
	/// </summary>
	public void CalculateStats(StatModifier modifier)
	{
		BattleFactorObj factors = AxieDatabaseHelper.GetBattleFactors();
		float gradeFactor = 1f + factors.spiritGradeFactor * axie.spiritGrade;
		int levelSteps = Mathf.Max(0, axie.level - 1);
		initialHealth = Mathf.RoundToInt((factors.baseHealth + factors.healthPerLevel * levelSteps) * gradeFactor);
		initialSpeed = Mathf.RoundToInt((factors.baseSpeed + factors.speedPerLevel * levelSteps) * gradeFactor);
		initialSkill = Mathf.RoundToInt((factors.baseSkill + factors.skillPerLevel * levelSteps) * gradeFactor);
		initialMorale = Mathf.RoundToInt((factors.baseMorale + factors.moralePerLevel * levelSteps) * gradeFactor);

		float[] stats = { initialHealth + modifier.health, initialSpeed + modifier.speed, initialSkill + modifier.skill, initialMorale + modifier.morale };
		float maxHealthIncrease = 0f, affinity = 0f, dodge = 0f, critical = 0f;
		accuracyFactor = 0f;
		damageIncrease = healIncrease = shieldIncrease = 0f;
		defenseFactor = factors.baseDefense;
		foreach (PassiveSkillEffectBase passive in GetPassiveEffects())
		{
			string name = passive.passiveEffectType.ToString();
			int stat = StatIndex(name.Substring(name.StartsWith("Swap") ? 4 : 3));
			if (name.StartsWith("Inc") && stat >= 0)
			{
				stats[stat] += passive.factor;
			}
			else if (name.StartsWith("Swap"))
			{
				string[] pair = name.Substring(4).Split("To");
				stats[StatIndex(pair[0])] -= passive.factor;
				stats[StatIndex(pair[1])] += passive.factor;
			}
			switch (passive.passiveEffectType)
			{
				case PassiveSkillEffectType.IncMaxHealth: maxHealthIncrease += passive.factor; break;
				case PassiveSkillEffectType.IncDamage: damageIncrease += passive.factor; break;
				case PassiveSkillEffectType.IncHealPower: healIncrease += passive.factor; break;
				case PassiveSkillEffectType.IncShieldPower: shieldIncrease += passive.factor; break;
				case PassiveSkillEffectType.IncSkillAffinity: affinity += passive.factor; break;
				case PassiveSkillEffectType.IncDodgeRate: dodge += passive.factor; break;
				case PassiveSkillEffectType.IncAccuracyRate: accuracyFactor += passive.factor; break;
				case PassiveSkillEffectType.IncCriticalRate: critical += passive.factor; break;
				case PassiveSkillEffectType.IncDefenseRate: defenseFactor += passive.factor; break;
			}
		}
		finalHealth = Mathf.Max(1, Mathf.RoundToInt(stats[0]));
		finalSpeed = Mathf.Max(0, Mathf.RoundToInt(stats[1]));
		finalSkill = Mathf.Max(0, Mathf.RoundToInt(stats[2]));
		finalMorale = Mathf.Max(0, Mathf.RoundToInt(stats[3]));

		maxHealth = Mathf.RoundToInt(finalHealth * (1f + maxHealthIncrease));
		damagePower = finalSkill;
		healingPower = finalMorale;
		shieldingPower = finalMorale;
		skillAffinity = Mathf.Clamp(finalSkill * factors.skillAffinityPerSkill + affinity, 0f, factors.maxSkillAffinity);
		dodgeFactor = finalSpeed * factors.dodgePerSpeed + dodge;
		criticalFactor = finalMorale * factors.criticalPerMorale + critical;

		initialSkillRequirement = new BoardModifier();
		foreach (AxieSkillBase skill in GetPartSkills())
		{
			initialSkillRequirement.MergeModifier(skill.GetSkillRequirement());
		}
		finalSkillRequirement = new BoardModifier();
		for (int i = 0; i < 3; i++)
		{
			finalSkillRequirement.gemModifiers[i] = Mathf.RoundToInt(initialSkillRequirement.gemModifiers[i] * (1f - skillAffinity));
		}
		realTimeSkillRequirement = new BoardModifier();
		realTimeSkillRequirement.MergeModifier(finalSkillRequirement);
	}

	/// <summary>
	/// The skills of the creature's parts at the levels they may use; none for an empty slot.
	/// </summary>
	public List<AxieSkillBase> GetPartSkills()
	{
		List<AxieSkillBase> skills = new List<AxieSkillBase>();
		if (axie != null && axie.parts != null)
		{
			foreach (Part part in axie.parts)
			{
				AxieSkillBase skill = part != null ? part.GetAxieSkillBase(axie.isMonster) : null;
				if (skill != null)
				{
					skills.Add(skill);
				}
			}
		}
		return skills;
	}

	/// <summary>
	/// The passives of the parts' skills and the traits of the meta crystal that name a passive.
	/// </summary>
	public List<PassiveSkillEffectBase> GetPassiveEffects()
	{
		List<PassiveSkillEffectBase> passives = new List<PassiveSkillEffectBase>();
		foreach (AxieSkillBase skill in GetPartSkills())
		{
			if (skill.passiveEffects != null)
			{
				passives.AddRange(skill.passiveEffects);
			}
		}
		if (meta != null)
		{
			foreach (MetaTraitObj trait in meta.traits)
			{
				if (Enum.TryParse(trait.type, out PassiveSkillEffectType type))
				{
					passives.Add(new PassiveSkillEffectBase { passiveEffectType = type, factor = trait.factor });
				}
			}
		}
		return passives;
	}

	/// <summary>
	/// Health 0, Speed 1, Skill 2, Morale 3; -1 for any other name.
	/// </summary>
	private static int StatIndex(string statName)
	{
		string[] stats = { "Health", "Speed", "Skill", "Morale" };
		for (int i = 0; i < stats.Length; i++)
		{
			if (statName == stats[i])
			{
				return i;
			}
		}
		return -1;
	}
}
