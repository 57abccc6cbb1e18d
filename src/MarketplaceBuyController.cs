/*
 * Runs the marketplace buy screen: the open auctions of the other sellers, each a card that opens
 * the place-bid popup, and the player's own bids, each a card that collects a won item or the gems
 * of a lost bid. Both lists are fetched from the server whenever the screen opens and after every
 * bid or collect. Placing a bid and collecting share one mutation request key, so they cannot
 * overlap; the bid popup is filled with the listing's bids fetched under its own key.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class MarketplaceBuyController : MonoBehaviour
{
    private const string MarketplaceBuyAuctionsRequestKey = "marketplace.buy.auctions";
    private const string MarketplaceBuyBidsRequestKey = "marketplace.buy.bids";
    private const string MarketplaceBuyPlaceBidRequestKey = "marketplace.buy.place-bid";
    private const string MarketplaceBuyMutationRequestKey = "marketplace.buy.mutation";

    public GameObject marketplaceBuyMainPanel;
    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public MarketplaceAuctionItemBidController marketplaceAuctionItemBidController;

    public GameObject marketplaceAuctionItemContentRoot;
    public GameObject marketplaceAuctionItemNodePrefab;
    public GameObject marketplaceBidContentRoot;
    public GameObject marketplaceBidNodePrefab;

    private List<MarketplaceAuctionItemNodeController> marketplaceAuctionItemNodeControllers;
    private List<MarketplaceBidNodeController> marketplaceBidNodeControllers;

    /// <summary>
    /// The lists of the last successful fetch; null before the first.
    /// </summary>
    public List<MarketplaceItemObj> marketplaceItemList;
    public List<MarketplaceItemBidObj> marketplaceItemBidList;

    /// <summary>
    /// The listing whose bids are being fetched for the popup, and the listing and price of the
    /// bid being placed, read by the reply handlers.
    /// </summary>
    public MarketplaceItemObj selectedMarketplaceItemRef;
    public MarketplaceItemObj biddingMarketplaceItemRef;
    public int biddingPrice;

    /// <summary>
    /// Shows the buy panel with the lists held, then fetches both again.
    /// </summary>
    public void InitializeMarketplaceBuy()
    {
        LobbyUiTransitionUtility.Show(marketplaceBuyMainPanel);

        RenderAuctions();
        RenderBids();
        RefreshMarketplaceBuyData();
    }

    public void CloseMarketplaceBuyMainPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Hide(marketplaceBuyMainPanel);
    }

    public void RefreshMarketplaceBuyData()
    {
        if (lobbyController.BeginPanelRefreshRequest(MarketplaceBuyAuctionsRequestKey, null))
        {
            APIHelper.GetOpenMarketplaceItems(CheckGetOpenMarketplaceItemsResponseAndRender);
        }

        if (lobbyController.BeginPanelRefreshRequest(MarketplaceBuyBidsRequestKey, null))
        {
            APIHelper.GetBidsByAccount(CheckGetBidsByAccountResponseAndRender, AxieSessionHelper.GetAccountWallet().id);
        }
    }

    public void CheckGetOpenMarketplaceItemsResponseAndRender()
    {
        lobbyController.EndInlineRequest(MarketplaceBuyAuctionsRequestKey);

        GetMarketplaceItemsResponse response = APIHelper.instance.getOpenMarketplaceItemsResponse;
        if (response != null && response.resultCode.Equals("0"))
        {
            marketplaceItemList = response.data;
            RenderAuctions();
        }
        else
        {
            lobbyController.DisplayErrorPanel(response != null ? response.resultMessage : "Unable to load the auctions.");
        }
    }

    public void CheckGetBidsByAccountResponseAndRender()
    {
        lobbyController.EndInlineRequest(MarketplaceBuyBidsRequestKey);

        GetMarketplaceItemBidsResponse response = APIHelper.instance.getBidsByAccountResponse;
        if (response != null && response.resultCode.Equals("0"))
        {
            marketplaceItemBidList = response.data;
            RenderBids();
        }
        else
        {
            lobbyController.DisplayErrorPanel(response != null ? response.resultMessage : "Unable to load your bids.");
        }
    }

    //------------- Place bid ------------------------
    /// <summary>
    /// Fetches the listing's bids, then opens the place-bid popup on them. The listing may be one
    /// shown a while ago, so its latest bid and bid count are taken from the fetched bids, highest
    /// first.
    /// </summary>
    public void InitiateDisplayPlaceBid(MarketplaceItemObj marketplaceItem)
    {
        if (marketplaceItem == null || !lobbyController.BeginPanelRefreshRequest(MarketplaceBuyPlaceBidRequestKey, null))
        {
            return;
        }

        selectedMarketplaceItemRef = marketplaceItem;
        APIHelper.GetBidsByItem(CheckGetBidsByItemResponseAndDisplayPlaceBid, marketplaceItem.id);
    }

    public void CheckGetBidsByItemResponseAndDisplayPlaceBid()
    {
        lobbyController.EndInlineRequest(MarketplaceBuyPlaceBidRequestKey);

        GetMarketplaceItemBidsResponse response = APIHelper.instance.getMarketplaceItemBidsResponse;
        if (response != null && response.resultCode.Equals("0"))
        {
            List<MarketplaceItemBidObj> bids = response.data ?? new List<MarketplaceItemBidObj>();
            selectedMarketplaceItemRef.latestBid = bids.Count > 0 ? bids[0] : null;
            selectedMarketplaceItemRef.bidCount = bids.Count;

            marketplaceAuctionItemBidController.SetItem(this, selectedMarketplaceItemRef, bids);
            marketplaceAuctionItemBidController.DisplayPopup();
        }
        else
        {
            lobbyController.DisplayErrorPanel(response != null ? response.resultMessage : "Unable to load the bids.");
        }
    }

    /// <summary>
    /// Sends the bid under the mutation key; nothing is sent while a bid or collect is open.
    /// </summary>
    public void BidItem(MarketplaceItemObj marketplaceItem, int price, InlineBusyTarget busyTarget = null)
    {
        if (!lobbyController.TryBeginInlineRequest(MarketplaceBuyMutationRequestKey, busyTarget))
        {
            return;
        }

        biddingMarketplaceItemRef = marketplaceItem;
        biddingPrice = price;

        MarketplaceBidRequest request = new MarketplaceBidRequest();
        request.data = new MarketplaceBidRequestData(AxieSessionHelper.GetAccountWallet().id, marketplaceItem.id, null, price);

        APIHelper.BidItem(request, CheckBidItemResponseAndRefresh);
    }

    /// <summary>
    /// On success the popup closes, the bid's gems leave the wallet held by the session, the
    /// header redraws, the bid shows in the obtained panel and both lists are fetched again.
    /// </summary>
    public void CheckBidItemResponseAndRefresh()
    {
        MarketplaceItemResponse response = APIHelper.instance.bidItemResponse;
        if (response != null && response.resultCode.Equals("0"))
        {
            marketplaceAuctionItemBidController.HidePopup();

            AxieSessionHelper.GetAccountWallet().gemAmount -= biddingPrice;
            lobbyController.RefreshUi(LobbyUiScope.Header);

            obtainedController.SetMarketplaceItemBid(biddingMarketplaceItemRef, biddingPrice);
            obtainedController.DisplayObtainedPanel();

            lobbyController.EndInlineRequest(MarketplaceBuyMutationRequestKey);
            RefreshMarketplaceBuyData();
        }
        else
        {
            lobbyController.EndInlineRequest(MarketplaceBuyMutationRequestKey);
            lobbyController.DisplayErrorPanel(response != null ? response.resultMessage : "Unable to place the bid.");
        }
    }

    //------------- Collect bid ------------------------
    /// <summary>
    /// Collects a won item or the gems of a lost bid under the mutation key.
    /// </summary>
    public void CollectBid(MarketplaceItemBidObj marketplaceItemBid, InlineBusyTarget busyTarget = null)
    {
        if (!lobbyController.TryBeginInlineRequest(MarketplaceBuyMutationRequestKey, busyTarget))
        {
            return;
        }

        MarketplaceBidRequest request = new MarketplaceBidRequest();
        request.data = new MarketplaceBidRequestData(AxieSessionHelper.GetAccountWallet().id, null, marketplaceItemBid.id, 0);

        APIHelper.CollectBid(request, CheckCollectBidResponseAndRefresh);
    }

    /// <summary>
    /// On success applies what was obtained to the session and reloads the account's items, then
    /// fetches the bids again, redraws the header and shows what was obtained.
    /// </summary>
    public void CheckCollectBidResponseAndRefresh()
    {
        GenericItemResponse response = APIHelper.instance.collectBidResponse;
        if (response != null && response.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponse(response.data);
            APIHelper.GetAccountItems(AxieSessionHelper.GetAccountWallet().id, delegate
            {
                GetAccountItemsResponseWrapper itemsResponse = APIHelper.instance.getAccountItemsResponseWrapper;
                if (itemsResponse != null && itemsResponse.response != null && itemsResponse.response.resultCode == "0" && itemsResponse.response.data != null)
                {
                    AxieSessionHelper.SetAccountItemsList(itemsResponse.response.data.listAccountItems.items);
                }
                lobbyController.MarkDirty(LobbyUiScope.Items | LobbyUiScope.Marketplace);

                lobbyController.EndInlineRequest(MarketplaceBuyMutationRequestKey);
                RefreshMarketplaceBuyData();
                lobbyController.RefreshUi(LobbyUiScope.Header);

                obtainedController.SetObtainedList(response.data);
                obtainedController.DisplayObtainedPanel();
            });
        }
        else
        {
            lobbyController.EndInlineRequest(MarketplaceBuyMutationRequestKey);
            lobbyController.DisplayErrorPanel(response != null ? response.resultMessage : "Unable to collect the bid.");
        }
    }

    //------------- Cards ------------------------
    private void RenderAuctions()
    {
        RemoveNodes(marketplaceAuctionItemNodeControllers);
        marketplaceAuctionItemNodeControllers = new List<MarketplaceAuctionItemNodeController>();

        if (marketplaceItemList == null)
        {
            return;
        }

        foreach (MarketplaceItemObj marketplaceItem in marketplaceItemList)
        {
            if (marketplaceItem != null)
            {
                MarketplaceAuctionItemNodeController controller = AddNode(marketplaceAuctionItemNodePrefab, marketplaceAuctionItemContentRoot).GetComponent<MarketplaceAuctionItemNodeController>();
                controller.SetItem(this, marketplaceItem);
                marketplaceAuctionItemNodeControllers.Add(controller);
            }
        }
    }

    private void RenderBids()
    {
        RemoveNodes(marketplaceBidNodeControllers);
        marketplaceBidNodeControllers = new List<MarketplaceBidNodeController>();

        if (marketplaceItemBidList == null)
        {
            return;
        }

        foreach (MarketplaceItemBidObj marketplaceItemBid in marketplaceItemBidList)
        {
            if (marketplaceItemBid != null)
            {
                MarketplaceBidNodeController controller = AddNode(marketplaceBidNodePrefab, marketplaceBidContentRoot).GetComponent<MarketplaceBidNodeController>();
                controller.SetItem(this, marketplaceItemBid);
                marketplaceBidNodeControllers.Add(controller);
            }
        }
    }

    private static GameObject AddNode(GameObject prefab, GameObject contentRoot)
    {
        return Instantiate(prefab, contentRoot.transform.position, contentRoot.transform.rotation, contentRoot.transform);
    }

    /// <summary>
    /// The removed cards are deactivated at once, as they are destroyed only at the end of the
    /// frame.
    /// </summary>
    private static void RemoveNodes<T>(List<T> controllers) where T : MonoBehaviour
    {
        if (controllers == null)
        {
            return;
        }

        foreach (T controller in controllers)
        {
            controller.gameObject.SetActive(false);
            Destroy(controller.gameObject);
        }
    }
}
