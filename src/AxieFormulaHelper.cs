/*
 * Level formulas for a single axie. A skill's level follows the level of its part, so the highest
 * skill level an axie can use is the highest level among its parts, kept within 1 and the
 * database's maximum part level.
 */
using UnityEngine;

public static class AxieFormulaHelper
{
    /// <summary>
    /// Parts at levels 2, 5 and 3 give 5. An axie without parts gives the maximum part level.
    /// </summary>
    public static int GetMaxSkillLevelForAxie(Axie axie)
    {
        int maxPartLevel = AxieDatabaseHelper.GetMaxPartLevel();
        if (axie == null || axie.parts == null || axie.parts.Length == 0)
        {
            return maxPartLevel;
        }

        int highestLevel = 1;
        foreach (Part part in axie.parts)
        {
            if (part != null && part.level > highestLevel)
            {
                highestLevel = part.level;
            }
        }

        return Mathf.Clamp(highestLevel, 1, Mathf.Max(1, maxPartLevel));
    }
}
