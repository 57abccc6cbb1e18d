/*
 * Keeps favourite Primal Core ids as one comma-separated string in PlayerPrefs, under a key that
 * carries the current wallet id when one is known, so each wallet has its own list. Every read
 * parses and deduplicates the stored string. Every write joins the list back and saves at once,
 * and deletes the key when the list is empty. Sanitizing against an owned list drops ids the
 * player no longer holds and caps the list at twenty, but writes back only on the cleanup path.
 * Callers use the sanitized set to keep favourites out of auto-selection and to move them to the
 * front of UI lists.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stores the list of favourite Primal Core ids locally using PlayerPrefs.
/// </summary>
public static class PrimalCoreFavouriteHelper
{
    /// <summary>
    /// Base key. GetPlayerPrefsKey appends an underscore and the wallet id, so this bare value is
    /// used only when no wallet id is available.
    /// </summary>
    private const string PLAYER_PREFS_KEY = "PRIMAL_CORE_FAVOURITES";

    /// <summary>
    /// Checked before each add and enforced again by GetSanitizedFavouriteIds, which keeps only the
    /// first twenty ids in stored order.
    /// </summary>
    private const int MAX_FAVOURITE_COUNT = 20;

    private const string LOG_PREFIX = "[PrimalCoreFavouriteHelper]";

    /// <summary>
    /// Get all favourite Primal Core ids.
    /// </summary>
    public static List<string> GetFavouriteIds()
    {
        // The key is resolved at call time, so the result follows whichever wallet is current. A
        // missing key yields an empty list.
        string rawFavouriteIds = PlayerPrefs.GetString(GetPlayerPrefsKey(), "");

        return ParseFavouriteIds(rawFavouriteIds);
    }

    /// <summary>
    /// Check whether a Primal Core is marked as a favourite.
    /// </summary>
    public static bool IsFavourite(string primalCoreId)
    {
        if (string.IsNullOrEmpty(primalCoreId))
            return false;

        // Checks the raw stored list, so an id that is no longer owned still counts as a favourite
        // here until cleanup or TrySetFavourite rewrites the list.
        List<string> favouriteIds = GetFavouriteIds();

        for (int i = 0; i < favouriteIds.Count; i++)
        {
            if (favouriteIds[i].Equals(primalCoreId))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Mark or unmark a Primal Core as favourite and save it locally.
    /// </summary>
    public static void SetFavourite(string primalCoreId, bool isFavourite)
    {
        if (string.IsNullOrEmpty(primalCoreId))
            return;

        List<string> favouriteIds = GetFavouriteIds();

        // Removing first means an id is never stored twice, and a re-favourited id moves to the
        // end: with [a,b,c], SetFavourite(a,true) saves [b,c,a].
        favouriteIds.RemoveAll(id => id.Equals(primalCoreId));

        if (isFavourite)
        {
            // Counted after the removal, so an id already in a full list of twenty can still be
            // re-added. A new id on a full list returns without saving anything.
            if (favouriteIds.Count >= MAX_FAVOURITE_COUNT)
                return;

            favouriteIds.Add(primalCoreId);
        }

        // Also runs when unfavouriting. Removing the last id deletes the key in SaveFavouriteIds.
        SaveFavouriteIds(favouriteIds, "SetFavourite:" + primalCoreId + ":" + isFavourite);
    }

    /// <summary>
    /// Get max favourite count.
    /// </summary>
    public static int GetMaxFavouriteCount()
    {
        return MAX_FAVOURITE_COUNT;
    }

    /// <summary>
    /// Get the number of saved favourites that are still owned by the player.
    /// </summary>
    public static int GetValidFavouriteCount(List<PrimalCoreObj> availablePrimalCoreList)
    {
        // Passing false computes the sanitized list but never writes it back, so stale ids stay in
        // storage.
        return GetSanitizedFavouriteIds(availablePrimalCoreList, false, null).Count;
    }

    /// <summary>
    /// Try to favourite a Primal Core while ignoring stale ids.
    /// </summary>
    public static bool TrySetFavourite(string primalCoreId, bool isFavourite, List<PrimalCoreObj> availablePrimalCoreList)
    {
        if (string.IsNullOrEmpty(primalCoreId))
            return false;

        // Unfavouriting needs no cap check and returns true even for an id that was never saved.
        if (!isFavourite)
        {
            SetFavourite(primalCoreId, false);

            return true;
        }

        // Only owned favourites count toward the cap here, unlike SetFavourite. With twenty saved
        // ids of which three are no longer owned, the list shrinks to seventeen and the new id
        // makes eighteen. The new id itself is not checked against the owned list.
        List<string> favouriteIds = GetSanitizedFavouriteIds(availablePrimalCoreList, false, null);
        favouriteIds.RemoveAll(id => id.Equals(primalCoreId));

        if (favouriteIds.Count >= MAX_FAVOURITE_COUNT)
            return false;

        favouriteIds.Add(primalCoreId);
        // Saving the sanitized list also drops the stale ids from storage.
        SaveFavouriteIds(favouriteIds, "TrySetFavourite:" + primalCoreId + ":" + isFavourite);

        return true;
    }

    /// <summary>
    /// Remove favourite ids that no longer exist in the player's owned Primal Core list.
    /// </summary>
    public static List<string> CleanupUnavailableFavourites(List<PrimalCoreObj> availablePrimalCoreList)
    {
        // SaveFavouriteIds matches this reason prefix to log a warning. Storage is rewritten only
        // when the sanitized list differs from the saved one.
        return GetSanitizedFavouriteIds(availablePrimalCoreList, true, "CleanupUnavailableFavourites");
    }

    /// <summary>
    /// Remove favourite Primal Cores from a list that is used for auto selection.
    /// Favourites are still fully presented in UI/detail flows, but should not be auto picked.
    /// </summary>
    public static List<PrimalCoreObj> FilterOutFavourites(List<PrimalCoreObj> primalCoreList)
    {
        List<PrimalCoreObj> filteredPrimalCoreList = new List<PrimalCoreObj>();

        if (primalCoreList == null || primalCoreList.Count == 0)
            return filteredPrimalCoreList;

        // The input list doubles as the owned list, so only favourites present in it count.
        HashSet<string> favouriteIdSet = new HashSet<string>(GetSanitizedFavouriteIds(primalCoreList, false, null));

        for (int i = 0; i < primalCoreList.Count; i++)
        {
            PrimalCoreObj primalCoreObj = primalCoreList[i];

            // Entries without an id are dropped from the result, not kept as non-favourites.
            if (primalCoreObj == null || primalCoreObj.accountItemObj == null || string.IsNullOrEmpty(primalCoreObj.accountItemObj.id))
                continue;

            if (favouriteIdSet.Contains(primalCoreObj.accountItemObj.id))
                continue;

            filteredPrimalCoreList.Add(primalCoreObj);
        }

        return filteredPrimalCoreList;
    }

    /// <summary>
    /// Sort favourite Primal Cores to the top for UI display.
    /// Relative order is kept for both favourite and non-favourite groups.
    /// </summary>
    public static List<PrimalCoreObj> SortForUi(List<PrimalCoreObj> primalCoreList)
    {
        List<PrimalCoreObj> sortedPrimalCoreList = new List<PrimalCoreObj>();

        if (primalCoreList == null || primalCoreList.Count == 0)
            return sortedPrimalCoreList;

        HashSet<string> favouriteIdSet = new HashSet<string>(GetSanitizedFavouriteIds(primalCoreList, false, null));
        List<PrimalCoreObj> nonFavouriteList = new List<PrimalCoreObj>();

        for (int i = 0; i < primalCoreList.Count; i++)
        {
            PrimalCoreObj primalCoreObj = primalCoreList[i];

            if (primalCoreObj == null || primalCoreObj.accountItemObj == null || string.IsNullOrEmpty(primalCoreObj.accountItemObj.id))
                continue;

            // Favourites and the other entries are collected in one pass in input order and then
            // joined, which keeps each group's order. Entries without an id are left out of both
            // groups.
            if (favouriteIdSet.Contains(primalCoreObj.accountItemObj.id))
                sortedPrimalCoreList.Add(primalCoreObj);
            else
                nonFavouriteList.Add(primalCoreObj);
        }

        sortedPrimalCoreList.AddRange(nonFavouriteList);

        return sortedPrimalCoreList;
    }

    /// <summary>
    /// Get favourite storage key scoped to current wallet.
    /// </summary>
    private static string GetPlayerPrefsKey()
    {
        // Resolved on every read and write, so a wallet change between calls switches to a
        // different stored list.
        AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();

        if (accountWalletObj != null && !string.IsNullOrEmpty(accountWalletObj.id))
            return PLAYER_PREFS_KEY + "_" + accountWalletObj.id;

        return PLAYER_PREFS_KEY;
    }

    /// <summary>
    /// Parse comma separated ids into a clean list.
    /// </summary>
    private static List<string> ParseFavouriteIds(string rawFavouriteIds)
    {
        List<string> favouriteIds = new List<string>();

        if (string.IsNullOrEmpty(rawFavouriteIds))
            return favouriteIds;

        // Duplicates keep their first position, so "a, b,,a" parses to [a,b]. An id containing a
        // comma or surrounding spaces would not survive a save and reload.
        HashSet<string> tempFavouriteIdSet = new HashSet<string>();

        string[] idList = rawFavouriteIds.Split(',');

        for (int i = 0; i < idList.Length; i++)
        {
            string favouriteId = idList[i].Trim();

            if (string.IsNullOrEmpty(favouriteId))
                continue;

            if (tempFavouriteIdSet.Add(favouriteId))
                favouriteIds.Add(favouriteId);
        }

        return favouriteIds;
    }

    /// <summary>
    /// Check whether sanitization changed saved favourite ids.
    /// </summary>
    private static bool IsFavouriteListChanged(List<string> previousFavouriteIds, List<string> newFavouriteIds)
    {
        // The comparison is order-sensitive, so any reorder or removal counts as a change and
        // triggers a save when persisting.
        if (previousFavouriteIds.Count != newFavouriteIds.Count)
            return true;

        for (int i = 0; i < previousFavouriteIds.Count; i++)
        {
            if (!previousFavouriteIds[i].Equals(newFavouriteIds[i]))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Keep favourites capped, deduplicated and valid for owned Primal Cores.
    /// </summary>
    private static List<string> GetSanitizedFavouriteIds(List<PrimalCoreObj> availablePrimalCoreList, bool persistChanges, string persistReason)
    {
        List<string> savedFavouriteIds = GetFavouriteIds();

        // If no owned list is provided, only enforce cap.
        if (availablePrimalCoreList == null)
        {
            // Without an owned list only the cap applies. Duplicates are already removed by
            // ParseFavouriteIds.
            if (savedFavouriteIds.Count <= MAX_FAVOURITE_COUNT)
                return savedFavouriteIds;

            // Keeps the first twenty in stored order. Adds append at the end, so these are the
            // earliest-added ids.
            List<string> trimmedFavouriteIds = savedFavouriteIds.GetRange(0, MAX_FAVOURITE_COUNT);

            if (persistChanges)
                SaveFavouriteIds(trimmedFavouriteIds, persistReason + ":TrimToMax:nullAvailableList");

            return trimmedFavouriteIds;
        }

        // Null objects and empty ids are skipped, so such entries can never match a favourite.
        HashSet<string> ownedPrimalCoreIdSet = new HashSet<string>();

        for (int i = 0; i < availablePrimalCoreList.Count; i++)
        {
            PrimalCoreObj primalCoreObj = availablePrimalCoreList[i];

            if (primalCoreObj == null || primalCoreObj.accountItemObj == null || string.IsNullOrEmpty(primalCoreObj.accountItemObj.id))
                continue;

            ownedPrimalCoreIdSet.Add(primalCoreObj.accountItemObj.id);
        }

        List<string> playerFavouriteIds = new List<string>();
        HashSet<string> addedFavouriteIdSet = new HashSet<string>();

        for (int i = 0; i < savedFavouriteIds.Count; i++)
        {
            string favouriteId = savedFavouriteIds[i];

            // Stops once twenty owned ids are kept, so the favourites later in stored order are
            // the ones dropped.
            if (playerFavouriteIds.Count >= MAX_FAVOURITE_COUNT)
                break;

            if (!ownedPrimalCoreIdSet.Contains(favouriteId))
                continue;

            if (addedFavouriteIdSet.Add(favouriteId))
                playerFavouriteIds.Add(favouriteId);
        }

        // Example: saved [a,b,c] with owned {a,c} gives [a,c]. The lists differ, so the trimmed
        // list is saved when persistChanges is true.
        if (persistChanges && IsFavouriteListChanged(savedFavouriteIds, playerFavouriteIds))
            SaveFavouriteIds(playerFavouriteIds, persistReason + ":availableCount=" + availablePrimalCoreList.Count + ":validCount=" + ownedPrimalCoreIdSet.Count);

        return playerFavouriteIds;
    }

    /// <summary>
    /// Save favourite ids to local cache.
    /// </summary>
    private static void SaveFavouriteIds(List<string> favouriteIds, string reason)
    {
        string playerPrefsKey = GetPlayerPrefsKey();
        // The previous value and key presence are read only for the log messages. GetString
        // returns an empty string when the key is absent.
        string previousValue = PlayerPrefs.GetString(playerPrefsKey, "");
        bool hasPreviousValue = PlayerPrefs.HasKey(playerPrefsKey);
        // Only reasons built by CleanupUnavailableFavourites start with this prefix, so only that
        // path logs non-empty saves.
        bool isCleanup = !string.IsNullOrEmpty(reason) && reason.StartsWith("CleanupUnavailableFavourites");
        bool isWalletScopedKey = !playerPrefsKey.Equals(PLAYER_PREFS_KEY);

        // An empty list deletes the key rather than storing an empty string. The warning fires
        // only when a stored value is actually being removed.
        if (favouriteIds == null || favouriteIds.Count == 0)
        {
            if (hasPreviousValue)
            {
                Debug.LogWarning(LOG_PREFIX + " Deleting favourites PlayerPrefs key.\nReason: " + reason + "\nKey: " + playerPrefsKey + "\nWalletScopedKey: " + isWalletScopedKey + "\nPreviousValue: " + previousValue + "\nStackTrace:\n" + StackTraceUtility.ExtractStackTrace());
            }

            PlayerPrefs.DeleteKey(playerPrefsKey);
            // PlayerPrefs.Save writes to disk right away instead of waiting for the application to
            // quit.
            PlayerPrefs.Save();

            return;
        }

        // Joined with bare commas, the format that ParseFavouriteIds splits back apart.
        string rawFavouriteIds = string.Join(",", favouriteIds.ToArray());

        if (isCleanup)
        {
            Debug.LogWarning(LOG_PREFIX + " Saving favourites PlayerPrefs during cleanup.\nReason: " + reason + "\nKey: " + playerPrefsKey + "\nWalletScopedKey: " + isWalletScopedKey + "\nPreviousValue: " + previousValue + "\nNewValue: " + rawFavouriteIds + "\nStackTrace:\n" + StackTraceUtility.ExtractStackTrace());
        }

        PlayerPrefs.SetString(playerPrefsKey, rawFavouriteIds);
        PlayerPrefs.Save();
    }
}
