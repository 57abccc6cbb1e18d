/*
 * Maps each break-type Primal enchant to the gem type it uses and exposes the fixed crystal count
 * an enchant needs. Both are static lookups with no per-instance state.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrimalEnchantHelper
{
    private static int ENCHANT_CRYSTAL_REQUIRED = 3;

    private static Dictionary<PrimalEnchantType, AxieGemType> axieGemTypeMap = new Dictionary<PrimalEnchantType, AxieGemType>()
    {
        { PrimalEnchantType.BreakMoon, AxieGemType.Moon },
        { PrimalEnchantType.BreakStar, AxieGemType.Star },
        { PrimalEnchantType.BreakSun, AxieGemType.Sun },
        { PrimalEnchantType.BreakPower, AxieGemType.Power },
        { PrimalEnchantType.BreakRandom, AxieGemType.Random }
    };

    /// <summary>
    /// Get enchant crystal required.
    /// </summary>
    public static int GetEnchantCrystalRequired()
    {
        return ENCHANT_CRYSTAL_REQUIRED;
    }

    /// <summary>
    /// Get corresponding axie gem by enchant type.
    /// </summary>
    public static AxieGemType GetAxieGemTypeByEnchantType(PrimalEnchantType primalEnchantType)
    {
        // The dictionary indexer throws KeyNotFoundException for any enchant type outside the five
        // entries above.
        return axieGemTypeMap[primalEnchantType];
    }
}
