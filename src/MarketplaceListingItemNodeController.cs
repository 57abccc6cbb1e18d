/*
 * Renders one of the player's own listings as a row and routes its three actions back to the sell
 * controller. SetItem hides the row through its root CanvasGroup and clears state left by a
 * previous listing. It then fills the art, name, price and the bid, timer or status parts, and
 * only then reveals the row, so a reused row never shows mixed data. The relist, collect and
 * view-bids handlers pass the stored listing, plus the result of LobbyBusyButtonUtility.Prepare
 * for the matching button group, to the sell controller. They do nothing while no sell controller
 * is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TMPro;


/// <summary>
/// Row showing one of the player's own marketplace listings with its price, bid, timer and action state.
/// </summary>
public class MarketplaceListingItemNodeController : MonoBehaviour
{
    /// <summary>
    /// Not serialized; GetRootCanvasGroup fills it on first use and reuses it afterwards.
    /// </summary>
    CanvasGroup rootCanvasGroup;
    public MarketplaceSellController marketplaceSellController;

    public Image itemRankBorder;
    public Image itemImage;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI priceText;

    public GameObject timerRoot;
    public TextMeshProUGUI timerText;
    public GameObject statusRoot;
    public TextMeshProUGUI statusText;

    public TextMeshProUGUI viewBidsText;
    public CanvasGroup viewBidsButtonGroup;
    public CanvasGroup collectButtonGroup;
    public CanvasGroup relistButtonGroup;
    public GameObject viewBidsButton;
    public GameObject relistButton;

    /// <summary>
    /// SetItem sets these three references; accountItemRef and itemBaseRef become null when the
    /// listing, its account item or its item base is missing.
    /// </summary>
    public MarketplaceItemObj marketplaceItemRef;
    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;


    /// <summary>
    /// Loads the selected marketplace listing into the art/name header plus listing detail
    /// text, button, and action state.
    /// </summary>
    public void SetItem(MarketplaceSellController marketplaceSellController, MarketplaceItemObj marketplaceItemRef)
    {
        this.marketplaceSellController = marketplaceSellController;
        // Hiding comes first so nothing is visible while the fields below are rewritten; only the
        // complete path at the end makes the row visible again.
        SetNodeReadyState(false);
        ResetDisplayState();

        this.marketplaceItemRef = marketplaceItemRef;

        // Any missing link from listing to account item to item base leaves the row blank. Because
        // this return skips SetNodeReadyState(true), the row also stays hidden and
        // non-interactive.
        if (marketplaceItemRef == null || marketplaceItemRef.AccountItem == null || marketplaceItemRef.AccountItem.ItemBase == null)
        {
            accountItemRef = null;
            itemBaseRef = null;
            itemNameText.text = "";
            priceText.text = "";
            timerText.text = "";
            statusText.text = "";
            itemRankBorder.sprite = null;
            itemImage.sprite = null;
            return;
        }

        accountItemRef = marketplaceItemRef.AccountItem;
        itemBaseRef = accountItemRef.ItemBase;

        ProfileIconBaseObj profileIconBaseRef = MarketplaceHelper.GetAuctionProfileIcon(accountItemRef);

        MarketplaceHelper.SetAuctionItemArt(itemRankBorder, itemImage, itemBaseRef, profileIconBaseRef);
        // A profile icon's name takes priority; when there is no icon, or its name is null, the
        // helper's item name is used.
        itemNameText.text = (profileIconBaseRef != null ? profileIconBaseRef.name : null) ?? MarketplaceHelper.GetMarketplaceItemName(accountItemRef);

        // A bid counts only if it has a non-empty id, so a bid object whose id is null or empty is
        // treated as no bid.
        bool hasLatestBid = marketplaceItemRef.latestBid != null && marketplaceItemRef.latestBid.id != null && !marketplaceItemRef.latestBid.id.Equals("");
        long currentTimestamp = DateUtil.GetCurrentUnixTimestamp();
        long endTimestamp = marketplaceItemRef.endDate;

        // With a bid, the latest bid price is shown instead of the listing price, and view-bids is
        // enabled with the count, e.g. a bidCount of 3 gives "BIDS (3)".
        if (hasLatestBid)
        {
            viewBidsText.text = "BIDS (" + marketplaceItemRef.bidCount.ToString() + ")";
            priceText.text = marketplaceItemRef.latestBid.price.ToString();

            viewBidsButtonGroup.alpha = 1;
            viewBidsButtonGroup.interactable = true;
            viewBidsButtonGroup.blocksRaycasts = true;
            viewBidsButton.SetActive(true);
            relistButton.SetActive(false);
        }
        else
        {
            priceText.text = marketplaceItemRef.price.ToString();

            // Without a bid, a listing with status 1 whose end time has been reached swaps
            // view-bids for relist, and viewBidsText stays empty from the reset. Otherwise
            // view-bids stays visible but dimmed and disabled as NO BIDS.
            if (marketplaceItemRef.status == 1 && currentTimestamp >= endTimestamp)
            {
                viewBidsButton.SetActive(false);
                relistButton.SetActive(true);
            }
            else
            {
                viewBidsText.text = "NO BIDS";
                viewBidsButtonGroup.alpha = 0.8f;
                viewBidsButtonGroup.interactable = false;
                viewBidsButtonGroup.blocksRaycasts = false;
                viewBidsButton.SetActive(true);
                relistButton.SetActive(false);
            }
        }

        // This test does not depend on bids: with status 1 and the current timestamp at or past
        // endDate (e.g. 1000 >= 1000), collect is enabled and the status shows Sold if a bid
        // exists, Expired if not. All other listings keep collect dimmed and show a countdown.
        if (marketplaceItemRef.status == 1 && currentTimestamp >= endTimestamp)
        {
            collectButtonGroup.alpha = 1;
            collectButtonGroup.interactable = true;
            collectButtonGroup.blocksRaycasts = true;

            statusText.text = hasLatestBid ? "Sold" : "Expired";
            timerRoot.SetActive(false);
            statusRoot.SetActive(true);
        }
        else
        {
            collectButtonGroup.alpha = 0.8f;
            collectButtonGroup.interactable = false;
            collectButtonGroup.blocksRaycasts = false;

            // The countdown is the end time minus the local clock, formatted by
            // DateUtil.GetDurationShort; it is written once per SetItem call and not refreshed by
            // this class.
            DateTime endDateTime = DateUtil.UnixTimeStampToDateTime(endTimestamp);
            DateTime localTimeNow = DateTime.Now;
            timerText.text = DateUtil.GetDurationShort(endDateTime - localTimeNow);

            timerRoot.SetActive(true);
            statusRoot.SetActive(false);
        }

        SetNodeReadyState(true);
    }


    /// <summary>
    /// Clears listing text and action visibility before applying the next listing.
    /// </summary>
    private void ResetDisplayState()
    {
        viewBidsText.text = "";
        timerText.text = "";
        statusText.text = "";

        timerRoot.SetActive(false);
        statusRoot.SetActive(false);
        viewBidsButton.SetActive(false);
        relistButton.SetActive(false);

        // These are the baseline styles: view-bids and collect start dimmed at 0.8 and
        // non-interactive, and SetItem enables them only in the cases above. The relist group is
        // restored to full interactivity here and SetItem does not change it again.
        SetCanvasGroupState(viewBidsButtonGroup, 0.8f, false, false);
        SetCanvasGroupState(collectButtonGroup, 0.8f, false, false);
        SetCanvasGroupState(relistButtonGroup, 1f, true, true);
    }


    /// <summary>
    /// Applies the same alpha and input style to button visuals without changing button visibility.
    /// </summary>
    private static void SetCanvasGroupState(CanvasGroup canvasGroup, float alpha, bool interactable, bool blocksRaycasts)
    {
        // A missing CanvasGroup is skipped, so unassigned button groups do not stop the reset.
        if (canvasGroup == null)
        {
            return;
        }

        canvasGroup.alpha = alpha;
        canvasGroup.interactable = interactable;
        canvasGroup.blocksRaycasts = blocksRaycasts;
    }


    /// <summary>
    /// Prevents the listing row from showing stale or partially written data.
    /// </summary>
    private void SetNodeReadyState(bool isReady)
    {
        CanvasGroup nodeCanvasGroup = GetRootCanvasGroup();
        // Alpha 0 with raycasts off makes the row invisible and unclickable while it stays active
        // in the hierarchy.
        nodeCanvasGroup.alpha = isReady ? 1f : 0f;
        nodeCanvasGroup.interactable = isReady;
        nodeCanvasGroup.blocksRaycasts = isReady;
    }


    /// <summary>
    /// Returns the node's root CanvasGroup, adding one if the object has none.
    /// </summary>
    private CanvasGroup GetRootCanvasGroup()
    {
        // The first call looks for an existing CanvasGroup on this object and adds one only if
        // none exists; later calls return the cached one.
        if (rootCanvasGroup == null)
        {
            rootCanvasGroup = GetComponent<CanvasGroup>();
            if (rootCanvasGroup == null)
            {
                rootCanvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        return rootCanvasGroup;
    }


    /// <summary>
    /// Plays the click sound and asks the sell controller to relist this listing.
    /// </summary>
    public void RelistItem()
    {
        // The click sound plays even when no sell controller is set and the action is skipped.
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (marketplaceSellController != null)
        {
            // Prepare receives this row's relist button group and a busy label, and its result
            // goes straight to the sell controller with the listing; collect and view-bids below
            // follow the same pattern with their own groups.
            marketplaceSellController.RelistMarketplaceItem(marketplaceItemRef, LobbyBusyButtonUtility.Prepare(relistButtonGroup, "Relisting..."));
        }
    }


    /// <summary>
    /// Plays the click sound and asks the sell controller to collect this listing.
    /// </summary>
    public void CollectItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (marketplaceSellController != null)
        {
            marketplaceSellController.CollectMarketplaceItem(marketplaceItemRef, LobbyBusyButtonUtility.Prepare(collectButtonGroup, "Collecting..."));
        }
    }


    /// <summary>
    /// Plays the click sound and opens the bids for this listing.
    /// </summary>
    public void ViewBids()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (marketplaceSellController != null)
        {
            marketplaceSellController.InitializeViewBids(marketplaceItemRef, LobbyBusyButtonUtility.Prepare(viewBidsButtonGroup, "Loading..."));
        }
    }
}
