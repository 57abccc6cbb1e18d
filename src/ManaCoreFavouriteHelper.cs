/*
 * Keeps an ordered, de-duplicated list of favourite mana core ids in PlayerPrefs as one
 * comma-joined string. The key includes the current wallet id when the session has a wallet.
 * Nothing is cached: every public call reads and parses the stored string again, so a wallet
 * change takes effect on the next call. Calls that receive the available mana cores first sanitize
 * the stored ids against them, keeping only owned ids in stored order and at most twenty. They
 * then either use that list in memory or, for cleanup and successful adds, write it back. UI
 * ordering and filtering split a list into favourite and non-favourite entries by id.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores and manages player-selected Mana Core favourites using PlayerPrefs.
///
/// Favourites are persisted in a comma-separated string under a wallet-scoped key
/// ("MANA_CORE_FAVOURITES_" + wallet id), falling back to "MANA_CORE_FAVOURITES" when no wallet is known.
/// This helper provides methods to read, update, and query favourite Mana Core IDs.
/// </summary>
public static class ManaCoreFavouriteHelper
{
    /// <summary>
    /// Base key; GetPlayerPrefsKey appends "_" and the wallet id to it.
    /// </summary>
    private const string PLAYER_PREFS_KEY = "MANA_CORE_FAVOURITES";
    /// <summary>
    /// Cap applied on every add; sanitizing calls also cut a longer stored list down to this many.
    /// </summary>
    private const int MAX_FAVOURITE_COUNT = 20;

    private const string LOG_PREFIX = "[" + nameof(ManaCoreFavouriteHelper) + "]";

    /// <summary>
    /// Returns the raw stored ids, de-duplicated and in stored order, without checking them against
    /// owned cores; an absent key yields an empty list.
    /// </summary>
    public static List<string> GetFavouriteIds()
    {
        string rawFavouriteIds = PlayerPrefs.GetString(GetPlayerPrefsKey(), "");
        return ParseFavouriteIds(rawFavouriteIds);
    }

    /// <summary>
    /// Reads the raw stored list, so an id that is no longer owned still reports true until a
    /// cleanup removes it. A null or empty id is never a favourite.
    /// </summary>
    public static bool IsFavourite(string manaCoreId)
    {
        if (string.IsNullOrEmpty(manaCoreId))
        {
            return false;
        }

        List<string> favouriteIds = GetFavouriteIds();
        for (int i = 0; i < favouriteIds.Count; i++)
        {
            if (favouriteIds[i].Equals(manaCoreId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Any existing copy of the id is removed first, so favouriting it again moves it to the end of
    /// the order instead of duplicating it. The cap here counts every stored id, including ones no
    /// longer owned. When twenty others are stored, an add returns without saving anything.
    /// Unfavouriting always saves, and removing the last id deletes the key.
    /// </summary>
    public static void SetFavourite(string manaCoreId, bool isFavourite)
    {
        if (string.IsNullOrEmpty(manaCoreId))
        {
            return;
        }

        List<string> favouriteIds = GetFavouriteIds();
        favouriteIds.RemoveAll(id => id.Equals(manaCoreId));

        if (isFavourite)
        {
            if (favouriteIds.Count >= MAX_FAVOURITE_COUNT)
            {
                return;
            }

            favouriteIds.Add(manaCoreId);
        }

        SaveFavouriteIds(favouriteIds, "SetFavourite:" + manaCoreId + ":" + isFavourite);
    }

    public static int GetMaxFavouriteCount()
    {
        return MAX_FAVOURITE_COUNT;
    }

    /// <summary>
    /// Counts stored favourites that match an owned core, capped at twenty, without writing
    /// anything back.
    /// </summary>
    public static int GetValidFavouriteCount(List<ManaCoreObj> availableManaCoreList)
    {
        return GetSanitizedFavouriteIds(availableManaCoreList, false, null).Count;
    }

    /// <summary>
    /// Unlike SetFavourite, the cap counts only favourites still present in availableManaCoreList,
    /// so stale ids never block an add. A successful add saves the sanitized list, which also drops
    /// those stale ids from storage. Example: 20 stored ids of which 3 are no longer owned leaves
    /// 17 valid, so the add succeeds and 18 ids are saved. Returns false only for a null or empty
    /// id or when 20 valid others remain.
    /// </summary>
    public static bool TrySetFavourite(string manaCoreId, bool isFavourite, List<ManaCoreObj> availableManaCoreList)
    {
        if (string.IsNullOrEmpty(manaCoreId))
        {
            return false;
        }

        // Removal needs no availability check and goes through the raw list.
        if (!isFavourite)
        {
            SetFavourite(manaCoreId, false);
            return true;
        }

        List<string> validFavouriteIds = GetSanitizedFavouriteIds(availableManaCoreList, false, null);
        // Drop the id if already present so it is re-added once at the end and does not count
        // against the cap.
        validFavouriteIds.RemoveAll(id => id.Equals(manaCoreId));

        if (validFavouriteIds.Count >= MAX_FAVOURITE_COUNT)
        {
            return false;
        }

        validFavouriteIds.Add(manaCoreId);
        SaveFavouriteIds(validFavouriteIds, "TrySetFavourite:" + manaCoreId + ":" + isFavourite);
        return true;
    }

    /// <summary>
    /// Persists only if the sanitized list differs from what is stored; returns the sanitized ids
    /// either way.
    /// </summary>
    public static List<string> CleanupUnavailableFavourites(List<ManaCoreObj> availableManaCoreList)
    {
        return GetSanitizedFavouriteIds(availableManaCoreList, true, nameof(CleanupUnavailableFavourites));
    }

    /// <summary>
    /// Returns the entries of manaCoreList that are not valid favourites, in input order. Entries
    /// that are null, lack an account item or have an empty id are left out of the result.
    /// </summary>
    public static List<ManaCoreObj> FilterOutFavourites(List<ManaCoreObj> manaCoreList)
    {
        List<ManaCoreObj> filteredManaCoreList = new List<ManaCoreObj>();
        if (manaCoreList == null || manaCoreList.Count == 0)
        {
            return filteredManaCoreList;
        }

        // The input list also serves as the availability list, so only favourites present in it
        // count.
        List<string> validFavouriteIds = GetSanitizedFavouriteIds(manaCoreList, false, null);
        HashSet<string> favouriteIds = new HashSet<string>(validFavouriteIds);

        for (int i = 0; i < manaCoreList.Count; i++)
        {
            ManaCoreObj manaCoreObj = manaCoreList[i];
            if (manaCoreObj == null || manaCoreObj.accountItemObj == null || string.IsNullOrEmpty(manaCoreObj.accountItemObj.id))
            {
                continue;
            }

            if (!favouriteIds.Contains(manaCoreObj.accountItemObj.id))
            {
                filteredManaCoreList.Add(manaCoreObj);
            }
        }

        return filteredManaCoreList;
    }

    /// <summary>
    /// Favourites come first and then the rest, with each group in input order rather than
    /// favourite order. Example: input [x, y, z] with z and x favourited gives [x, z, y]. Entries
    /// without a usable id are dropped, and nothing is persisted.
    /// </summary>
    public static List<ManaCoreObj> SortForUi(List<ManaCoreObj> manaCoreList)
    {
        List<ManaCoreObj> sortedManaCoreList = new List<ManaCoreObj>();
        if (manaCoreList == null || manaCoreList.Count == 0)
        {
            return sortedManaCoreList;
        }

        List<string> validFavouriteIds = GetSanitizedFavouriteIds(manaCoreList, false, null);
        HashSet<string> favouriteIds = new HashSet<string>(validFavouriteIds);
        List<ManaCoreObj> nonFavouriteManaCoreList = new List<ManaCoreObj>();

        for (int i = 0; i < manaCoreList.Count; i++)
        {
            ManaCoreObj manaCoreObj = manaCoreList[i];
            if (manaCoreObj == null || manaCoreObj.accountItemObj == null || string.IsNullOrEmpty(manaCoreObj.accountItemObj.id))
            {
                continue;
            }

            if (favouriteIds.Contains(manaCoreObj.accountItemObj.id))
            {
                sortedManaCoreList.Add(manaCoreObj);
            }
            else
            {
                nonFavouriteManaCoreList.Add(manaCoreObj);
            }
        }

        sortedManaCoreList.AddRange(nonFavouriteManaCoreList);
        return sortedManaCoreList;
    }

    /// <summary>
    /// Resolved on every read and save, so both follow whichever wallet the session currently
    /// reports. Without a wallet, all players on the device share the unscoped key.
    /// </summary>
    private static string GetPlayerPrefsKey()
    {
        AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();
        if (accountWalletObj != null && !string.IsNullOrEmpty(accountWalletObj.id))
        {
            return PLAYER_PREFS_KEY + "_" + accountWalletObj.id;
        }

        return PLAYER_PREFS_KEY;
    }

    /// <summary>
    /// Splits on commas, trims spaces, skips empty pieces and keeps only the first occurrence of
    /// each id. Example: " a, b,,a" parses to [a, b].
    /// </summary>
    private static List<string> ParseFavouriteIds(string rawFavouriteIds)
    {
        List<string> favouriteIdList = new List<string>();
        if (string.IsNullOrEmpty(rawFavouriteIds))
        {
            return favouriteIdList;
        }

        HashSet<string> seenFavouriteIds = new HashSet<string>();
        string[] rawFavouriteIdArray = rawFavouriteIds.Split(',');
        for (int i = 0; i < rawFavouriteIdArray.Length; i++)
        {
            string favouriteId = rawFavouriteIdArray[i].Trim();
            if (string.IsNullOrEmpty(favouriteId))
            {
                continue;
            }

            if (seenFavouriteIds.Add(favouriteId))
            {
                favouriteIdList.Add(favouriteId);
            }
        }

        return favouriteIdList;
    }

    /// <summary>
    /// Order-sensitive: the same ids in a different order count as a change. Both lists must be
    /// non-null.
    /// </summary>
    private static bool IsFavouriteListChanged(List<string> previousFavouriteIds, List<string> newFavouriteIds)
    {
        if (previousFavouriteIds.Count != newFavouriteIds.Count)
        {
            return true;
        }

        for (int i = 0; i < previousFavouriteIds.Count; i++)
        {
            if (!previousFavouriteIds[i].Equals(newFavouriteIds[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// With a null availability list the ids cannot be checked, so the stored list is only trimmed
    /// to its first twenty. Otherwise the result keeps stored order, skips ids that are not owned
    /// and stops at twenty. Example: stored [a, b, c] with owned ids {a, c, d} gives [a, c].
    /// persistReason starts the save reason used in logs.
    /// </summary>
    private static List<string> GetSanitizedFavouriteIds(List<ManaCoreObj> availableManaCoreList, bool persistChanges, string persistReason)
    {
        List<string> previousFavouriteIds = GetFavouriteIds();
        if (availableManaCoreList == null)
        {
            if (previousFavouriteIds.Count > MAX_FAVOURITE_COUNT)
            {
                List<string> trimmedFavouriteIds = previousFavouriteIds.GetRange(0, MAX_FAVOURITE_COUNT);

                if (persistChanges)
                {
                    SaveFavouriteIds(trimmedFavouriteIds, persistReason + ":TrimToMax:nullAvailableList");
                }

                return trimmedFavouriteIds;
            }

            return previousFavouriteIds;
        }

        // Invalid entries are skipped here, so they can never match a stored id.
        HashSet<string> availableManaCoreIds = new HashSet<string>();
        for (int i = 0; i < availableManaCoreList.Count; i++)
        {
            ManaCoreObj manaCoreObj = availableManaCoreList[i];
            if (manaCoreObj == null || manaCoreObj.accountItemObj == null || string.IsNullOrEmpty(manaCoreObj.accountItemObj.id))
            {
                continue;
            }

            availableManaCoreIds.Add(manaCoreObj.accountItemObj.id);
        }

        List<string> sanitizedFavouriteIds = new List<string>();
        HashSet<string> seenFavouriteIds = new HashSet<string>();
        for (int i = 0; i < previousFavouriteIds.Count; i++)
        {
            string favouriteId = previousFavouriteIds[i];
            // Tested before ownership, so at most twenty ids survive even if more are owned.
            if (sanitizedFavouriteIds.Count >= MAX_FAVOURITE_COUNT)
            {
                break;
            }

            if (!availableManaCoreIds.Contains(favouriteId))
            {
                continue;
            }

            if (seenFavouriteIds.Add(favouriteId))
            {
                sanitizedFavouriteIds.Add(favouriteId);
            }
        }

        // Saving only on change avoids a PlayerPrefs write and a warning on every cleanup.
        if (persistChanges && IsFavouriteListChanged(previousFavouriteIds, sanitizedFavouriteIds))
        {
            SaveFavouriteIds(sanitizedFavouriteIds, persistReason + ":availableCount=" + availableManaCoreList.Count + ":validCount=" + availableManaCoreIds.Count);
        }

        return sanitizedFavouriteIds;
    }

    /// <summary>
    /// The key is resolved again here, from the wallet current at save time. An empty or null list
    /// deletes the key instead of writing an empty string, and the deletion warning is logged only
    /// when the key existed. Writes whose reason marks a cleanup are also logged with the old and
    /// new value. PlayerPrefs.Save writes each change to disk at once.
    /// </summary>
    private static void SaveFavouriteIds(List<string> favouriteIds, string reason)
    {
        string playerPrefsKey = GetPlayerPrefsKey();
        string previousValue = PlayerPrefs.GetString(playerPrefsKey, "");
        bool hasKey = PlayerPrefs.HasKey(playerPrefsKey);
        // CleanupUnavailableFavourites builds its reasons from its own nameof plus suffixes, so a
        // prefix match identifies them.
        bool isCleanup = !string.IsNullOrEmpty(reason) && reason.StartsWith(nameof(CleanupUnavailableFavourites));
        bool isWalletScopedKey = playerPrefsKey != PLAYER_PREFS_KEY;

        if (favouriteIds == null || favouriteIds.Count == 0)
        {
            if (hasKey)
            {
                Debug.LogWarning(LOG_PREFIX + " Deleting favourites PlayerPrefs key.\nReason: " + reason + "\nKey: " + playerPrefsKey + "\nWalletScopedKey: " + isWalletScopedKey + "\nPreviousValue: " + previousValue + "\nStackTrace:\n" + StackTraceUtility.ExtractStackTrace());
            }

            PlayerPrefs.DeleteKey(playerPrefsKey);
            PlayerPrefs.Save();
            return;
        }

        string newValue = string.Join(",", favouriteIds);
        if (isCleanup)
        {
            Debug.LogWarning(LOG_PREFIX + " Saving favourites PlayerPrefs during cleanup.\nReason: " + reason + "\nKey: " + playerPrefsKey + "\nWalletScopedKey: " + isWalletScopedKey + "\nPreviousValue: " + previousValue + "\nNewValue: " + newValue + "\nStackTrace:\n" + StackTraceUtility.ExtractStackTrace());
        }

        PlayerPrefs.SetString(playerPrefsKey, newValue);
        PlayerPrefs.Save();
    }
}
