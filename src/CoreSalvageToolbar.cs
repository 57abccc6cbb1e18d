/*
 * Adds a multi-select mode to an item list so the player can pick up to 99 items, review the
 * combined dust and bonus reward, confirm, and salvage them. Configure supplies the eligible entry
 * source and the redraw and preview-clear callbacks, and the list calls Contains while drawing.
 * Review takes two presses: the first enters review, and the second opens a confirmation.
 * Submission sends ids in batches until the server has committed them all or one batch fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class CoreSalvageToolbar : MonoBehaviour
{
    public Button modeButton, allButton, noneButton, reviewButton;
    public TMP_Text modeLabel, reviewLabel;
    public bool Selecting { get; private set; }
    public bool Reviewing { get; private set; }

    private const int Limit = 99;
    private readonly HashSet<string> selected = new HashSet<string>();
    private Func<bool, IEnumerable<Entry>> eligible;
    private Action redraw, clearPreview;
    private string noun, dustName, requestKey;
    private AxieLobbyController lobby;
    private ConfirmationController confirmation;
    private ObtainedController obtained;
    /// <summary>
    /// Set from the start of submission until the post-refresh callback. Every input handler
    /// returns early while it is set.
    /// </summary>
    private bool busy;

    public struct Entry { public string id; public int dust; public string bonus; public int bonusQuantity; }

    public void Configure(Func<bool, IEnumerable<Entry>> getEligible, Action refresh, Action clear, string itemName, string dustType, string key, AxieLobbyController lobbyController, ConfirmationController confirmationController, ObtainedController obtainedController)
    {
        // Button listeners are attached only on the first call, so configuring again for another
        // list swaps the callbacks without stacking handlers.
        if (eligible == null)
        {
            modeButton.onClick.AddListener(ToggleMode);
            allButton.onClick.AddListener(SelectAll);
            noneButton.onClick.AddListener(SelectNone);
            reviewButton.onClick.AddListener(Review);
        }
        eligible = getEligible; redraw = refresh; clearPreview = clear; noun = itemName; dustName = dustType; requestKey = key;
        lobby = lobbyController; confirmation = confirmationController; obtained = obtainedController; UpdateControls();
    }

    public void ResetMode()
    {
        if (busy) return;
        Selecting = Reviewing = false;
        selected.Clear();
        UpdateControls();
    }

    public bool Contains(string id) => Selecting && selected.Contains(id);

    public void TogglePreviewed(string id, bool canSalvage)
    {
        if (!Selecting || busy || !canSalvage || string.IsNullOrEmpty(id)) return;
        // A selected id is removed. An unselected one is added only while fewer than 99 are
        // chosen, so a tap at the limit is ignored.
        if (!selected.Remove(id) && selected.Count < Limit) selected.Add(id);
        // Any change drops out of review, so the next Review press shows the new total instead of
        // confirming one the player has not seen.
        if (Reviewing) { Reviewing = false; redraw(); }
        UpdateControls();
    }

    public void LeaveReview()
    {
        if (!Reviewing || busy) return;
        Reviewing = false;
        UpdateControls();
    }

    private void ToggleMode()
    {
        if (busy) return;
        if (Selecting) { ResetMode(); } else Selecting = true;
        clearPreview(); redraw(); UpdateControls();
    }

    private void SelectAll()
    {
        if (!Selecting || busy) return;
        Reviewing = false;
        foreach (Entry entry in eligible(true))
        {
            // Ids already chosen count toward the limit, so with 95 chosen at most 4 new ids are
            // added.
            if (selected.Count >= Limit) break;
            selected.Add(entry.id);
        }
        redraw(); UpdateControls();
    }

    private void SelectNone()
    {
        if (!Selecting || busy) return;
        selected.Clear();
        Reviewing = false;
        redraw(); UpdateControls();
    }

    private void UpdateControls()
    {
        modeLabel.text = Selecting ? "Cancel" : "Multi-Select";
        allButton.gameObject.SetActive(Selecting);
        noneButton.gameObject.SetActive(Selecting);
        reviewButton.gameObject.SetActive(Selecting);
        reviewLabel.text = (Reviewing ? "Salvage (" : "Review (") + selected.Count + "/" + Limit + ")";
        reviewButton.interactable = !busy && selected.Count > 0;
    }

    private List<Entry> CurrentSelection()
    {
        // Drops ids the eligible source no longer offers, pruning the set itself so the counts
        // match what can be salvaged.
        List<Entry> entries = eligible(false).Where(entry => selected.Contains(entry.id)).ToList();
        selected.IntersectWith(entries.Select(entry => entry.id));
        return entries;
    }

    private void Review()
    {
        if (!Selecting || busy) return;
        int chosen = selected.Count;
        List<Entry> entries = CurrentSelection();
        // Confirmation opens only on a press made while already reviewing with nothing pruned. If
        // items vanished, the press re-enters review with the smaller set.
        bool wasReviewing = Reviewing && chosen == entries.Count && entries.Count > 0;
        Reviewing = entries.Count > 0;
        clearPreview(); redraw(); UpdateControls();
        if (!wasReviewing) return;

        List<string> rewards = new List<string> { entries.Sum(entry => entry.dust) + " " + dustName };
        foreach (var bonus in entries.Where(e => !string.IsNullOrEmpty(e.bonus) && e.bonusQuantity > 0).GroupBy(e => e.bonus))
            rewards.Add(bonus.Sum(e => e.bonusQuantity) + " " + bonus.Key);

        // The wallet is captured now and checked again in Submit, so a confirmation accepted after
        // an account switch does nothing.
        string wallet = AxieSessionHelper.GetAccountWallet().id;
        confirmation.GetConfirmation("Salvage " + entries.Count + " " + noun + " for " + string.Join(", ", rewards) + "?", () => Submit(wallet, entries), null);
    }

    private void Submit(string wallet, List<Entry> entries)
    {
        if (!Selecting || !Reviewing || busy || wallet != AxieSessionHelper.GetAccountWallet().id) return;
        // Entries are compared field by field and in order, so any change in membership, dust or
        // bonus since the dialog opened cancels the salvage with a message.
        if (!CurrentSelection().SequenceEqual(entries)) { Reviewing = false; redraw(); UpdateControls(); lobby.DisplayMessagePanel("Selection changed", "Review the available items again."); return; }
        if (!lobby.BeginBlockingRequest(requestKey, null, true, true)) return;
        busy = true;
        Batch batch = new Batch { accountWalletId = wallet, accountItemIds = entries.Select(e => e.id).ToList() };
        GenericItemResponseData rewards = new GenericItemResponseData { obtainedItems = new List<AccountItemObj>() };
        SubmitGroup(batch, entries.Count, rewards);
    }

    private void SubmitGroup(Batch batch, int total, GenericItemResponseData rewards)
    {
        APIHelper.SendLobbyRequestOnce<GenericItemResponse>("salvage-core-batch", new Request { data = batch }, response =>
        {
            int done = response?.data?.committedCount ?? 0;
            // A response counts only if it commits between 1 and all of the sent ids, and its
            // consumed ids must match that same leading run in order.
            bool confirmed = response?.resultCode == "0"
                && done > 0 && done <= batch.accountItemIds.Count
                && response.data.obtainedItems != null
                && response.data.consumedItemIds != null
                && response.data.consumedItemIds.SequenceEqual(batch.accountItemIds.Take(done));
            if (confirmed)
            {
                foreach (AccountItemObj item in response.data.obtainedItems)
                {
                    AccountItemObj existing = rewards.obtainedItems.Find(other => other.GetItemBaseId() == item.GetItemBaseId());
                    if (existing == null) rewards.obtainedItems.Add(item);
                    else existing.quantity += item.quantity;
                }
                batch.accountItemIds.RemoveRange(0, done);
                // For example, with 10 ids and 4 committed, the first 4 are removed and the
                // remaining 6 are sent again.
                if (batch.accountItemIds.Count > 0) { SubmitGroup(batch, total, rewards); return; }
            }
            // This is the committed count so far. With a total of 10 and 6 left after a failed
            // resend, it is 4. It equals the total when every batch succeeded.
            int committed = total - batch.accountItemIds.Count;
            lobby.RefreshAccountAfterMorphExtraction(() =>
            {
                // busy must be cleared before ResetMode is called, because ResetMode returns early
                // while busy.
                busy = false; ResetMode(); clearPreview();
                lobby.EndRequest(requestKey, confirmed);
                lobby.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Team | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Marketplace, false);
                redraw();
                // The obtained panel lists whatever was committed, even when a later batch failed.
                // The error panel then reports how many of the total went through.
                if (committed > 0) { obtained.SetObtainedList(rewards); obtained.SetTitle("SALVAGED " + committed + " / " + total); obtained.DisplayObtainedPanel(); }
                if (!confirmed) lobby.DisplayErrorPanel(committed + " of " + total + " confirmed. " + (response?.resultMessage ?? "Connection interrupted. Inventory refreshed."), false);
            });
        });
    }

    [Serializable] private class Request { public Batch data; }
    [Serializable] private class Batch { public string accountWalletId; public List<string> accountItemIds; }
}
