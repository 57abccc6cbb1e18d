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
	[NonSerialized] public PlayerState playerState;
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
	/// Ready when the slot holds a creature that has not cast this turn and the resources cover its
	/// skill's cost.
	/// </summary>
	public void CheckSkillReady(int[] resources)
	{
		skillReady = hasAxie && skillCastCount == 0 && realTimeSkillRequirement != null;
		for (int i = 0; skillReady && i < 3; i++)
		{
			skillReady = resources[i] >= realTimeSkillRequirement.gemModifiers[i];
		}
	}

	/// <summary>
	/// The shield the creature brings into battle; 0 for an empty slot.
	/// </summary>
	public BattleActionResult CalculateShieldEffect()
	{
		int shield = hasAxie ? Mathf.RoundToInt(shieldingPower * AxieDatabaseHelper.GetBattleFactors().startShieldFactor) : 0;
		return new BattleActionResult { shieldAmount = shield };
	}

	public PrimalEnchantBaseObj GetPrimalEnchantBase()
	{
		return axie != null && axie.primalCore != null && axie.primalCore.primalCoreObj != null ? axie.primalCore.primalCoreObj.primalEnchantBase : null;
	}

	public float GetDamageIncrease()
	{
		return damageIncrease + GetModeFactor(ModeType.MightSurge);
	}

	/// <summary>
	/// amount times factor, raised by the increase and by the bonus of the charged mana core
	/// effects of that type; a mana core bonus is logged under the given name.
	/// </summary>
	public int CalculateBuffedAmountWithManaCoreLog(int amount, float increase, float factor, ManaCoreEffectType effectType, string logName)
	{
		float manaBonus = 0f;
		foreach (ManaCoreEffectBaseObj effect in GetManaCoreEffects())
		{
			if (effect.GetEffectType() == effectType && effect.threshold <= manaCharge)
			{
				manaBonus += effect.factor;
			}
		}
		int buffed = Mathf.RoundToInt(amount * factor * (1f + increase + manaBonus));
		if (manaBonus > 0f && buffed > 0)
		{
			Debug.Log(logName + ": mana core " + effectType + " +" + Mathf.RoundToInt(manaBonus * 100f) + "% gives " + buffed);
		}
		return buffed;
	}

	/// <summary>
	/// Power gems broken by a creature with a primal core do what the core's effects say, each
	/// effect once per gem.
	/// </summary>
	public BattleActionResult CalculatePrimalEffectResult(int powerCount, PlayerState target, float accuracy, float critical, float damageModifier)
	{
		List<(ActiveSkillEffectType, float)> effects = new List<(ActiveSkillEffectType, float)>();
		foreach (PrimalEffectBaseObj effect in axie.primalCore.primalCoreObj.GetPrimalEffectBases())
		{
			if (Enum.TryParse(effect.effectType, out ActiveSkillEffectType type))
			{
				effects.Add((type, effect.factor * powerCount));
			}
		}
		return CalculateActionResult(effects, target, accuracy, critical, damageModifier, "Primal Attack");
	}

	/// <summary>
	/// What the matched trigger effects do together; a trigger does not set off further triggers.
	/// </summary>
	public BattleActionResult CalculateTriggerEventResult(List<TriggerSkillEffectBase> triggers, PlayerState source, PlayerState target, float damageModifier)
	{
		List<(ActiveSkillEffectType, float)> effects = new List<(ActiveSkillEffectType, float)>();
		foreach (TriggerSkillEffectBase trigger in triggers)
		{
			effects.Add((trigger.triggerEffectType, trigger.factor));
		}
		BattleActionResult result = CalculateActionResult(effects, target, accuracyFactor, criticalFactor, damageModifier, "Trigger");
		result.shouldTrigger = false;
		return result;
	}

	/// <summary>
	/// What the active effects of the parts' skills do together when the creature casts.
	/// </summary>
	public BattleActionResult CalculateSkillResult(PlayerState target, float damageModifier)
	{
		List<(ActiveSkillEffectType, float)> effects = new List<(ActiveSkillEffectType, float)>();
		foreach (AxieSkillBase skill in GetPartSkills())
		{
			foreach (ActiveSkillEffectBase effect in skill.activeEffects ?? new List<ActiveSkillEffectBase>())
			{
				effects.Add((effect.activeEffectType, effect.factor));
			}
		}
		return CalculateActionResult(effects, target, accuracyFactor, criticalFactor, damageModifier, "Skill");
	}

	/// <summary>
	/// Damage, burn and life steal scale with damage power and the damage modifier, heal with healing
	/// power, shield with shielding power, each times the sum of its factors; resource and gem
	/// effects count their factor in resources or gems, Random picking one type.
	/// </summary>
	private BattleActionResult CalculateActionResult(List<(ActiveSkillEffectType type, float factor)> effects, PlayerState target, float accuracy, float critical, float damageModifier, string logName)
	{
		float damage = 0f, heal = 0f, shield = 0f, steal = 0f, burn = 0f, breakShield = 0f;
		BoardModifier gain = new BoardModifier(), destroy = new BoardModifier(), breakGems = new BoardModifier();
		BattleActionResult resources = new BattleActionResult();
		foreach ((ActiveSkillEffectType type, float factor) in effects)
		{
			string name = type.ToString();
			int amount = Mathf.RoundToInt(factor);
			switch (type)
			{
				case ActiveSkillEffectType.None: break;
				case ActiveSkillEffectType.Damage: damage += factor; break;
				case ActiveSkillEffectType.Heal: heal += factor; break;
				case ActiveSkillEffectType.Shield: shield += factor; break;
				case ActiveSkillEffectType.StealHealth: steal += factor; break;
				case ActiveSkillEffectType.Burn: burn += factor; break;
				case ActiveSkillEffectType.BreakShield: breakShield += factor; break;
				default:
					if (name.StartsWith("Gain"))
					{
						gain.gemModifiers[GemIndex(name.Substring(4), 3)] += amount;
					}
					else if (name.StartsWith("Destroy"))
					{
						destroy.gemModifiers[GemIndex(name.Substring(7), 3)] += amount;
					}
					else if (name.StartsWith("Break"))
					{
						breakGems.gemModifiers[GemIndex(name.Substring(5), 4)] += amount;
					}
					else if (name.StartsWith("Steal"))
					{
						int index = GemIndex(name.Substring(5), 3);
						resources.stealResourcesReduce.Add(OneResource(index, amount));
						resources.stealResourcesGain.Add(OneResource(index, amount));
					}
					else if (name.StartsWith("Convert"))
					{
						string[] pair = name.Substring(7).Split("To");
						resources.convertResourcesReduce.Add(OneResource(GemIndex(pair[0], 3), amount));
						resources.convertResourcesGain.Add(OneResource(GemIndex(pair[1], 3), amount));
					}
					break;
			}
		}

		float increase = GetDamageIncrease();
		BattleActionResult result = damage > 0f
			? target.CalculateReceiveDamage(CalculateBuffedAmountWithManaCoreLog(damagePower, increase, damage, ManaCoreEffectType.Damage, logName), accuracy, critical, damageModifier)
			: new BattleActionResult { shouldTrigger = true };
		result.healAmount = CalculateBuffedAmountWithManaCoreLog(healingPower, healIncrease + GetModeFactor(ModeType.HealSurge), heal, ManaCoreEffectType.Heal, logName);
		result.shieldAmount = CalculateBuffedAmountWithManaCoreLog(shieldingPower, shieldIncrease + GetModeFactor(ModeType.ShieldSurge), shield, ManaCoreEffectType.Shield, logName);
		result.stealHealthDamage = Mathf.RoundToInt(CalculateBuffedAmountWithManaCoreLog(damagePower, increase, steal, ManaCoreEffectType.Damage, logName) * damageModifier);
		result.stealHealthHeal = result.stealHealthDamage;
		result.burnDamage = Mathf.RoundToInt(CalculateBuffedAmountWithManaCoreLog(damagePower, increase, burn, ManaCoreEffectType.Damage, logName) * damageModifier);
		result.breakShieldFactor = breakShield;
		result.gainResources = gain;
		result.destroyResources = destroy;
		result.breakBoardGems = breakGems;
		result.stealResourcesReduce = resources.stealResourcesReduce;
		result.stealResourcesGain = resources.stealResourcesGain;
		result.convertResourcesReduce = resources.convertResourcesReduce;
		result.convertResourcesGain = resources.convertResourcesGain;
		return result;
	}

	/// <summary>
	/// The resources that the mana core's gain effects give when its charge passes from fromCharge
	/// to toCharge; from -1 to 0 gives those of the start of battle.
	/// </summary>
	public BoardModifier GetManaCoreGains(int fromCharge, int toCharge)
	{
		BoardModifier gains = new BoardModifier();
		foreach (ManaCoreEffectBaseObj effect in GetManaCoreEffects())
		{
			string name = effect.GetEffectType().ToString();
			if (name.StartsWith("Gain") && effect.threshold > fromCharge && effect.threshold <= toCharge)
			{
				gains.gemModifiers[GemIndex(name.Substring(4), 3)] += Mathf.RoundToInt(effect.factor);
			}
		}
		return gains;
	}

	/// <summary>
	/// The resource index (Moon 0, Star 1, Sun 2) whose gains charge the mana core; -1 without one.
	/// </summary>
	public int GetManaCoreResourceIndex()
	{
		return manaCore != null && manaCore.manaCoreBase != null ? GemIndex(manaCore.manaCoreBase.manaColor, 0, -1) : -1;
	}

	public AxieStateHeader ConvertToStateData()
	{
		AxieStateHeader header = new AxieStateHeader
		{
			axie = axie,
			axieId = axie != null ? axie.id : "",
			initialHealth = initialHealth, initialSpeed = initialSpeed, initialSkill = initialSkill, initialMorale = initialMorale,
			finalHealth = finalHealth, finalSpeed = finalSpeed, finalSkill = finalSkill, finalMorale = finalMorale,
			maxHealth = maxHealth, damagePower = damagePower, healingPower = healingPower, shieldingPower = shieldingPower,
			skillAffinity = skillAffinity, dodgeFactor = dodgeFactor, accuracyFactor = accuracyFactor,
			criticalFactor = criticalFactor, defenseFactor = defenseFactor,
			initialSkillRequirement = initialSkillRequirement, finalSkillRequirement = finalSkillRequirement,
			manaCoreEffects = new List<ManaCoreStateHeader>()
		};
		PrimalCoreObj primalCore = axie != null && axie.primalCore != null ? axie.primalCore.primalCoreObj : null;
		if (primalCore != null)
		{
			PrimalEnchantBaseObj enchant = GetPrimalEnchantBase();
			header.primalCore = new PrimalCoreStateHeader
			{
				accountItemId = primalCore.accountItemObj != null ? primalCore.accountItemObj.id : "",
				name = primalCore.primalCoreBase != null ? primalCore.primalCoreBase.name : "",
				grade = primalCore.grade,
				enchantType = enchant != null ? enchant.type : ""
			};
		}
		if (manaCore != null)
		{
			header.manaCore = new ManaCoreStateHeader
			{
				accountItemId = manaCore.accountItemObj != null ? manaCore.accountItemObj.id : "",
				name = manaCore.manaCoreBase != null ? manaCore.manaCoreBase.name : "",
				grade = manaCore.grade
			};
			foreach (ManaCoreEffectBaseObj effect in GetManaCoreEffects())
			{
				header.manaCoreEffects.Add(new ManaCoreStateHeader { effectType = effect.effectType, factor = effect.factor, threshold = effect.threshold });
			}
		}
		return header;
	}

	private List<ManaCoreEffectBaseObj> GetManaCoreEffects()
	{
		return manaCore != null ? manaCore.GetManaCoreEffectBases() : new List<ManaCoreEffectBaseObj>();
	}

	private float GetModeFactor(ModeType modeType)
	{
		return playerState != null ? ModeHelper.GetModeFactor(playerState.gameModes, modeType) : 0f;
	}

	private static BoardModifier OneResource(int index, int amount)
	{
		BoardModifier modifier = new BoardModifier();
		modifier.gemModifiers[index] = amount;
		return modifier;
	}

	/// <summary>
	/// Moon 0, Star 1, Sun 2, Power 3; Random one of the first randomCount; anything else gives
	/// fallback.
	/// </summary>
	private static int GemIndex(string gemName, int randomCount, int fallback = 0)
	{
		switch (gemName)
		{
			case "Moon": return 0;
			case "Star": return 1;
			case "Sun": return 2;
			case "Power": return 3;
			case "Random": return randomCount > 0 ? UnityEngine.Random.Range(0, randomCount) : fallback;
			default: return fallback;
		}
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
