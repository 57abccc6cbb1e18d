/*
 * Renders one row of the bid history popup. The row is either the auction-start row, built from a
 * marketplace item, or a bid row, built from a single bid. Each setter writes both the description
 * and the price text.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MarketplaceBidHistoryNodeController : MonoBehaviour
{
    public TextMeshProUGUI descText;
    public TextMeshProUGUI priceText;
    
    public MarketplaceItemObj marketplaceItemRef;
    public MarketplaceItemBidObj marketplaceItemBidRef;

    public void SetMarketplaceItem(MarketplaceItemObj marketplaceItemRef)
    {
        this.marketplaceItemRef = marketplaceItemRef;

        // The starting row names the seller from the item's wallet and shows the item's starting
        // price.
        descText.text = marketplaceItemRef.AccountWallet.nickname + " started auction";

        priceText.text = marketplaceItemRef.price.ToString();
    }

    public void SetMarketplaceItemBid(MarketplaceItemBidObj marketplaceItemBidRef)
    {
        this.marketplaceItemBidRef = marketplaceItemBidRef;

        descText.text = marketplaceItemBidRef.AccountWallet.nickname + " placed a bid";

        priceText.text = marketplaceItemBidRef.price.ToString();
    }
}
