/*
 * Builds the text of a mana core's tiers. Each tier is one effect that fires at the start of a
 * battle (threshold 0) or once its charge threshold is reached. Damage, Heal and Shield factors
 * are fractions shown as whole percents; the Gain factors are block counts printed as they are.
 */
using System;
using System.Collections.Generic;

public static class ManaCoreDescHelper
{
    /// <summary>
    /// None has no text, so an empty tier shows nothing.
    /// </summary>
    private static Dictionary<ManaCoreEffectType, String> manaEffectFactorFormatMap = new Dictionary<ManaCoreEffectType, String>
    {
        {ManaCoreEffectType.None, ""},
        {ManaCoreEffectType.Damage, "+{0:0%} Damage"},
        {ManaCoreEffectType.Heal, "+{0:0%} Heal"},
        {ManaCoreEffectType.Shield, "+{0:0%} Shield"},
        {ManaCoreEffectType.GainStar, "+{0} Star"},
        {ManaCoreEffectType.GainSun, "+{0} Sun"},
        {ManaCoreEffectType.GainMoon, "+{0} Moon"},
        {ManaCoreEffectType.GainRandom, "+{0} Random"}
    };

    /// <summary>
    /// The effect and its amount: Damage with 0.15 gives "+15% Damage" and GainStar with 2 gives
    /// "+2 Star". A null effect gives "".
    /// </summary>
    public static String FormatFactor(ManaCoreEffectBaseObj manaEffectBase)
    {
        if (manaEffectBase == null)
        {
            return "";
        }

        String format;
        if (!manaEffectFactorFormatMap.TryGetValue(manaEffectBase.GetEffectType(), out format))
        {
            return "";
        }

        return String.Format(format, manaEffectBase.factor);
    }

    /// <summary>
    /// When the tier fires, then its effect: threshold 0 gives "Start: +15% Damage" and threshold
    /// 5 gives "Charge 5: +2 Star".
    /// </summary>
    public static String FormatTier(ManaCoreEffectBaseObj manaEffectBase)
    {
        if (manaEffectBase == null)
        {
            return "";
        }

        String trigger = manaEffectBase.threshold > 0 ? "Charge " + manaEffectBase.threshold : "Start";
        return trigger + ": " + FormatFactor(manaEffectBase);
    }

    /// <summary>
    /// One line for a numbered tier, counted from 1: tier 2 at threshold 5 gives
    /// "Tier 2 - Charge 5: +2 Star".
    /// </summary>
    public static String FormatTierRow(int tierNumber, ManaCoreEffectBaseObj manaEffectBase)
    {
        return "Tier " + tierNumber + " - " + FormatTier(manaEffectBase);
    }
}
