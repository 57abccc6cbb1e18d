/*
 * Fills one auction card from a marketplace item and sends its place-bid button to the buy
 * controller. SetItem must run before DisplayBidScreen, because it stores the controller and the
 * item that the button handler passes on. The displayed price is the next acceptable bid: the
 * latest bid plus the minimum increment when a bid exists, otherwise the item's starting price.
 * The timer and the bid button are switched together, so an ended auction with status 1 shows no
 * timer and a dimmed, unclickable button.
 */
using System;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MarketplaceAuctionItemNodeController : MonoBehaviour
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
    public CanvasGroup placeBidButtonGroup;

    public MarketplaceItemObj marketplaceItemRef;
    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;

    /// <summary>
    /// Expects marketplaceItemRef, its AccountItem and that item's ItemBase to be non-null, since
    /// each is dereferenced without a check.
    /// </summary>
    public void SetItem(MarketplaceBuyController marketplaceBuyController, MarketplaceItemObj marketplaceItemRef)
    {
        this.marketplaceBuyController = marketplaceBuyController;

        this.marketplaceItemRef = marketplaceItemRef;
        accountItemRef = marketplaceItemRef.AccountItem;
        itemBaseRef = accountItemRef.ItemBase;

        ProfileIconBaseObj profileIcon = MarketplaceHelper.GetAuctionProfileIcon(accountItemRef);
        MarketplaceHelper.SetAuctionItemArt(itemRankBorder, itemImage, itemBaseRef, profileIcon);
        // A profile icon's name takes priority, and the generic item name is used only when no
        // icon is returned.
        itemNameText.text = profileIcon?.name ?? MarketplaceHelper.GetMarketplaceItemName(accountItemRef);
        sellerText.text = "Seller: " + marketplaceItemRef.AccountWallet.nickname;

        // The latest bid is treated as missing when it is null or when its id is null or empty.
        if (marketplaceItemRef.latestBid != null && marketplaceItemRef.latestBid.id != null && !marketplaceItemRef.latestBid.id.Equals(""))
        {
            bidStatusText.text = "[Latest Bid: " + marketplaceItemRef.latestBid.price.ToString() + " Gem by " + marketplaceItemRef.latestBid.AccountWallet.nickname + "]";
            // Example: a latest bid of 100 with a minimum delta of 10 shows 110 as the price to
            // beat.
            int newBid = marketplaceItemRef.latestBid.price + AxieDatabaseHelper.GetMinPriceDelta();
            priceText.text = newBid.ToString();
        }
        else
        {
            bidStatusText.text = "[No Bids]";
            priceText.text = marketplaceItemRef.price.ToString();
        }

        long currentTimestamp = DateUtil.GetCurrentUnixTimestamp();
        long endDate = marketplaceItemRef.endDate;
        // Both conditions are needed, so an item past its end date with any other status still
        // shows the timer and keeps the button active.
        if (marketplaceItemRef.status == 1 && currentTimestamp >= endDate)
        {
            timerRoot.SetActive(false);
            placeBidButtonGroup.alpha = 0.8f;
            placeBidButtonGroup.interactable = false;
            placeBidButtonGroup.blocksRaycasts = false;
        }
        else
        {
            DateTime endDateTime = DateUtil.UnixTimeStampToDateTime(endDate);
            DateTime localTimeNow = DateTime.Now;
            // The remaining time is the end date minus the current local time, formatted as a
            // short duration.
            timerText.text = DateUtil.GetDurationShort(endDateTime - localTimeNow);
            timerRoot.SetActive(true);
            placeBidButtonGroup.alpha = 1;
            placeBidButtonGroup.interactable = true;
            placeBidButtonGroup.blocksRaycasts = true;
        }
    }

    public void DisplayBidScreen()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        // Without a controller, a click only plays the sound and does nothing else.
        if (marketplaceBuyController != null)
        {
            marketplaceBuyController.InitiateDisplayPlaceBid(marketplaceItemRef);
        }
    }
}
