/*
 * Packs a chosen skill slot and skill level into a short string, reads it back, and works out
 * which level a part may actually use. The first character is the skill index and the rest is the
 * level, with 'X' standing for level 10, so skill 2 at level 10 is "2X" and skill 1 at level 4 is
 * "14". A level of 0 means none was chosen, and ResolveLevelIndex then falls back to the highest
 * usable level.
 */
using UnityEngine;

/// <summary>
/// Decoded result; both fields stay 0 when the token is missing or unreadable.
/// </summary>
public class SkillSelectionToken
{
    public int skillIndex;
    public int levelIndex;

    public SkillSelectionToken()
    {
    }
}

public static class SkillSelectionCodec
{
    private const char MaxLevelToken = 'X';

    /// <summary>
    /// Null, empty and the literal "null" give 0 and 0. Only one character holds the skill index,
    /// so only indexes 0 to 9 round-trip: Encode(12, 3) gives "123", which decodes as skill 1,
    /// level 23.
    /// </summary>
    public static SkillSelectionToken Decode(string token)
    {
        SkillSelectionToken selection = new SkillSelectionToken();
        if (string.IsNullOrEmpty(token) || token.Equals("null"))
        {
            return selection;
        }

        int skillIndex;
        if (int.TryParse(token.Substring(0, 1), out skillIndex))
        {
            selection.skillIndex = skillIndex;
        }

        if (token.Length > 1)
        {
            selection.levelIndex = DecodeLevel(token.Substring(1));
        }

        return selection;
    }

    /// <summary>
    /// Negative skill indexes and levels are written as 0, and levels of 10 or more become 'X'.
    /// </summary>
    public static string Encode(int skillIndex, int levelIndex)
    {
        return Mathf.Max(0, skillIndex) + EncodeLevel(levelIndex);
    }

    /// <summary>
    /// Rewrites a token in canonical form, e.g. "3x" becomes "3X" and "" becomes "00".
    /// </summary>
    public static string Normalize(string token)
    {
        SkillSelectionToken selection = Decode(token);
        return Encode(selection.skillIndex, selection.levelIndex);
    }

    public static int ResolveLevelIndex(int levelIndex, Part part)
    {
        return ResolveLevelIndex(levelIndex, part, null);
    }

    public static int ResolveLevelIndex(int levelIndex, Part part, Axie axie)
    {
        int maxUsableLevel = GetMaxUsableSkillLevel(part, axie);
        // A level of 0 or less picks the maximum; with a maximum of 5, 0 gives 5, 8 gives 5 and 3
        // stays 3.
        return Mathf.Clamp(levelIndex > 0 ? levelIndex : maxUsableLevel, 1, maxUsableLevel);
    }

    /// <summary>
    /// The cap comes from the axie when one is given, otherwise from the database's maximum part
    /// level. The part's own level, raised to at least 1, is capped by it, and the result always
    /// stays within 1 to 10: part level 3 with cap 6 gives 3, and no part gives the cap.
    /// </summary>
    public static int GetMaxUsableSkillLevel(Part part, Axie axie)
    {
        int maxSkillLevel = axie != null
            ? AxieFormulaHelper.GetMaxSkillLevelForAxie(axie)
            : AxieDatabaseHelper.GetMaxPartLevel();
        return Mathf.Clamp(Mathf.Min(part != null ? Mathf.Max(1, part.level) : maxSkillLevel, maxSkillLevel), 1, 10);
    }

    private static int DecodeLevel(string levelToken)
    {
        if (string.IsNullOrEmpty(levelToken))
        {
            return 0;
        }

        // Case-insensitive, so "x" also reads as 10.
        if (levelToken.Equals(MaxLevelToken.ToString(), System.StringComparison.OrdinalIgnoreCase))
        {
            return 10;
        }

        int levelIndex;
        if (int.TryParse(levelToken, out levelIndex))
        {
            return levelIndex;
        }

        return 0;
    }

    private static string EncodeLevel(int levelIndex)
    {
        if (levelIndex >= 10)
        {
            return MaxLevelToken.ToString();
        }

        return Mathf.Max(0, levelIndex).ToString();
    }
}
