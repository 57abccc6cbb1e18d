/*
 * Keeps each player's favourite stage numbers in PlayerPrefs as a sorted, comma-separated list,
 * under a key suffixed with the wallet id when a wallet is loaded. Reads parse that string and can
 * then sanitise it against the stage database and the player's progress, keeping only existing,
 * unlocked, unique stages, at most 20, in ascending order. Sanitising may write the cleaned list
 * back, and every write goes through SaveFavouriteStageNos, which deletes the key instead of
 * storing an empty list. TrySetFavourite always starts from a sanitised, persisted list.
 */
using System.Collections.Generic;
using UnityEngine;

public static class StageFavouriteHelper
{
    /// <summary>
    /// Base key; with wallet id "w1" the stored key is "STAGE_FAVOURITES_w1", so each wallet keeps
    /// its own favourites.
    /// </summary>
    private const string PLAYER_PREFS_KEY = "STAGE_FAVOURITES";
    private const int MAX_FAVOURITE_COUNT = 20;
    private const string LOG_PREFIX = "[StageFavouriteHelper]";

    /// <summary>
    /// Returns the stored list only parsed, not checked against stages or unlock progress.
    /// </summary>
    public static List<int> GetFavouriteStageNos()
    {
        return ParseFavouriteStageNos(PlayerPrefs.GetString(GetPlayerPrefsKey(), ""));
    }

    /// <summary>
    /// Sanitised view that leaves PlayerPrefs untouched.
    /// </summary>
    public static List<int> GetValidFavouriteStageNos()
    {
        return GetSanitizedFavouriteStageNos(false, null);
    }

    public static int GetValidFavouriteCount()
    {
        return GetValidFavouriteStageNos().Count;
    }

    /// <summary>
    /// A linear search over the sanitised list, which holds at most 20 entries.
    /// </summary>
    public static bool IsFavourite(int stageNo)
    {
        if (stageNo <= 0)
        {
            return false;
        }

        List<int> favouriteStageNos = GetValidFavouriteStageNos();
        for (int i = 0; i < favouriteStageNos.Count; i++)
        {
            if (favouriteStageNos[i] == stageNo)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The existing entry is removed first. So unfavouriting a stage that was never stored still
    /// saves and returns true, and re-favouriting a stage already stored does not count against the
    /// 20-slot limit. Returns false for non-positive numbers, locked stages or a full list, and
    /// then nothing is written beyond the pre-sanitise save.
    /// </summary>
    public static bool TrySetFavourite(int stageNo, bool isFavourite)
    {
        if (stageNo <= 0)
        {
            return false;
        }

        List<int> favouriteStageNos = GetSanitizedFavouriteStageNos(true, "TrySetFavourite:PreSanitize");
        favouriteStageNos.RemoveAll((int currStageNo) => currStageNo == stageNo);

        if (isFavourite)
        {
            if (!IsStageUnlocked(stageNo))
            {
                return false;
            }

            if (favouriteStageNos.Count >= MAX_FAVOURITE_COUNT)
            {
                return false;
            }

            favouriteStageNos.Add(stageNo);
            // Sorting keeps the stored order equal to what sanitising produces, so a later
            // sanitise sees no change and skips a write.
            favouriteStageNos.Sort();
        }

        SaveFavouriteStageNos(favouriteStageNos, "TrySetFavourite:" + stageNo + ":" + isFavourite);
        return true;
    }

    public static List<int> CleanupUnavailableFavourites()
    {
        return GetSanitizedFavouriteStageNos(true, "CleanupUnavailableFavourites");
    }

    public static int GetMaxFavouriteCount()
    {
        return MAX_FAVOURITE_COUNT;
    }

    /// <summary>
    /// A stage counts as unlocked when it exists in the database and is no later than one past the
    /// last cleared stage.
    /// </summary>
    public static bool IsStageUnlocked(int stageNo)
    {
        if (stageNo <= 0)
        {
            return false;
        }

        int maxStage = AxieDatabaseHelper.GetMaxStageLevel();
        if (maxStage <= 0 || stageNo > maxStage)
        {
            return false;
        }

        int unlockedStageLimit = GetUnlockedStageLimit(maxStage);
        if (stageNo > unlockedStageLimit)
        {
            return false;
        }

        return AxieDatabaseHelper.GetAxieStage(stageNo) != null;
    }

    /// <summary>
    /// Falls back to the unscoped key when there is no wallet or wallet id.
    /// </summary>
    private static string GetPlayerPrefsKey()
    {
        AccountWalletObj walletObj = AxieSessionHelper.GetAccountWallet();
        if (walletObj != null && !string.IsNullOrEmpty(walletObj.id))
        {
            return PLAYER_PREFS_KEY + "_" + walletObj.id;
        }

        return PLAYER_PREFS_KEY;
    }

    /// <summary>
    /// Blanks, non-numbers and values of 0 or below are skipped, and repeats are dropped in
    /// first-seen order, e.g. " 3, x,3,,-1,7" gives [3, 7].
    /// </summary>
    private static List<int> ParseFavouriteStageNos(string rawFavouriteStageNos)
    {
        List<int> favouriteStageNos = new List<int>();
        if (string.IsNullOrEmpty(rawFavouriteStageNos))
        {
            return favouriteStageNos;
        }

        HashSet<int> uniqueStageNos = new HashSet<int>();
        string[] splitFavourites = rawFavouriteStageNos.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < splitFavourites.Length; i++)
        {
            int stageNo;
            if (!int.TryParse(splitFavourites[i].Trim(), out stageNo))
            {
                continue;
            }

            if (stageNo <= 0)
            {
                continue;
            }

            if (uniqueStageNos.Add(stageNo))
            {
                favouriteStageNos.Add(stageNo);
            }
        }

        return favouriteStageNos;
    }

    /// <summary>
    /// Compares element by element, so the same stages in a different order count as a change and
    /// get rewritten sorted.
    /// </summary>
    private static bool IsFavouriteListChanged(List<int> previousFavouriteStageNos, List<int> newFavouriteStageNos)
    {
        if (previousFavouriteStageNos.Count != newFavouriteStageNos.Count)
        {
            return true;
        }

        for (int i = 0; i < previousFavouriteStageNos.Count; i++)
        {
            if (previousFavouriteStageNos[i] != newFavouriteStageNos[i])
            {
                return true;
            }
        }

        return false;
    }

    private static List<int> GetSanitizedFavouriteStageNos(bool persistChanges, string persistReason)
    {
        List<int> previousFavouriteStageNos = GetFavouriteStageNos();
        int maxStage = AxieDatabaseHelper.GetMaxStageLevel();
        int unlockedStageLimit = GetUnlockedStageLimit(maxStage);
        List<int> sanitizedFavouriteStageNos = new List<int>();
        HashSet<int> uniqueStageNos = new HashSet<int>();

        for (int i = 0; i < previousFavouriteStageNos.Count; i++)
        {
            int stageNo = previousFavouriteStageNos[i];
            // Applies the same tests as IsStageUnlocked, with maxStage and the unlock limit
            // computed once for the whole list.
            if (stageNo <= 0 || stageNo > maxStage || stageNo > unlockedStageLimit || AxieDatabaseHelper.GetAxieStage(stageNo) == null)
            {
                continue;
            }

            if (uniqueStageNos.Add(stageNo))
            {
                sanitizedFavouriteStageNos.Add(stageNo);
            }
        }

        sanitizedFavouriteStageNos.Sort();
        // Sorting before trimming means the lowest 20 stage numbers are the ones kept.
        if (sanitizedFavouriteStageNos.Count > MAX_FAVOURITE_COUNT)
        {
            sanitizedFavouriteStageNos.RemoveRange(MAX_FAVOURITE_COUNT, sanitizedFavouriteStageNos.Count - MAX_FAVOURITE_COUNT);
        }

        // Writes only when the result differs from what was read, so a check that finds nothing to
        // clean writes nothing.
        if (persistChanges && IsFavouriteListChanged(previousFavouriteStageNos, sanitizedFavouriteStageNos))
        {
            SaveFavouriteStageNos(sanitizedFavouriteStageNos, persistReason + ":maxStage=" + maxStage + ":unlockedStageLimit=" + unlockedStageLimit);
        }

        return sanitizedFavouriteStageNos;
    }

    /// <summary>
    /// Returns one past the last cleared stage, so the next stage to play can be favourited: 12
    /// cleared with 50 stages gives 13. Without a wallet or account stats it returns 0; every
    /// stored favourite then fails the unlock test, and a persisting sanitise deletes the list.
    /// </summary>
    private static int GetUnlockedStageLimit(int maxStage)
    {
        AccountWalletObj walletObj = AxieSessionHelper.GetAccountWallet();
        if (walletObj == null || walletObj.AccountStat == null)
        {
            return 0;
        }

        return Mathf.Clamp(walletObj.AccountStat.latestStageCleared + 1, 0, maxStage);
    }

    private static void SaveFavouriteStageNos(List<int> favouriteStageNos, string reason)
    {
        string playerPrefsKey = GetPlayerPrefsKey();
        string previousFavouriteStageNos = PlayerPrefs.GetString(playerPrefsKey, "");
        bool hadPlayerPrefsKey = PlayerPrefs.HasKey(playerPrefsKey);
        // Saves made during cleanup are logged with the old and new values and a stack trace.
        bool isCleanupReason = !string.IsNullOrEmpty(reason) && reason.StartsWith("CleanupUnavailableFavourites");
        bool usingWalletScopedKey = playerPrefsKey != PLAYER_PREFS_KEY;

        // An empty or null list removes the key instead of storing an empty string; the warning is
        // logged only when a key actually existed.
        if (favouriteStageNos == null || favouriteStageNos.Count == 0)
        {
            if (hadPlayerPrefsKey)
            {
                Debug.LogWarning(LOG_PREFIX + " Deleting favourites PlayerPrefs key." +
                    "\nReason: " + reason +
                    "\nKey: " + playerPrefsKey +
                    "\nWalletScopedKey: " + usingWalletScopedKey +
                    "\nPreviousValue: " + previousFavouriteStageNos +
                    "\nStackTrace:\n" + StackTraceUtility.ExtractStackTrace());
            }

            PlayerPrefs.DeleteKey(playerPrefsKey);
            // PlayerPrefs.Save writes to disk at once instead of waiting for the application to
            // quit.
            PlayerPrefs.Save();
            return;
        }

        List<string> favouriteStageNoStrings = new List<string>();
        for (int i = 0; i < favouriteStageNos.Count; i++)
        {
            favouriteStageNoStrings.Add(favouriteStageNos[i].ToString());
        }

        string newFavouriteStageNos = string.Join(",", favouriteStageNoStrings.ToArray());
        if (isCleanupReason)
        {
            Debug.LogWarning(LOG_PREFIX + " Saving favourites PlayerPrefs during cleanup." +
                "\nReason: " + reason +
                "\nKey: " + playerPrefsKey +
                "\nWalletScopedKey: " + usingWalletScopedKey +
                "\nPreviousValue: " + previousFavouriteStageNos +
                "\nNewValue: " + newFavouriteStageNos +
                "\nStackTrace:\n" + StackTraceUtility.ExtractStackTrace());
        }

        PlayerPrefs.SetString(playerPrefsKey, newFavouriteStageNos);
        PlayerPrefs.Save();
    }
}
