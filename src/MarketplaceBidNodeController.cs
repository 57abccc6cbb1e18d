/*
 * Fills one card in the player's list of their own bids and sends its collect button to the buy
 * controller. SetItem looks up the item's base data by id through the database helper, then builds
 * the art and name the same way as the auction card. It also shows the player's own bid price. The
 * status label and the collect button depend on two inputs: whether the end date has passed, and
 * the bid's status value. CollectBid needs SetItem to have run first, because it forwards the
 * stored bid and controller.
 */
using System;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MarketplaceBidNodeController : MonoBehaviour
{
    public MarketplaceBuyController marketplaceBuyController;
    public Image itemRankBorder;
    public Image itemImage;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI priceText;
    public TextMeshProUGUI sellerText;
    public TextMeshProUGUI bidStatusText;
    public GameObject timerRoot;
    public TextMeshProUGUI timerText;
    public CanvasGroup collectButtonGroup;

    public MarketplaceItemBidObj marketplaceItemBidRef;
    public MarketplaceItemMiniObj marketplaceItemRef;
    public ItemBaseObj itemBaseRef;

    public void SetItem(MarketplaceBuyController marketplaceBuyController, MarketplaceItemBidObj marketplaceItemBidRef)
    {
        this.marketplaceBuyController = marketplaceBuyController;

        this.marketplaceItemBidRef = marketplaceItemBidRef;
        this.marketplaceItemRef = marketplaceItemBidRef.MarketplaceItem;
        // Only the id of the nested ItemBase is read here, and the art uses the object returned by
        // the lookup.
        itemBaseRef = AxieDatabaseHelper.GetItemBaseById(marketplaceItemRef.ItemBase.id);

        AccountItemObj accountItemRef = marketplaceItemRef.AccountItem;
        accountItemRef.ItemBase ??= itemBaseRef;
        ProfileIconBaseObj profileIcon = MarketplaceHelper.GetAuctionProfileIcon(accountItemRef);
        MarketplaceHelper.SetAuctionItemArt(itemRankBorder, itemImage, itemBaseRef, profileIcon);
        itemNameText.text = profileIcon?.name ?? MarketplaceHelper.GetMarketplaceItemName(accountItemRef);
        sellerText.text = marketplaceItemRef.AccountWallet.nickname + "'s";

        // Shows the player's own bid amount, not the next minimum bid that the auction card shows.
        priceText.text = marketplaceItemBidRef.price.ToString();
        long currentTimestamp = DateUtil.GetCurrentUnixTimestamp();
        long endDate = marketplaceItemRef.endDate;

        // Unlike the auction card, this ended check ignores the item's status and uses only the
        // end date.
        if (currentTimestamp >= endDate)
        {
            timerRoot.SetActive(false);
            // In both time branches, status 3 shows Collected with a dimmed, disabled button, and
            // status 2 shows Bid Lost with the button enabled.
            if (marketplaceItemBidRef.status == 3)
            {
                bidStatusText.text = "Collected";
                collectButtonGroup.alpha = 0.8f;
                collectButtonGroup.interactable = false;
                collectButtonGroup.blocksRaycasts = false;
            }
            else if (marketplaceItemBidRef.status == 2)
            {
                bidStatusText.text = "Bid Lost";
                collectButtonGroup.alpha = 1;
                collectButtonGroup.interactable = true;
                collectButtonGroup.blocksRaycasts = true;
            }
            else
            {
                // After the end date, any status other than 2 or 3 is shown as Bid Won and can be
                // collected.
                bidStatusText.text = "Bid Won";
                collectButtonGroup.alpha = 1;
                collectButtonGroup.interactable = true;
                collectButtonGroup.blocksRaycasts = true;
            }
        }
        else
        {
            DateTime endDateTime = DateUtil.UnixTimeStampToDateTime(endDate);
            DateTime localTimeNow = DateTime.Now;
            timerText.text = DateUtil.GetDurationShort(endDateTime - localTimeNow);
            timerRoot.SetActive(true);

            if (marketplaceItemBidRef.status == 3)
            {
                bidStatusText.text = "Collected";
                collectButtonGroup.alpha = 0.8f;
                collectButtonGroup.interactable = false;
                collectButtonGroup.blocksRaycasts = false;
            }
            else if (marketplaceItemBidRef.status == 2)
            {
                bidStatusText.text = "Bid Lost";
                collectButtonGroup.alpha = 1;
                collectButtonGroup.interactable = true;
                collectButtonGroup.blocksRaycasts = true;
            }
            else
            {
                // Before the end date, any status other than 2 or 3 shows Bid Leading, and the
                // button stays disabled until the auction ends.
                bidStatusText.text = "Bid Leading";
                collectButtonGroup.alpha = 0.8f;
                collectButtonGroup.interactable = false;
                collectButtonGroup.blocksRaycasts = false;
            }
        }
    }

    public void CollectBid()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (marketplaceBuyController != null)
        {
            // The button group and a Collecting... label go to LobbyBusyButtonUtility.Prepare, and
            // its result is passed to the buy controller together with the bid.
            marketplaceBuyController.CollectBid(
                marketplaceItemBidRef,
                LobbyBusyButtonUtility.Prepare(collectButtonGroup, "Collecting...")
            );
        }
    }
}
