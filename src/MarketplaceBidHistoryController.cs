/*
 * Builds and shows a popup that lists an auctioned item's bid history. SetBidHistoryList first
 * destroys any nodes left from a previous showing. It then instantiates one node for the auction
 * start, followed by one node per bid, and keeps all of them in controllers so the next call can
 * remove them. DisplayPopup fills the list before it activates the panel. ClosePopup only hides
 * the panel, so the nodes stay in place until the next fill.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MarketplaceBidHistoryController : MonoBehaviour
{
    public GameObject popupPanel;
    public GameObject contentRoot;
    /// <summary>
    /// Holds every node spawned by the last fill; it is null before the first fill and after
    /// RemoveAllNodes.
    /// </summary>
    public List<MarketplaceBidHistoryNodeController> controllers;

    public List<MarketplaceItemBidObj> bidHistoryListRef;
    public MarketplaceItemObj marketplaceItemRef;

    public GameObject bidHistoryNodePrefab;

    public void SetBidHistoryList(List<MarketplaceItemBidObj> bidHistoryList, MarketplaceItemObj marketplaceItem)
    {
        // Remove existing bid history nodes
        RemoveAllNodes();

        // bidHistoryList must not be null, because its Count is read below.
        this.bidHistoryListRef = bidHistoryList;
        this.marketplaceItemRef = marketplaceItem;

        controllers = new List<MarketplaceBidHistoryNodeController>();

        // Add the start of the auction node first
        GameObject newNode = Instantiate(
            bidHistoryNodePrefab,
            contentRoot.transform.position,
            contentRoot.transform.rotation,
            contentRoot.transform
        );
        // The start node takes the seller and the starting price from the item itself, so it
        // always appears first, even when the bid list is empty.
        MarketplaceBidHistoryNodeController controller = newNode.GetComponent<MarketplaceBidHistoryNodeController>();
        controller.SetMarketplaceItem(marketplaceItem);

        controllers.Add(controller);

        // Add the rest of the bid history node
        for (int c = 0; c < bidHistoryList.Count; c++)
        {
            MarketplaceItemBidObj marketplaceItemBidRef = bidHistoryList[c];
            // Null entries are skipped, so the node count can be less than the list length plus
            // one.
            if (marketplaceItemBidRef != null)
            {
                GameObject bidNode = Instantiate(
                    bidHistoryNodePrefab,
                    contentRoot.transform.position,
                    contentRoot.transform.rotation,
                    contentRoot.transform
                );

                MarketplaceBidHistoryNodeController bidController = bidNode.GetComponent<MarketplaceBidHistoryNodeController>();
                bidController.SetMarketplaceItemBid(marketplaceItemBidRef);

                controllers.Add(bidController);
            }
        }
    }

    public void RemoveAllNodes()
    {
        if (controllers != null)
        {
            foreach (MarketplaceBidHistoryNodeController controller in controllers)
            {
                Destroy(controller.gameObject);
            }

            // Setting the list to null makes a second call do nothing.
            controllers = null;
        }
    }
    
    public void DisplayPopup(List<MarketplaceItemBidObj> bidHistoryList, MarketplaceItemObj marketplaceItem)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        SetBidHistoryList(bidHistoryList, marketplaceItem);
        // The panel is activated only after the nodes are built.
        popupPanel.SetActive(true);
    }

    public void ClosePopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        popupPanel.SetActive(false);
    }
}
