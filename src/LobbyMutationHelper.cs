/*
 * Applies to the session what a lobby request did on the server, so the screens can redraw
 * without fetching the account again: the gems, shards, season points and energy of a reply, the
 * items it obtained, an item taken out of every team, and a new profile icon. Points with no place
 * in the session (AXP, hunter, explore and valor points, profile icons obtained) are left to the
 * next account load. For example, a reply with 40 gems and 3 of item "item-9" on a wallet of 100
 * gems holding 2 of "item-9" leaves 140 gems and 5 of "item-9".
 */
using System.Collections.Generic;
using UnityEngine;

public static class LobbyMutationHelper
{
    private const string EMPTY_SLOT_ID = "null";

    public static void ApplyGenericItemResponse(GenericItemResponseData responseData)
    {
        if (responseData == null)
        {
            return;
        }

        ApplyGenericItemResponseWithoutItems(responseData);
        AxieSessionHelper.AddAccountItemQuantity(responseData.obtainedItems);
    }

    /// <summary>
    /// For replies whose items the caller fetches again afterwards.
    /// </summary>
    public static void ApplyGenericItemResponseWithoutItems(GenericItemResponseData responseData)
    {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (responseData == null || accountWallet == null)
        {
            return;
        }

        accountWallet.gemAmount += responseData.gemObtained;
        AxieSessionHelper.UpdateShardAmount(responseData.shardObtained);

        AccountStatObj accountStat = accountWallet.AccountStat;
        if (accountStat == null)
        {
            return;
        }

        if (responseData.seasonPointsObtained > 0)
        {
            SeasonHelper.UpdateSeasonPointGained(accountStat, responseData.seasonPointsObtained);
        }

        // dailyEnergyCount counts the energy spent today, so energy obtained gives it back.
        if (responseData.energyObtained > 0)
        {
            accountStat.dailyEnergyCount = Mathf.Max(0, accountStat.dailyEnergyCount - responseData.energyObtained);
        }
    }

    /// <summary>
    /// Empties every slot holding the item, in the teams and in the team being edited.
    /// </summary>
    public static void ApplyItemUnequipped(AccountItemObj accountItem)
    {
        if (accountItem == null || string.IsNullOrEmpty(accountItem.id))
        {
            return;
        }

        List<TeamObj> teams = new List<TeamObj>(AxieSessionHelper.instance.teamList);
        if (AxieSessionHelper.instance.currentEditTeam != null)
        {
            teams.Add(AxieSessionHelper.instance.currentEditTeam);
        }

        foreach (TeamObj team in teams)
        {
            if (team != null)
            {
                EmptySlotsHolding(team.primalCoreIds, accountItem.id);
                EmptySlotsHolding(team.metaIds, accountItem.id);
                EmptySlotsHolding(team.manaCoreIds, accountItem.id);
            }
        }
    }

    public static void ApplyProfileIconChanged(string profileIconId)
    {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        if (accountWallet != null)
        {
            accountWallet.profileIconId = profileIconId;
        }
    }

    private static void EmptySlotsHolding(List<string> slotIds, string accountItemId)
    {
        if (slotIds == null)
        {
            return;
        }

        for (int i = 0; i < slotIds.Count; i++)
        {
            if (slotIds[i] == accountItemId)
            {
                slotIds[i] = EMPTY_SLOT_ID;
            }
        }
    }
}
