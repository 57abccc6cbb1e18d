/*
 * Holds the signed-in account in memory: the wallet with its stats, the items, the creatures, the
 * teams and the team being edited, and the battle about to start (its type and, for a boss raid,
 * the raid's health). The access token and session id live in PlayerPrefs, as do the fast-mode and
 * starter-creature preferences. Queries read the held account; updates apply to it what the server
 * has already done, so the lobby can redraw without a refetch. Items are matched by account item
 * id, by item base id or by the item base's type name, and a stack that runs out is dropped, as
 * the server drops it. The typed lists of cores and crystals are built afresh from the items on
 * each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AxieSessionHelper
{
    private const string ACCESS_TOKEN_KEY = "ACCESS_TOKEN";
    private const string SESSION_ID_KEY = "SESSION_ID";
    private const string FAST_MODE_KEY = "FASTMODE";
    private const string STARTER_AXIE_KEY = "STARTERAXIE";

    /// <summary>
    /// The text that the team editor stores for an empty slot.
    /// </summary>
    private const string EMPTY_SLOT_ID = "null";

    public static AxieSessionHelper instance = new AxieSessionHelper();

    public bool loggedIn;
    public AccountWalletObj accountWallet;
    public List<AccountItemObj> accountItemList = new List<AccountItemObj>();
    public List<Axie> axieList = new List<Axie>();
    public List<TeamObj> teamList = new List<TeamObj>();
    public TeamObj currentEditTeam;
    public string iconCharmSellerWalletId;
    public BattleType battleType;
    public BossRaidData bossRaidContext;
    public int selectedStageNo;

    #region Sign-in and preferences

    /// <summary>
    /// "" when no token is stored.
    /// </summary>
    public static string GetAccessToken()
    {
        return PlayerPrefs.GetString(ACCESS_TOKEN_KEY);
    }

    public static void SetAccessToken(string accessToken)
    {
        PlayerPrefs.SetString(ACCESS_TOKEN_KEY, accessToken);
        PlayerPrefs.Save();
    }

    public static void RemoveAccessToken()
    {
        PlayerPrefs.DeleteKey(ACCESS_TOKEN_KEY);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// "" when no session id is stored.
    /// </summary>
    public static string GetSessionId()
    {
        return PlayerPrefs.GetString(SESSION_ID_KEY);
    }

    public static void SetSessionId(string sessionId)
    {
        PlayerPrefs.SetString(SESSION_ID_KEY, sessionId);
        PlayerPrefs.Save();
    }

    public static void SetLoggedIn(bool loggedIn)
    {
        instance.loggedIn = loggedIn;
    }

    /// <summary>
    /// Off unless the stored preference is 1.
    /// </summary>
    public static bool GetFastMode()
    {
        return PlayerPrefs.GetInt(FAST_MODE_KEY, 0) == 1;
    }

    /// <summary>
    /// On unless the stored preference says otherwise, the default that StarterAxieController
    /// seeds.
    /// </summary>
    public static bool GetShowStarterAxies()
    {
        return PlayerPrefs.GetInt(STARTER_AXIE_KEY, 1) == 1;
    }

    #endregion

    #region Wallet

    /// <summary>
    /// Null until an account is loaded.
    /// </summary>
    public static AccountWalletObj GetAccountWallet()
    {
        return instance.accountWallet;
    }

    public static void SetAccountWallet(AccountWalletObj accountWallet)
    {
        instance.accountWallet = accountWallet;
    }

    /// <summary>
    /// Null without a wallet.
    /// </summary>
    public static string GetProfileIconId()
    {
        return instance.accountWallet != null ? instance.accountWallet.profileIconId : null;
    }

    public static string GetIconCharmSellerWalletId()
    {
        return instance.iconCharmSellerWalletId;
    }

    /// <summary>
    /// Adds delta to the wallet's shards; a negative delta spends them.
    /// </summary>
    public static void UpdateShardAmount(int delta)
    {
        if (instance.accountWallet != null)
        {
            instance.accountWallet.shardAmount += delta;
        }
    }

    /// <summary>
    /// Takes the shards a craft cost from the wallet.
    /// </summary>
    public static void UpdateShardSpent(int shardSpent)
    {
        UpdateShardAmount(-shardSpent);
    }

    public static void UpdatePrimalChestOpened(int openedCount)
    {
        AccountStatObj accountStat = GetAccountStat();
        if (accountStat != null)
        {
            accountStat.primalChestOpened += openedCount;
        }
    }

    public static void UpdateMetaCraftCount(int craftCount)
    {
        AccountStatObj accountStat = GetAccountStat();
        if (accountStat != null)
        {
            accountStat.metaCraftCount += craftCount;
        }
    }

    public static void UpdateSalvagePrimalCount(int salvageCount)
    {
        AccountStatObj accountStat = GetAccountStat();
        if (accountStat != null)
        {
            accountStat.salvagePrimalCount += salvageCount;
        }
    }

    private static AccountStatObj GetAccountStat()
    {
        return instance.accountWallet != null ? instance.accountWallet.AccountStat : null;
    }

    #endregion

    #region Items

    /// <summary>
    /// The held list itself, never null.
    /// </summary>
    public static List<AccountItemObj> GetAccountItemsList()
    {
        return instance.accountItemList;
    }

    /// <summary>
    /// Replaces the items. Null entries are dropped, and each item gets its ItemBase from the game
    /// data when the server sent none.
    /// </summary>
    public static void SetAccountItemsList(List<AccountItemObj> accountItemList)
    {
        instance.accountItemList = new List<AccountItemObj>();
        AddAccountItem(accountItemList);
    }

    /// <summary>
    /// Appends the items as new stacks.
    /// </summary>
    public static void AddAccountItem(List<AccountItemObj> accountItemList)
    {
        if (accountItemList == null)
        {
            return;
        }

        foreach (AccountItemObj accountItem in accountItemList)
        {
            if (accountItem != null)
            {
                ResolveItemBase(accountItem);
                instance.accountItemList.Add(accountItem);
            }
        }
    }

    /// <summary>
    /// Adds each item's quantity to the held stack with the same id, and appends the item when no
    /// stack has that id. For example, 40 dust on a stack of 100 makes 140.
    /// </summary>
    public static void AddAccountItemQuantity(List<AccountItemObj> accountItemList)
    {
        if (accountItemList == null)
        {
            return;
        }

        foreach (AccountItemObj accountItem in accountItemList)
        {
            if (accountItem == null)
            {
                continue;
            }

            AccountItemObj heldItem = FindAccountItemById(accountItem.id);
            if (heldItem != null)
            {
                heldItem.quantity += accountItem.quantity;
            }
            else
            {
                ResolveItemBase(accountItem);
                instance.accountItemList.Add(accountItem);
            }
        }
    }

    /// <summary>
    /// Adds to the first stack whose item base has that type, or starts a stack of the first item
    /// base of that type when the account holds none.
    /// </summary>
    public static void AddAccountItemQuantityByType(string itemBaseType, int quantity)
    {
        AccountItemObj heldItem = instance.accountItemList.Find(item => IsOfType(item, itemBaseType));
        if (heldItem != null)
        {
            heldItem.quantity += quantity;
            return;
        }

        ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseByType(itemBaseType);
        if (itemBase == null)
        {
            return;
        }

        AccountItemObj newItem = new AccountItemObj();
        newItem.ItemBase = itemBase;
        newItem.itemBaseID = itemBase.id;
        newItem.accountItemItemBaseId = itemBase.id;
        newItem.quantity = quantity;
        instance.accountItemList.Add(newItem);
    }

    /// <summary>
    /// Puts the item in place of the held item with the same id, or appends it when there is none.
    /// </summary>
    public static void UpdateAccountItem(AccountItemObj accountItem)
    {
        if (accountItem == null)
        {
            return;
        }

        ResolveItemBase(accountItem);
        int index = instance.accountItemList.FindIndex(item => item != null && item.id == accountItem.id);
        if (index >= 0)
        {
            instance.accountItemList[index] = accountItem;
        }
        else
        {
            instance.accountItemList.Add(accountItem);
        }
    }

    public static void RemoveAccountItemFromAccountItemList(string accountItemId)
    {
        instance.accountItemList.RemoveAll(item => item != null && item.id == accountItemId);
    }

    /// <summary>
    /// The total quantity of the stacks whose item base has that type.
    /// </summary>
    public static int GetAccountItemQuantityByType(ItemBaseType itemBaseType)
    {
        string typeName = itemBaseType.ToString();
        int quantity = 0;
        foreach (AccountItemObj accountItem in instance.accountItemList)
        {
            if (IsOfType(accountItem, typeName))
            {
                quantity += accountItem.quantity;
            }
        }

        return quantity;
    }

    /// <summary>
    /// The usable quantity of the stacks of that item base: what is listed for sale is left out.
    /// </summary>
    public static int GetAccountItemQuantityByItemBaseId(string itemBaseId)
    {
        int quantity = 0;
        foreach (AccountItemObj accountItem in instance.accountItemList)
        {
            if (accountItem != null && accountItem.GetItemBaseId() == itemBaseId)
            {
                quantity += accountItem.GetAvailableQuantity();
            }
        }

        return quantity;
    }

    public static void ReduceAccountItemQuantityByType(ItemBaseType itemBaseType, int quantity)
    {
        string typeName = itemBaseType.ToString();
        ReduceAccountItemQuantity(item => IsOfType(item, typeName), quantity);
    }

    public static void ReduceAccountItemQuantityByItemBase(ItemBaseObj itemBase, int quantity)
    {
        if (itemBase == null)
        {
            return;
        }

        ReduceAccountItemQuantity(item => item.GetItemBaseId() == itemBase.id, quantity);
    }

    public static void ReduceAccountItemQuantityByAccountItemId(string accountItemId, int quantity)
    {
        ReduceAccountItemQuantity(item => item.id == accountItemId, quantity);
    }

    /// <summary>
    /// Every stack with at least one unit listed for sale.
    /// </summary>
    public static List<AccountItemObj> GetOnSaleItemList()
    {
        return instance.accountItemList.FindAll(item => item != null && item.quantityOnSale > 0);
    }

    /// <summary>
    /// The stacks of the types that the marketplace sell tabs show.
    /// </summary>
    public static List<AccountItemObj> GetListableItemList()
    {
        return instance.accountItemList.FindAll(item => item != null
            && item.ItemBase != null
            && AxieDatabaseHelper.GetListableItemTypeIndexByName(item.ItemBase.type) > 0);
    }

    /// <summary>
    /// The owned morph scrolls.
    /// </summary>
    public static List<AccountItemObj> GetScrollList()
    {
        return GetOwnedItemsOfType(ItemBaseType.MorphScroll);
    }

    /// <summary>
    /// Takes quantity from the matching stacks in list order and drops each stack that reaches 0.
    /// For example, taking 5 from stacks of 3 and 4 leaves one stack of 2.
    /// </summary>
    private static void ReduceAccountItemQuantity(Predicate<AccountItemObj> match, int quantity)
    {
        int remaining = quantity;
        foreach (AccountItemObj accountItem in instance.accountItemList)
        {
            if (remaining <= 0)
            {
                break;
            }

            if (accountItem == null || !match(accountItem))
            {
                continue;
            }

            int taken = Mathf.Min(accountItem.quantity, remaining);
            accountItem.quantity -= taken;
            remaining -= taken;
        }

        instance.accountItemList.RemoveAll(item => item != null && item.quantity <= 0);
    }

    private static AccountItemObj FindAccountItemById(string accountItemId)
    {
        if (string.IsNullOrEmpty(accountItemId))
        {
            return null;
        }

        return instance.accountItemList.Find(item => item != null && item.id == accountItemId);
    }

    private static bool IsOfType(AccountItemObj accountItem, string itemBaseType)
    {
        return accountItem != null && accountItem.ItemBase != null && accountItem.ItemBase.type == itemBaseType;
    }

    private static List<AccountItemObj> GetOwnedItemsOfType(ItemBaseType itemBaseType)
    {
        string typeName = itemBaseType.ToString();
        return instance.accountItemList.FindAll(item => IsOfType(item, typeName) && item.quantity > 0);
    }

    private static void ResolveItemBase(AccountItemObj accountItem)
    {
        accountItem.NormalizeItemBaseId();
        if (accountItem.ItemBase == null)
        {
            accountItem.ItemBase = AxieDatabaseHelper.GetItemBaseById(accountItem.GetItemBaseId());
        }
    }

    #endregion

    #region Cores and crystals

    public static List<PrimalCoreObj> GetPrimalCoreList()
    {
        List<PrimalCoreObj> primalCoreList = new List<PrimalCoreObj>();
        foreach (AccountItemObj accountItem in GetOwnedItemsOfType(ItemBaseType.PrimalCore))
        {
            PrimalCoreObj primalCore = new PrimalCoreObj();
            primalCore.ConvertFromAccountItem(accountItem);
            primalCoreList.Add(primalCore);
        }

        return primalCoreList;
    }

    /// <summary>
    /// The primal cores of that rank still at grade 0 that are in no team and not listed, the ones
    /// a bulk salvage may take.
    /// </summary>
    public static List<PrimalCoreObj> GetRawPrimalCoresByRarity(int rank)
    {
        return GetPrimalCoreList().FindAll(primalCore => primalCore.grade == 0
            && IsRawItemOfRank(primalCore.accountItemObj, rank)
            && !IsPrimalCoreBeingUsed(primalCore.accountItemObj.id));
    }

    public static List<ManaCoreObj> GetManaCoreList()
    {
        List<ManaCoreObj> manaCoreList = new List<ManaCoreObj>();
        foreach (AccountItemObj accountItem in GetOwnedItemsOfType(ItemBaseType.ManaCore))
        {
            ManaCoreObj manaCore = new ManaCoreObj();
            manaCore.ConvertFromAccountItem(accountItem);
            manaCoreList.Add(manaCore);
        }

        return manaCoreList;
    }

    /// <summary>
    /// The mana cores of that rank still at grade 0 that are in no team and not listed.
    /// </summary>
    public static List<ManaCoreObj> GetRawManaCoresByRarity(int rank)
    {
        return GetManaCoreList().FindAll(manaCore => manaCore.grade == 0
            && IsRawItemOfRank(manaCore.accountItemObj, rank)
            && !IsManaCoreBeingUsed(manaCore.accountItemObj.id));
    }

    public static List<MetaObj> GetMetaList()
    {
        List<MetaObj> metaList = new List<MetaObj>();
        foreach (AccountItemObj accountItem in GetOwnedItemsOfType(ItemBaseType.MetaCrystal))
        {
            metaList.Add(new MetaObj(accountItem));
        }

        return metaList;
    }

    private static bool IsRawItemOfRank(AccountItemObj accountItem, int rank)
    {
        return accountItem.ItemBase.rank == rank && accountItem.quantityOnSale <= 0;
    }

    #endregion

    #region Teams

    public static void SetTeamList(List<TeamObj> teamList)
    {
        instance.teamList = teamList != null ? teamList : new List<TeamObj>();
    }

    /// <summary>
    /// The held list itself, never null.
    /// </summary>
    public static List<TeamObj> GetTeamList()
    {
        return instance.teamList;
    }

    /// <summary>
    /// The team that the team editor changes; the slot setters below write into it.
    /// </summary>
    public static void SetCurrentEditTeam(TeamObj team)
    {
        instance.currentEditTeam = team;
    }

    /// <summary>
    /// The team chosen in the lobby, null before one is chosen.
    /// </summary>
    public static TeamObj GetCurrentEditTeam()
    {
        return instance.currentEditTeam;
    }

    /// <summary>
    /// One creature id per slot of the team being edited; empty when no team is being edited.
    /// </summary>
    public static List<string> GetCurrentEditTeamAxieIds()
    {
        return GetCurrentEditTeamIds(instance.currentEditTeam != null ? instance.currentEditTeam.axieIds : null);
    }

    /// <summary>
    /// One crystal id per slot of the team being edited, "null" (or null) for an empty slot.
    /// </summary>
    public static List<string> GetCurrentEditTeamMetaIds()
    {
        return GetCurrentEditTeamIds(instance.currentEditTeam != null ? instance.currentEditTeam.metaIds : null);
    }

    /// <summary>
    /// One primal core id per slot of the team being edited, "null" (or null) for an empty slot.
    /// </summary>
    public static List<string> GetCurrentEditTeamPrimalCoreIds()
    {
        return GetCurrentEditTeamIds(instance.currentEditTeam != null ? instance.currentEditTeam.primalCoreIds : null);
    }

    /// <summary>
    /// One mana core id per slot of the team being edited, "null" (or null) for an empty slot.
    /// </summary>
    public static List<string> GetCurrentEditTeamManaCoreIds()
    {
        return GetCurrentEditTeamIds(instance.currentEditTeam != null ? instance.currentEditTeam.manaCoreIds : null);
    }

    /// <summary>
    /// The held creature in that slot of the team being edited; null for an empty slot.
    /// </summary>
    public static Axie GetCurrentEditTeamAxie(int slotIndex)
    {
        return FindAxieById(GetSlotId(GetCurrentEditTeamAxieIds(), slotIndex));
    }

    public static MetaObj GetCurrentEditTeamMeta(int slotIndex)
    {
        string metaId = GetSlotId(GetCurrentEditTeamMetaIds(), slotIndex);
        return GetMetaList().Find(meta => meta.accountItemObj.id == metaId);
    }

    public static PrimalCoreObj GetCurrentEditTeamPrimalCore(int slotIndex)
    {
        string primalCoreId = GetSlotId(GetCurrentEditTeamPrimalCoreIds(), slotIndex);
        return GetPrimalCoreList().Find(primalCore => primalCore.accountItemObj.id == primalCoreId);
    }

    public static ManaCoreObj GetCurrentEditTeamManaCore(int slotIndex)
    {
        string manaCoreId = GetSlotId(GetCurrentEditTeamManaCoreIds(), slotIndex);
        return GetManaCoreList().Find(manaCore => manaCore.accountItemObj.id == manaCoreId);
    }

    /// <summary>
    /// Puts the creature in that slot of the team being edited; "null" empties the slot.
    /// </summary>
    public static void SetCurrentEditTeamAxie(int slotIndex, string axieId)
    {
        if (instance.currentEditTeam == null)
        {
            return;
        }

        if (instance.currentEditTeam.axieIds == null)
        {
            instance.currentEditTeam.axieIds = new List<string>();
        }

        SetSlot(instance.currentEditTeam.axieIds, slotIndex, axieId);
    }

    /// <summary>
    /// Puts the crystal in that slot of the team being edited; "null" empties the slot.
    /// </summary>
    public static void SetCurrentEditTeamMeta(int slotIndex, string metaId)
    {
        if (instance.currentEditTeam == null)
        {
            return;
        }

        if (instance.currentEditTeam.metaIds == null)
        {
            instance.currentEditTeam.metaIds = new List<string>();
        }

        SetSlot(instance.currentEditTeam.metaIds, slotIndex, metaId);
    }

    /// <summary>
    /// Puts the primal core in that slot of the team being edited; "null" empties the slot.
    /// </summary>
    public static void SetCurrentEditTeamPrimalCore(int slotIndex, string primalCoreId)
    {
        if (instance.currentEditTeam == null)
        {
            return;
        }

        if (instance.currentEditTeam.primalCoreIds == null)
        {
            instance.currentEditTeam.primalCoreIds = new List<string>();
        }

        SetSlot(instance.currentEditTeam.primalCoreIds, slotIndex, primalCoreId);
    }

    /// <summary>
    /// True when any team, or the team being edited, holds the crystal; false for a null id.
    /// </summary>
    public static bool IsMetaCrystalBeingUsed(string accountItemId)
    {
        return IsInAnyTeam(accountItemId, team => team.metaIds);
    }

    public static bool IsPrimalCoreBeingUsed(string accountItemId)
    {
        return IsInAnyTeam(accountItemId, team => team.primalCoreIds);
    }

    public static bool IsManaCoreBeingUsed(string accountItemId)
    {
        return IsInAnyTeam(accountItemId, team => team.manaCoreIds);
    }

    private static List<string> GetCurrentEditTeamIds(List<string> ids)
    {
        return ids != null ? ids : new List<string>();
    }

    /// <summary>
    /// Null for a slot past the end of the list.
    /// </summary>
    private static string GetSlotId(List<string> slotIds, int slotIndex)
    {
        return slotIndex >= 0 && slotIndex < slotIds.Count ? slotIds[slotIndex] : null;
    }

    /// <summary>
    /// Slots missing before slotIndex are filled with "null".
    /// </summary>
    private static void SetSlot(List<string> slotIds, int slotIndex, string id)
    {
        if (slotIndex < 0)
        {
            return;
        }

        while (slotIds.Count <= slotIndex)
        {
            slotIds.Add(EMPTY_SLOT_ID);
        }

        slotIds[slotIndex] = id;
    }

    private static bool IsInAnyTeam(string accountItemId, Func<TeamObj, List<string>> slotIds)
    {
        if (string.IsNullOrEmpty(accountItemId) || accountItemId == EMPTY_SLOT_ID)
        {
            return false;
        }

        List<TeamObj> teams = new List<TeamObj>(instance.teamList);
        if (instance.currentEditTeam != null)
        {
            teams.Add(instance.currentEditTeam);
        }

        foreach (TeamObj team in teams)
        {
            List<string> ids = team != null ? slotIds(team) : null;
            if (ids != null && ids.Contains(accountItemId))
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    #region Creatures

    /// <summary>
    /// The held list itself, never null.
    /// </summary>
    public static List<Axie> GetAxieList()
    {
        return instance.axieList;
    }

    public static void SetAxieList(List<Axie> axieList)
    {
        instance.axieList = axieList != null ? axieList : new List<Axie>();
    }

    public static List<Axie> GetAxieListWithoutStarterAxies()
    {
        return instance.axieList.FindAll(axie => axie != null && !axie.isStarter);
    }

    /// <summary>
    /// Writes level, mastery and spirit grade onto the held creature with that id, and the level
    /// and morph of each part the data names; parts the data leaves out keep their values. The
    /// creature object is changed in place, so views holding it see the change.
    /// </summary>
    public static void UpdateAxieInList(AxieExtDataObj axieExtData)
    {
        Axie axie = axieExtData != null ? FindAxieById(axieExtData.axieId) : null;
        if (axie == null)
        {
            return;
        }

        axie.level = axieExtData.level;
        axie.mastery = axieExtData.mastery;
        axie.spiritGrade = axieExtData.spiritGrade;

        if (axieExtData.AxiePartExtData == null || axieExtData.AxiePartExtData.items == null || axie.parts == null)
        {
            return;
        }

        foreach (AxiePartExtDataObj partExtData in axieExtData.AxiePartExtData.items)
        {
            if (partExtData == null)
            {
                continue;
            }

            foreach (Part part in axie.parts)
            {
                if (part != null && part.id == partExtData.partId)
                {
                    part.level = partExtData.level;
                    part.morphPartId = partExtData.morphPartId;
                }
            }
        }
    }

    /// <summary>
    /// Sets the morph of the held creature's part of that type, e.g. "Horn".
    /// </summary>
    public static void UpdateAxieMorphIdInList(string axieId, string partType, string morphPartId)
    {
        Axie axie = FindAxieById(axieId);
        if (axie == null || axie.parts == null)
        {
            return;
        }

        foreach (Part part in axie.parts)
        {
            if (part != null && part.type == partType)
            {
                part.morphPartId = morphPartId;
            }
        }
    }

    private static Axie FindAxieById(string axieId)
    {
        return instance.axieList.Find(axie => axie != null && axie.id == axieId);
    }

    #endregion

    #region Battle

    public static BattleType GetBattleType()
    {
        return instance.battleType;
    }

    public static void SetBattleType(BattleType battleType)
    {
        instance.battleType = battleType;
    }

    /// <summary>
    /// Null outside a boss raid.
    /// </summary>
    public static BossRaidData GetBossRaidContext()
    {
        return instance.bossRaidContext;
    }

    public static void SetBossRaidContext(BossRaidData bossRaidContext)
    {
        instance.bossRaidContext = bossRaidContext;
    }

    /// <summary>
    /// The stage the next battle is fought at; stage 1 when none is chosen.
    /// </summary>
    public static int GetSelectedStageNo()
    {
        return instance.selectedStageNo > 0 ? instance.selectedStageNo : 1;
    }

    public static void SetSelectedStageNo(int stageNo)
    {
        instance.selectedStageNo = stageNo;
    }

    #endregion
}
