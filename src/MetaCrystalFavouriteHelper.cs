/*
 * Keeps the player's favourite meta crystal ids in PlayerPrefs as a single comma-joined string,
 * keyed per session wallet when one exists. Nothing is cached: each public call reads and parses
 * the stored string again, and each change is saved at once. Methods given the owned crystals
 * first reduce the stored ids to those still owned, in stored order and capped at twenty. They
 * then either only use that list or, for cleanup and successful adds, save it. SortForUi uses the
 * same reduced list to move favourite crystals ahead of the rest.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores and manages player-selected Meta Crystal favourites using PlayerPrefs.
///
/// Favourites are persisted in a comma-separated string under a wallet-scoped key
/// ("META_CRYSTAL_FAVOURITES_" + wallet id), falling back to "META_CRYSTAL_FAVOURITES" when no wallet is known.
/// This helper provides methods to read, update, and query favourite Meta Crystal IDs.
/// </summary>
public static class MetaCrystalFavouriteHelper
{
    /// <summary>
    /// Prefix of the stored key; a wallet id, when known, is appended after an underscore.
    /// </summary>
    private const string PLAYER_PREFS_KEY = "META_CRYSTAL_FAVOURITES";
    private const int MAX_FAVOURITE_COUNT = 20;

    /// <summary>
    /// Prefix for the warnings SaveFavouriteIds logs.
    /// </summary>
    private const string LOG_PREFIX = "[" + nameof(MetaCrystalFavouriteHelper) + "]";

    /// <summary>
    /// Raw stored ids, de-duplicated in stored order; they are not checked against owned crystals.
    /// </summary>
    public static List<string> GetFavouriteIds()
    {
        string rawFavouriteIds = PlayerPrefs.GetString(GetPlayerPrefsKey(), "");
        return ParseFavouriteIds(rawFavouriteIds);
    }

    /// <summary>
    /// Because the raw list is read, a crystal no longer owned stays a favourite here until cleanup
    /// removes it.
    /// </summary>
    public static bool IsFavourite(string metaCrystalId)
    {
        if (string.IsNullOrEmpty(metaCrystalId))
        {
            return false;
        }

        List<string> favouriteIds = GetFavouriteIds();
        for (int i = 0; i < favouriteIds.Count; i++)
        {
            if (favouriteIds[i].Equals(metaCrystalId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Any existing copy is removed first, so toggling on again moves the id to the end. The cap
    /// counts all stored ids, owned or not. With twenty others already stored, an add does nothing
    /// and saves nothing.
    /// </summary>
    public static void SetFavourite(string metaCrystalId, bool isFavourite)
    {
        if (string.IsNullOrEmpty(metaCrystalId))
        {
            return;
        }

        List<string> favouriteIds = GetFavouriteIds();
        favouriteIds.RemoveAll(id => id.Equals(metaCrystalId));

        if (isFavourite)
        {
            if (favouriteIds.Count >= MAX_FAVOURITE_COUNT)
            {
                return;
            }

            favouriteIds.Add(metaCrystalId);
        }

        SaveFavouriteIds(favouriteIds, "SetFavourite:" + metaCrystalId + ":" + isFavourite);
    }

    public static int GetMaxFavouriteCount()
    {
        return MAX_FAVOURITE_COUNT;
    }

    /// <summary>
    /// Number of stored favourites still owned, at most twenty; nothing is saved.
    /// </summary>
    public static int GetValidFavouriteCount(List<MetaObj> availableMetaCrystalList)
    {
        return GetSanitizedFavouriteIds(availableMetaCrystalList, false, null).Count;
    }

    /// <summary>
    /// The cap here counts only ids present in availableMetaCrystalList, and the saved list is the
    /// sanitized one, so an add also purges stale ids. Example: 20 stored ids with 2 no longer
    /// owned gives 18 valid, so the add succeeds and 19 ids are saved. Returns false for a null or
    /// empty id or when twenty owned favourites remain.
    /// </summary>
    public static bool TrySetFavourite(string metaCrystalId, bool isFavourite, List<MetaObj> availableMetaCrystalList)
    {
        if (string.IsNullOrEmpty(metaCrystalId))
        {
            return false;
        }

        if (!isFavourite)
        {
            SetFavourite(metaCrystalId, false);
            return true;
        }

        List<string> validFavouriteIds = GetSanitizedFavouriteIds(availableMetaCrystalList, false, null);
        // Removing first keeps an already-favourited id from counting twice.
        validFavouriteIds.RemoveAll(id => id.Equals(metaCrystalId));

        if (validFavouriteIds.Count >= MAX_FAVOURITE_COUNT)
        {
            return false;
        }

        validFavouriteIds.Add(metaCrystalId);
        SaveFavouriteIds(validFavouriteIds, "TrySetFavourite:" + metaCrystalId + ":" + isFavourite);
        return true;
    }

    /// <summary>
    /// Persists only when the sanitized list differs from the stored one, and returns it either
    /// way.
    /// </summary>
    public static List<string> CleanupUnavailableFavourites(List<MetaObj> availableMetaCrystalList)
    {
        return GetSanitizedFavouriteIds(availableMetaCrystalList, true, nameof(CleanupUnavailableFavourites));
    }

    /// <summary>
    /// Favourites come first, then the others, and both groups keep input order rather than
    /// favourite order. Example: input [p, q, r] with r favourited gives [r, p, q]. Entries with no
    /// usable id are left out.
    /// </summary>
    public static List<MetaObj> SortForUi(List<MetaObj> metaCrystalList)
    {
        List<MetaObj> sortedMetaCrystalList = new List<MetaObj>();
        if (metaCrystalList == null || metaCrystalList.Count == 0)
        {
            return sortedMetaCrystalList;
        }

        // The list being sorted is also the availability list.
        List<string> validFavouriteIds = GetSanitizedFavouriteIds(metaCrystalList, false, null);
        HashSet<string> favouriteIds = new HashSet<string>(validFavouriteIds);
        List<MetaObj> nonFavouriteMetaCrystalList = new List<MetaObj>();

        for (int i = 0; i < metaCrystalList.Count; i++)
        {
            MetaObj metaCrystalObj = metaCrystalList[i];
            if (metaCrystalObj == null || metaCrystalObj.accountItemObj == null || string.IsNullOrEmpty(metaCrystalObj.accountItemObj.id))
            {
                continue;
            }

            if (favouriteIds.Contains(metaCrystalObj.accountItemObj.id))
            {
                sortedMetaCrystalList.Add(metaCrystalObj);
            }
            else
            {
                nonFavouriteMetaCrystalList.Add(metaCrystalObj);
            }
        }

        sortedMetaCrystalList.AddRange(nonFavouriteMetaCrystalList);
        return sortedMetaCrystalList;
    }

    /// <summary>
    /// Resolved on every call, so a wallet switch redirects reads and writes at once; without a
    /// wallet, the unscoped key is shared.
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
    /// Example: "m1, m2,,m1" parses to [m1, m2]. Pieces are trimmed, empty ones skipped and repeats
    /// dropped.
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
    /// Compares in order, so a reordering counts as a change.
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
    /// A null list cannot filter anything, so the stored ids are only cut to the first twenty.
    /// Otherwise stored order is kept, unowned ids are skipped and the loop stops at twenty.
    /// Example: stored [a, b, c] with owned {b, c} gives [b, c]. persistReason starts the save
    /// reason used in logs.
    /// </summary>
    private static List<string> GetSanitizedFavouriteIds(List<MetaObj> availableMetaCrystalList, bool persistChanges, string persistReason)
    {
        List<string> previousFavouriteIds = GetFavouriteIds();
        if (availableMetaCrystalList == null)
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

        HashSet<string> availableMetaCrystalIds = new HashSet<string>();
        for (int i = 0; i < availableMetaCrystalList.Count; i++)
        {
            MetaObj metaCrystalObj = availableMetaCrystalList[i];
            if (metaCrystalObj == null || metaCrystalObj.accountItemObj == null || string.IsNullOrEmpty(metaCrystalObj.accountItemObj.id))
            {
                continue;
            }

            availableMetaCrystalIds.Add(metaCrystalObj.accountItemObj.id);
        }

        List<string> sanitizedFavouriteIds = new List<string>();
        HashSet<string> seenFavouriteIds = new HashSet<string>();
        for (int i = 0; i < previousFavouriteIds.Count; i++)
        {
            string favouriteId = previousFavouriteIds[i];
            // The cap is tested before ownership, so reaching twenty kept ids ends the loop.
            if (sanitizedFavouriteIds.Count >= MAX_FAVOURITE_COUNT)
            {
                break;
            }

            if (!availableMetaCrystalIds.Contains(favouriteId))
            {
                continue;
            }

            if (seenFavouriteIds.Add(favouriteId))
            {
                sanitizedFavouriteIds.Add(favouriteId);
            }
        }

        // Saving only on change avoids a write and a warning on every cleanup.
        if (persistChanges && IsFavouriteListChanged(previousFavouriteIds, sanitizedFavouriteIds))
        {
            SaveFavouriteIds(sanitizedFavouriteIds, persistReason + ":availableCount=" + availableMetaCrystalList.Count + ":validCount=" + availableMetaCrystalIds.Count);
        }

        return sanitizedFavouriteIds;
    }

    /// <summary>
    /// The key comes from the wallet current at save time. An empty or null list deletes the key
    /// rather than storing an empty string, with a warning only if the key existed. Saves from
    /// cleanup log the old and new value with a stack trace.
    /// </summary>
    private static void SaveFavouriteIds(List<string> favouriteIds, string reason)
    {
        string playerPrefsKey = GetPlayerPrefsKey();
        string previousValue = PlayerPrefs.GetString(playerPrefsKey, "");
        bool hasKey = PlayerPrefs.HasKey(playerPrefsKey);
        // Cleanup reasons always start with the method name, since CleanupUnavailableFavourites
        // builds them from nameof.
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
