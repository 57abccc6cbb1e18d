/*
 * Builds the player-facing text for skill and enchant effects from fixed format strings keyed by
 * effect enum. The static constructor fills all six lookup tables once, before the first use of
 * any member, and the getters only read them afterwards. Active, passive and enchant descriptions
 * pass a numeric factor through String.Format, while trigger labels and enchant names are returned
 * as stored. Two further helpers read and rewrite the evolution suffix on part ids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SkillDescHelper
{

    /// <summary>
    /// Maps each active effect type to its format string. Every value the game can show needs an
    /// entry, because the getters index the table directly and an absent key throws
    /// KeyNotFoundException.
    /// </summary>
    private static Dictionary<ActiveSkillEffectType, String> activeEffectFormatMap;

    /// <summary>
    /// Passive effect formats, mixing fractional factors shown as percentages with flat amounts
    /// printed as given.
    /// </summary>
    private static Dictionary<PassiveSkillEffectType, String> passiveEffectFormatMap;

    /// <summary>
    /// Bracketed trigger labels with no placeholder.
    /// </summary>
    private static Dictionary<TriggerEventType, String> triggerEffectFormatMap;

    /// <summary>
    /// The three enchant tables hold only the five block-crushing enchant types; asking for any
    /// other PrimalEnchantType throws KeyNotFoundException.
    /// </summary>
    private static Dictionary<PrimalEnchantType, String> enchantTypeTriggerMap;

    private static Dictionary<PrimalEnchantType, String> enchantTypeDescMap;

    private static Dictionary<PrimalEnchantType, String> enchantTypeNameMap;

    /// <summary>
    /// Every stored trigger text is "On Matching Blocks" with no placeholder, so factor never
    /// appears in the result.
    /// </summary>
    public static String GetEnchantTypeTrigger(PrimalEnchantType primalEnchantType, float factor)
    {
        return String.Format(enchantTypeTriggerMap[primalEnchantType], factor);
    }

    /// <summary>
    /// e.g. BreakSun with factor 3 gives "Crushes 3 Sun blocks".
    /// </summary>
    public static String GetEnchantTypeDesc(PrimalEnchantType primalEnchantType, float factor)
    {
        return String.Format(enchantTypeDescMap[primalEnchantType], factor);
    }

    public static String GetEnchantTypeName(PrimalEnchantType primalEnchantType)
    {
        return enchantTypeNameMap[primalEnchantType];
    }

    /// <summary>
    /// Percentage formats multiply by 100 and round, so Damage with 1.5 gives "Deals 150% damage".
    /// Count formats print the factor as it is, so BreakMoon with 2 gives "Crushes 2 Moon blocks".
    /// </summary>
    public static String GetActiveSkillDesc(ActiveSkillEffectType activeEffectType, float factor)
    {
        return String.Format(activeEffectFormatMap[activeEffectType], factor);
    }

    /// <summary>
    /// For block-chance entries the factor is already in percent: IncMoon with 5 gives "Increase
    /// chance of Moon blocks by 5%", whereas IncDodgeRate needs 0.05 to read "Increase Dodge Rate
    /// by 5%".
    /// </summary>
    public static String GetPassiveSkillDesc(PassiveSkillEffectType passiveEffectType, float factor)
    {
        return String.Format(passiveEffectFormatMap[passiveEffectType], factor);
    }

    public static String GetTriggerSkillDesc(TriggerEventType triggerEffectType)
    {
        return triggerEffectFormatMap[triggerEffectType];
    }

    /// <summary>
    /// Rebuilds a part id for a given evolution level. A "-2" or "-3" marker is removed, and
    /// "-level" is appended only above level 1: "tail-2" with 3 gives "tail-3", and with 1 gives
    /// "tail". Levels of 1 or less, including 0 and negatives, return the base id.
    /// </summary>
    public static String GetPartId(string partId, int evoLevel)
    {
        string baseId = partId.EndsWith("-2") ? partId.Substring(0, partId.Length - 2) : partId;
        baseId = baseId.EndsWith("-3") ? baseId.Substring(0, baseId.Length - 2) : baseId;

        if (evoLevel > 1)
        {
            return baseId + "-" + evoLevel;
        }
        else
        {
            return baseId;
        }
    }

    /// <summary>
    /// Reads the level back from the id's ending; any id not ending in "-2" or "-3" counts as level
    /// 1.
    /// </summary>
    public static int GetEvoLevel(string partId)
    {
        if (partId.EndsWith("-2"))
        {
            return 2;
        }
        else if (partId.EndsWith("-3"))
        {
            return 3;
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// Runs once before first use. Dictionary.Add throws on a repeated key, so a duplicated entry
    /// here would make the type fail to initialise, and every later call would throw
    /// TypeInitializationException.
    /// </summary>
    static SkillDescHelper()
    {
        Dictionary<ActiveSkillEffectType, String> activeEffectMap = new Dictionary<ActiveSkillEffectType, String>();
        activeEffectMap.Add(ActiveSkillEffectType.BreakMoon, "Crushes {0} Moon blocks");
        activeEffectMap.Add(ActiveSkillEffectType.BreakStar, "Crushes {0} Star blocks");
        activeEffectMap.Add(ActiveSkillEffectType.BreakSun, "Crushes {0} Sun blocks");
        activeEffectMap.Add(ActiveSkillEffectType.BreakRandom, "Crushes {0} Random blocks");
        activeEffectMap.Add(ActiveSkillEffectType.BreakPower, "Crushes {0} Power blocks");
        // {0:0%} scales by 100 with no decimals, so a factor of 0.333 reads as 33%.
        activeEffectMap.Add(ActiveSkillEffectType.BreakShield, "Shieldbreak {0:0%} to enemy");
        activeEffectMap.Add(ActiveSkillEffectType.ConvertMoonToStar, "Converts {0} Moon to Star");
        activeEffectMap.Add(ActiveSkillEffectType.ConvertMoonToSun, "Converts {0} Moon to Sun");
        activeEffectMap.Add(ActiveSkillEffectType.ConvertStarToMoon, "Converts {0} Star to Moon");
        activeEffectMap.Add(ActiveSkillEffectType.ConvertStarToSun, "Converts {0} Star to Sun");
        activeEffectMap.Add(ActiveSkillEffectType.ConvertSunToMoon, "Converts {0} Sun to Moon");
        activeEffectMap.Add(ActiveSkillEffectType.ConvertSunToStar, "Converts {0} Sun to Star");
        activeEffectMap.Add(ActiveSkillEffectType.Damage, "Deals {0:0%} damage");
        // The three-turn duration is fixed text; only the percentage comes from the factor.
        activeEffectMap.Add(ActiveSkillEffectType.Burn, "Burns enemy for {0:0%} damage power over the next 3 enemy turns.");
        activeEffectMap.Add(ActiveSkillEffectType.DestroyMoon, "Destroys {0} enemy's Moon");
        activeEffectMap.Add(ActiveSkillEffectType.DestroyStar, "Destroys {0} enemy's Star");
        activeEffectMap.Add(ActiveSkillEffectType.DestroySun, "Destroys {0} enemy's Sun");
        activeEffectMap.Add(ActiveSkillEffectType.DestroyRandom, "Destroys {0} enemy's Random resources");
        activeEffectMap.Add(ActiveSkillEffectType.GainMoon, "Gain {0} Moon");
        activeEffectMap.Add(ActiveSkillEffectType.GainStar, "Gain {0} Star");
        activeEffectMap.Add(ActiveSkillEffectType.GainSun, "Gain {0} Sun");
        activeEffectMap.Add(ActiveSkillEffectType.GainRandom, "Gain {0} Random resources");
        activeEffectMap.Add(ActiveSkillEffectType.Heal, "Heals {0:0%} healing power");
        activeEffectMap.Add(ActiveSkillEffectType.Shield, "Shields {0:0%} shielding power");
        activeEffectMap.Add(ActiveSkillEffectType.StealHealth, "Lifesteal {0:0%} damage from enemy");
        activeEffectMap.Add(ActiveSkillEffectType.StealMoon, "Steals {0} enemy's Moon");
        activeEffectMap.Add(ActiveSkillEffectType.StealStar, "Steals {0} enemy's Star");
        activeEffectMap.Add(ActiveSkillEffectType.StealSun, "Steals {0} enemy's Sun");
        activeEffectMap.Add(ActiveSkillEffectType.StealRandom, "Steals {0} enemy's Random resources");
        // None entries let callers describe an empty slot without a missing-key exception.
        activeEffectMap.Add(ActiveSkillEffectType.None, "None");

        activeEffectFormatMap = activeEffectMap;

        Dictionary<PassiveSkillEffectType, String> passiveEffectMap = new Dictionary<PassiveSkillEffectType, String>();
        //Axie debuff
        passiveEffectMap.Add(PassiveSkillEffectType.DecHealth, "Decrease enemy's Health by {0}");
        // Debuff entries show the factor as a plain number, e.g. 12 gives "Decrease enemy's Speed
        // by 12".
        passiveEffectMap.Add(PassiveSkillEffectType.DecSpeed, "Decrease enemy's Speed by {0}");
        passiveEffectMap.Add(PassiveSkillEffectType.DecSkill, "Decrease enemy's Skill by {0}");
        passiveEffectMap.Add(PassiveSkillEffectType.DecMorale, "Decrease enemy's Morale by {0}");
        //Axie buff
        passiveEffectMap.Add(PassiveSkillEffectType.IncAccuracyRate, "Increase Accuracy Rate by {0:0%}");
        passiveEffectMap.Add(PassiveSkillEffectType.IncCriticalRate, "Increase Critical Rate by {0:0%}");
        passiveEffectMap.Add(PassiveSkillEffectType.IncDodgeRate, "Increase Dodge Rate by {0:0%}");
        passiveEffectMap.Add(PassiveSkillEffectType.IncSkillAffinity, "Increase Skill Affinity by {0:0%}");
        passiveEffectMap.Add(PassiveSkillEffectType.IncDefenseRate, "Increase Defense Rate by {0:0%}");
        passiveEffectMap.Add(PassiveSkillEffectType.IncDamage, "Increase Damage Power by {0:0%}");
        passiveEffectMap.Add(PassiveSkillEffectType.IncHealPower, "Increase Healing Power by {0:0%}");
        passiveEffectMap.Add(PassiveSkillEffectType.IncShieldPower, "Increase Shielding Power by {0:0%}");
        // Flat stat increases are printed unscaled, unlike the rate entries above.
        passiveEffectMap.Add(PassiveSkillEffectType.IncHealth, "Increase Health by {0}");
        passiveEffectMap.Add(PassiveSkillEffectType.IncSpeed, "Increase Speed by {0}");
        passiveEffectMap.Add(PassiveSkillEffectType.IncSkill, "Increase Skill by {0}");
        passiveEffectMap.Add(PassiveSkillEffectType.IncMorale, "Increase Morale by {0}");
        // Max HP takes a fraction like the rate entries, not a flat amount like Health.
        passiveEffectMap.Add(PassiveSkillEffectType.IncMaxHealth, "Increase Max HP by {0:0%}");
        // These four append a literal percent sign to an unscaled number, so a factor of 10 reads
        // as 10%, not 1000%.
        passiveEffectMap.Add(PassiveSkillEffectType.IncMoon, "Increase chance of Moon blocks by {0}%");
        passiveEffectMap.Add(PassiveSkillEffectType.IncStar, "Increase chance of Star blocks by {0}%");
        passiveEffectMap.Add(PassiveSkillEffectType.IncSun, "Increase chance of Sun blocks by {0}%");
        passiveEffectMap.Add(PassiveSkillEffectType.IncPower, "Increase chance of Power blocks by {0}%");
        //SwapStat
        passiveEffectMap.Add(PassiveSkillEffectType.SwapHealthToMorale, "Swap {0} Health to Morale");
        // Swap entries give the amount moved from the first stat to the second, printed as given.
        passiveEffectMap.Add(PassiveSkillEffectType.SwapHealthToSkill, "Swap {0} Health to Skill");
        passiveEffectMap.Add(PassiveSkillEffectType.SwapHealthToSpeed, "Swap {0} Health to Speed");
        passiveEffectMap.Add(PassiveSkillEffectType.SwapSpeedToHealth, "Swap {0} Speed to Health");
        passiveEffectMap.Add(PassiveSkillEffectType.SwapSpeedToSkill, "Swap {0} Speed to Skill");
        passiveEffectMap.Add(PassiveSkillEffectType.SwapSpeedToMorale, "Swap {0} Speed to Morale");
        passiveEffectMap.Add(PassiveSkillEffectType.SwapSkillToHealth, "Swap {0} Skill to Health");
        passiveEffectMap.Add(PassiveSkillEffectType.SwapSkillToSpeed, "Swap {0} Skill to Speed");
        passiveEffectMap.Add(PassiveSkillEffectType.SwapSkillToMorale, "Swap {0} Skill to Morale");
        passiveEffectMap.Add(PassiveSkillEffectType.SwapMoraleToHealth, "Swap {0} Morale to Health");
        passiveEffectMap.Add(PassiveSkillEffectType.SwapMoraleToSkill, "Swap {0} Morale to Skill");
        passiveEffectMap.Add(PassiveSkillEffectType.SwapMoraleToSpeed, "Swap {0} Morale to Speed");
        passiveEffectMap.Add(PassiveSkillEffectType.None, "None");

        passiveEffectFormatMap = passiveEffectMap;

        // Each TriggerEventType maps to a fixed condition label that GetTriggerSkillDesc returns
        // unchanged.
        Dictionary<TriggerEventType, String> triggerEffectMap = new Dictionary<TriggerEventType, String>();
        triggerEffectMap.Add(TriggerEventType.Attack, "[On damaging enemy]");
        triggerEffectMap.Add(TriggerEventType.BreakShield, "[On Shieldbreak to enemy]");
        triggerEffectMap.Add(TriggerEventType.ReceiveHeal, "[On receiving healing]");
        triggerEffectMap.Add(TriggerEventType.ReceiveShield, "[On receiving shielding]");
        triggerEffectMap.Add(TriggerEventType.ReceiveDamage, "[On receiving damage]");
        triggerEffectMap.Add(TriggerEventType.ReceiveShieldBreak, "[On receiving Shieldbreak]");
        triggerEffectMap.Add(TriggerEventType.EnemyHeal, "[On enemy healing]");
        triggerEffectMap.Add(TriggerEventType.EnemyShield, "[On enemy shielding]");
        triggerEffectMap.Add(TriggerEventType.DealCritical, "[On landing critical hit]");
        triggerEffectMap.Add(TriggerEventType.Dodge, "[On dodging an attack]");
        triggerEffectMap.Add(TriggerEventType.BreakMoon, "[On matching Moon blocks]");
        triggerEffectMap.Add(TriggerEventType.BreakStar, "[On matching Star blocks]");
        triggerEffectMap.Add(TriggerEventType.BreakSun, "[On matching Sun blocks]");
        triggerEffectMap.Add(TriggerEventType.BreakPower, "[On matching Power blocks]");
        triggerEffectMap.Add(TriggerEventType.ReceiveLifeSteal, "[On receiving Lifesteal]");
        triggerEffectMap.Add(TriggerEventType.LifeSteal, "[On Lifesteal to enemy]");
        triggerEffectMap.Add(TriggerEventType.EndTurn, "[At end of your turn]");
        triggerEffectMap.Add(TriggerEventType.None, "None");

        triggerEffectFormatMap = triggerEffectMap;


        //Enchant Effect
        Dictionary<PrimalEnchantType, String> triggerMap = new Dictionary<PrimalEnchantType, String>();
        // All five enchant types share one trigger label.
        triggerMap.Add(PrimalEnchantType.BreakMoon, "On Matching Blocks");
        triggerMap.Add(PrimalEnchantType.BreakStar, "On Matching Blocks");
        triggerMap.Add(PrimalEnchantType.BreakSun, "On Matching Blocks");
        triggerMap.Add(PrimalEnchantType.BreakPower, "On Matching Blocks");
        triggerMap.Add(PrimalEnchantType.BreakRandom, "On Matching Blocks");

        enchantTypeTriggerMap = triggerMap;

        Dictionary<PrimalEnchantType, String> enchantDescMap = new Dictionary<PrimalEnchantType, String>();
        // Enchant descriptions reuse the wording of the matching active Break effects, with the
        // factor as the block count.
        enchantDescMap.Add(PrimalEnchantType.BreakMoon, "Crushes {0} Moon blocks");
        enchantDescMap.Add(PrimalEnchantType.BreakStar, "Crushes {0} Star blocks");
        enchantDescMap.Add(PrimalEnchantType.BreakSun, "Crushes {0} Sun blocks");
        enchantDescMap.Add(PrimalEnchantType.BreakPower, "Crushes {0} Power blocks");
        enchantDescMap.Add(PrimalEnchantType.BreakRandom, "Crushes {0} Random blocks");

        enchantTypeDescMap = enchantDescMap;

        Dictionary<PrimalEnchantType, String> enchantNameMap = new Dictionary<PrimalEnchantType, String>();
        // Short display names for the same five enchant types.
        enchantNameMap.Add(PrimalEnchantType.BreakMoon, "Crush Moon");
        enchantNameMap.Add(PrimalEnchantType.BreakStar, "Crush Star");
        enchantNameMap.Add(PrimalEnchantType.BreakSun, "Crush Sun");
        enchantNameMap.Add(PrimalEnchantType.BreakPower, "Crush Power");
        enchantNameMap.Add(PrimalEnchantType.BreakRandom, "Crush Random");

        enchantTypeNameMap = enchantNameMap;

    }

}
