/*
 * Gives the display name of each primal core effect and the format its factor is shown with.
 * Damage, Shield, Heal, Lifesteal and Shieldbreak factors are fractions shown as whole percents;
 * the Destroy, Gain and Steal factors are block counts printed as they are. Callers fill the
 * format with the factor through string.Format.
 */
using System;
using System.Collections.Generic;

public static class PrimalCoreDescHelper
{
    /// <summary>
    /// Short names in the wording of the skill texts, e.g. StealHealth is "Lifesteal".
    /// </summary>
    private static Dictionary<PrimalEffectType, String> primalEffectNameMap = new Dictionary<PrimalEffectType, String>
    {
        {PrimalEffectType.None, "None"},
        {PrimalEffectType.Damage, "Damage"},
        {PrimalEffectType.Shield, "Shield"},
        {PrimalEffectType.Heal, "Heal"},
        {PrimalEffectType.StealHealth, "Lifesteal"},
        {PrimalEffectType.BreakShield, "Shieldbreak"},
        {PrimalEffectType.DestroyMoon, "Destroy Moon"},
        {PrimalEffectType.DestroyStar, "Destroy Star"},
        {PrimalEffectType.DestroySun, "Destroy Sun"},
        {PrimalEffectType.DestroyRandom, "Destroy Random"},
        {PrimalEffectType.GainMoon, "Gain Moon"},
        {PrimalEffectType.GainStar, "Gain Star"},
        {PrimalEffectType.GainSun, "Gain Sun"},
        {PrimalEffectType.GainRandom, "Gain Random"},
        {PrimalEffectType.StealMoon, "Steal Moon"},
        {PrimalEffectType.StealStar, "Steal Star"},
        {PrimalEffectType.StealSun, "Steal Sun"},
        {PrimalEffectType.StealRandom, "Steal Random"}
    };

    /// <summary>
    /// "{0:0%}" scales by 100 with no decimals, so Damage with 0.3 reads "30%"; "{0}" prints the
    /// count as given, so GainMoon with 2 reads "2".
    /// </summary>
    private static Dictionary<PrimalEffectType, String> primalEffectFactorFormatMap = new Dictionary<PrimalEffectType, String>
    {
        {PrimalEffectType.None, "{0}"},
        {PrimalEffectType.Damage, "{0:0%}"},
        {PrimalEffectType.Shield, "{0:0%}"},
        {PrimalEffectType.Heal, "{0:0%}"},
        {PrimalEffectType.StealHealth, "{0:0%}"},
        {PrimalEffectType.BreakShield, "{0:0%}"},
        {PrimalEffectType.DestroyMoon, "{0}"},
        {PrimalEffectType.DestroyStar, "{0}"},
        {PrimalEffectType.DestroySun, "{0}"},
        {PrimalEffectType.DestroyRandom, "{0}"},
        {PrimalEffectType.GainMoon, "{0}"},
        {PrimalEffectType.GainStar, "{0}"},
        {PrimalEffectType.GainSun, "{0}"},
        {PrimalEffectType.GainRandom, "{0}"},
        {PrimalEffectType.StealMoon, "{0}"},
        {PrimalEffectType.StealStar, "{0}"},
        {PrimalEffectType.StealSun, "{0}"},
        {PrimalEffectType.StealRandom, "{0}"}
    };

    public static String GetPrimalCoreDesc(PrimalEffectType primalEffectType)
    {
        return primalEffectNameMap[primalEffectType];
    }

    /// <summary>
    /// Returns the unfilled format; the caller passes the effect's factor as {0}.
    /// </summary>
    public static String GetPrimalEffectFactorFormat(PrimalEffectType primalEffectType)
    {
        return primalEffectFactorFormatMap[primalEffectType];
    }
}
