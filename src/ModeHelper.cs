/*
 * Answers whether a battle runs under a given mode and with what factor. A battle's modes come as a
 * list of mode records; a null list, or one without the mode, means the mode is off.
 */
using System.Collections.Generic;

public static class ModeHelper
{
    public static bool HasMode(List<ModeBaseObj> modes, ModeType modeType)
    {
        return FindMode(modes, modeType) != null;
    }

    /// <summary>
    /// The factor of the first record of that mode, or 0 when the mode is off.
    /// </summary>
    public static float GetModeFactor(List<ModeBaseObj> modes, ModeType modeType)
    {
        ModeBaseObj mode = FindMode(modes, modeType);
        return mode != null ? mode.factor : 0f;
    }

    private static ModeBaseObj FindMode(List<ModeBaseObj> modes, ModeType modeType)
    {
        if (modes == null)
        {
            return null;
        }

        foreach (ModeBaseObj mode in modes)
        {
            if (mode != null && mode.GetModeType() == modeType)
            {
                return mode;
            }
        }

        return null;
    }
}
