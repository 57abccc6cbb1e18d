/*
 * Runs the marketplace sell screen, which has two tabs. The sell tab builds a filtered inventory
 * of listable account items in a virtualized grid. Its details panel shows stats, traits or scroll
 * skill rows, plus a button whose state depends on the item. The listing tab shows the account's
 * marketplace items. List, relist, collect and unequip all share one mutation request key, so they
 * cannot overlap. Each success patches local state, usually reloads account items, then ends the
 * key and runs a completion step that refreshes listings and shows the obtained panel.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using System;

public class MarketplaceSellController : MonoBehaviour
{
    /// <summary>
    /// The lobby controller takes these keys in its begin calls. When TryBeginInlineRequest or
    /// BeginPanelRefreshRequest returns false, the caller returns without sending anything. Each
    /// kind of request therefore has its own key.
    /// </summary>
    private const string MarketplaceSellRefreshRequestKey = "marketplace.sell.refresh";
    /// <summary>
    /// List, relist, collect sales, collect return and unequip all use this one key. It is ended
    /// only in their failure branches, in the relist success branch, or in
    /// CheckRefreshAccountItemsAfterMarketplaceMutation.
    /// </summary>
    private const string MarketplaceSellMutationRequestKey = "marketplace.sell.mutation";
    private const string MarketplaceSellBidHistoryRequestKey = "marketplace.sell.bid-history";

    /// <summary>
    /// FilterListBasedOnIndex appends this many null entries after the filtered items, and each one
    /// becomes an empty cell. For example, 4 matching items give the sell grid 34 cells.
    /// </summary>
    public static int EXTRA_QUANTITY = 30;

    public GameObject marketplaceSellMainPanel;
    public GameObject marketplaceSellPanel;
    public GameObject marketplaceListingPanel;
    public AxieLobbyController lobbyController; 
    public ObtainedController obtainedController;
    public ConfirmationController confirmationController;
    public MarketplaceBidHistoryController marketplaceBidHistoryController;

    /// <summary>
    /// These lists collect every node controller the grid views bind, each added once. They are
    /// replaced with new empty lists whenever the grids are cleared.
    /// </summary>
    public List<MarketplaceListingItemNodeController> marketplaceListingItemNodeControllers;
    public List<MarketplaceSellItemNodeController> marketplaceSellItemNodeControllers;

    /// <summary>
    /// Holds the unfiltered items that have a positive quantity, with icon charms dropped for
    /// non-sellers. RemoveAllNodes sets it to null until InitializeListableItemList rebuilds it.
    /// </summary>
    public List<AccountItemObj> listableItemList;
    /// <summary>
    /// Holds the account's marketplace items from the last successful refresh, patched in between
    /// by UpsertMarketplaceItemLocal and RemoveMarketplaceItemLocal. It stays null until the first
    /// response, and the listing grid indexes into it directly.
    /// </summary>
    public List<MarketplaceItemObj> marketplaceItemList;
    /// <summary>
    /// Holds the current filter's items followed by the null padding. Sell grid cell index i shows
    /// entry i.
    /// </summary>
    private readonly List<AccountItemObj> displayedListableItemList = new List<AccountItemObj>();
    private VirtualizedGridView sellGridView;
    private VirtualizedGridView listingGridView;
    /// <summary>
    /// RefreshListingData writes this and openListingPanelAfterRefresh. The GetItemsByAccount
    /// callback reads them to decide whether to show an error and whether to reopen the listing
    /// tab.
    /// </summary>
    private bool showErrorOnListingRefresh = true;
    /// <summary>
    /// ListItem and RemoveEquip read this selection when the user confirms. SelectItem sets it, and
    /// it is cleared by deselecting, filtering or clearing the sell grid.
    /// </summary>
    public AccountItemObj selectedAccountItemRef;
    public ItemBaseObj selectedItemBaseRef;
    /// <summary>
    /// The relist request, the collect handlers and the bid popup all read this. It is set before
    /// each of those requests so the callback acts on the same item.
    /// </summary>
    public MarketplaceItemObj selectedMarketplaceItemRef;
    public int selectedModeIndex;
    /// <summary>
    /// Holds the filter category, where 0 shows every listable type. It is kept across inventory
    /// rebuilds and reapplied by InitializeListableItemList.
    /// </summary>
    public int selectedIndex;
    /// <summary>
    /// SelectItem starts this at the item's base price. AddPrice and MinusPrice then move it in
    /// steps of GetMinPriceDelta.
    /// </summary>
    public int selectedPrice;
    /// <summary>
    /// Both values come from the session in UpdateMaxListing. A maxListing of zero or less means
    /// listing is unavailable, which shows "N/A" and the "NO LISTING" button.
    /// </summary>
    public int listingCount;
    public int maxListing;
    private bool openListingPanelAfterRefresh;

    public GameObject detailsPanel;
    public GameObject marketplaceSellItemContentRoot;
    public ScrollRect scrollRect;

    public Image itemBorder;
    public Image itemImage;
    public TextMeshProUGUI itemRankNameText;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI itemQuantityText;
    public GameObject statGroupRoot;
    public MarketplaceManaCoreStatsView manaStatsView;
    public GameObject[] statRoots;
    public TextMeshProUGUI[] statNameTexts;
    public TextMeshProUGUI[] statValueTexts;
    public Image[] statImages;
    public GameObject metaStatGroupRoot;
    public List<GameObject> traitRoots;
    public List<Image> traitBorderImages;
    public List<TextMeshProUGUI> traitTypeTexts;
    public List<TextMeshProUGUI> traitValueTexts;
    public List<GameObject> specialRoots;
    public List<Image> specialBorderImages;
    public List<TextMeshProUGUI> specialTypeTexts;
    public List<TextMeshProUGUI> specialValueTexts;
    public GameObject skillRoot;
    public TextMeshProUGUI skillPartNameText;
    public GameObject skillResourceRoot;
    public Image skillResourceImage;
    public TextMeshProUGUI skillResourceText;
    public GameObject[] skillRoots;
    public TextMeshProUGUI[] skillTypeTexts;
    public TextMeshProUGUI[] skillDescTexts;
    public LayoutGroup layoutGroup;
    public ContentSizeFitter contentSizeFitter;

    public CanvasGroup sellButtonGroup;
    public GameObject sellButton;
    public GameObject unequipButton; 
    public GameObject priceGroup;
    public TextMeshProUGUI sellButtonText;
    public TextMeshProUGUI priceText;
    public GameObject minusPriceButton;
    public GameObject addPriceButton;
    public TextMeshProUGUI maxListingText;

    public Color baseColor;
    public Color specialColor;
    public Sprite baseBorder;
    public Sprite specialBorder;
    /// <summary>
    /// These sprites label the skill resource requirement. Any left unassigned are loaded once by
    /// ResolveSkillResourceSprites.
    /// </summary>
    public Sprite moonSprite;
    public Sprite sunSprite;
    public Sprite starSprite;

    //Focus
    public GameObject sellFocusedObject;
    public GameObject listingFocusedObject;
    public GameObject sellUnfocusedObject;
    public GameObject listingUnfocusedObject;
    public GameObject[] filterCategoryFocusedObjects;
    public GameObject[] filterCategoryUnfocusedObjects;

    public GameObject marketplaceSellItemNodePrefab;

    public GameObject marketplaceListingItemContentRoot;
    public ScrollRect listingScrollRect;
    public GameObject marketplaceListingItemNodePrefab;  

    public void DisplayMarketplaceSellMainPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(marketplaceSellMainPanel);
    }

    /// <summary>
    /// Plays the click sound, then hides the panel. HideMarketplaceSellMainPanel hides it without
    /// the sound.
    /// </summary>
    public void CloseMarketplaceSellMainPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideMarketplaceSellMainPanel();
    }

    public void HideMarketplaceSellMainPanel()
    {
        LobbyUiTransitionUtility.Hide(marketplaceSellMainPanel);
    }

    //---------------- Sell -----------------
    public void InitializeMarketplaceSell()
    {
        // Resets the mode and rebuilds the sell inventory, then reads the listing count and limit.
        // RefreshButton and the counter text depend on those two values.
        selectedModeIndex = 0;
        InitializeSellInventory();
        UpdateMaxListing();
    }

    /// <summary>
    /// Delegates to the overload with errors shown on refresh.
    /// </summary>
    public void InitializeListing()
    {
        InitializeListing(true);
    }

    /// <summary>
    /// Switches to the listing tab at once and shows the cached list if there is one, otherwise an
    /// empty grid. It then requests fresh data, and the callback re-renders the grid.
    /// </summary>
    public void InitializeListing(bool showErrorOnRefresh = true)
    {
        SwitchToListingTab();

        if (marketplaceItemList != null)
        {
            RenderMarketplaceItemList(false);
        }
        else
        {
            RemoveAllListingNodes();
        }

        // Passes false for reopening because the tab is already visible.
        RefreshListingData(showErrorOnRefresh, false);
    }

    //------------- Refresh MarketplaceItemList ------------------------
    public void CheckGetItemsByAccountResponseAndInitializeMarketplaceItemList()
    {
        // The refresh key is ended before the result is checked, so a failed response still
        // releases it.
        lobbyController.EndInlineRequest(MarketplaceSellRefreshRequestKey);

        // On the success code, the whole list is replaced by the server data. On failure, the
        // error panel appears only if the last RefreshListingData asked for it, so background
        // refreshes after mutations fail silently.
        if (APIHelper.instance.getMarketplaceItemsResponse != null && APIHelper.instance.getMarketplaceItemsResponse.resultCode.Equals("0"))
        {
            marketplaceItemList = APIHelper.instance.getMarketplaceItemsResponse.data;
            RenderMarketplaceItemList(openListingPanelAfterRefresh);
        }
        else if (showErrorOnListingRefresh)
        {
            lobbyController.DisplayErrorPanel(APIHelper.instance.getMarketplaceItemsResponse != null ? APIHelper.instance.getMarketplaceItemsResponse.resultMessage : "Unable to load your listings.");
        }
    }

    public void DisplayListingPanel()
    {
        SwitchToListingTab();
    }

    public void HideListingPanel()
    {  
        LobbyUiTransitionUtility.Hide(marketplaceListingPanel);
    }

    public void DisplaySellPanel()
    {
        SwitchToSellTab();
        if (lobbyController.HasDirtyScope(LobbyUiScope.Marketplace))
        {
            lobbyController.RefreshUi(LobbyUiScope.Marketplace);
        }
    }

    public void HideSellPanel()
    {
        LobbyUiTransitionUtility.Hide(marketplaceSellPanel);
    }

    /// <summary>
    /// Clearing first drops the selection and hides the details. The rebuild then re-filters with
    /// the current index, and switching tabs redraws the visible cells.
    /// </summary>
    public void InitializeSellInventory()
    {
        RemoveAllNodes();
        InitializeListableItemList();
        DisplaySellPanel();
    }

    /// <summary>
    /// For example, 3 items on sale with a limit of 10 shows "3/10", while a limit of 0 shows
    /// "N/A".
    /// </summary>
    public void UpdateMaxListing()
    {
        listingCount = AxieSessionHelper.GetOnSaleItemList().Count;
        maxListing = AxieSessionHelper.GetAccountWallet().listLimit;

        if (maxListing > 0)
        {
            maxListingText.text = listingCount + "/" + maxListing;
        }
        else
        {
            maxListingText.text = "N/A";
        }
    }

    public void RemoveAllListingNodes()
    {
        GetListingGridView().ClearItems();
        marketplaceListingItemNodeControllers = new List<MarketplaceListingItemNodeController>();
    }

    /// <summary>
    /// Clears the sell grid, the filtered list, the selection and the unfiltered list, and hides
    /// the details panel directly.
    /// </summary>
    public void RemoveAllNodes()
    {
        GetSellGridView().ClearItems();
        displayedListableItemList.Clear();

        selectedAccountItemRef = null;
        selectedItemBaseRef = null;
        listableItemList = null;
        marketplaceSellItemNodeControllers = new List<MarketplaceSellItemNodeController>();
        detailsPanel.SetActive(false);
    }

    /// <summary>
    /// Builds the list from the session's listable items, skipping null entries, zero-quantity
    /// entries and icon charms when the account is not an icon charm seller. SelectFilterIndex then
    /// rebuilds the displayed list and the grid count.
    /// </summary>
    public void InitializeListableItemList()
    {
        List<AccountItemObj> accountItemList = AxieSessionHelper.GetListableItemList();
        listableItemList = new List<AccountItemObj>();
        marketplaceSellItemNodeControllers = new List<MarketplaceSellItemNodeController>();

        bool isIconCharmSeller = MarketplaceHelper.IsIconCharmSeller();
        for (int i = 0; i < accountItemList.Count; i++)
        {
            AccountItemObj accountItem = accountItemList[i];
            if (accountItem != null && accountItem.quantity > 0)
            {
                if (!isIconCharmSeller && MarketplaceHelper.IsIconCharm(accountItem))
                {
                    continue;
                }

                listableItemList.Add(accountItem);
            }
        }

        SelectFilterIndex(selectedIndex);
    }

    /// <summary>
    /// Only sets the listing grid's cell count, where a null list gives 0. Cells are filled later
    /// through BindListingCell.
    /// </summary>
    public void InitializeMarketplaceItemList()
    {
        marketplaceListingItemNodeControllers = new List<MarketplaceListingItemNodeController>();

        if (marketplaceItemList == null)
        {
            GetListingGridView().SetItemCount(0);
            return;
        }

        GetListingGridView().SetItemCount(marketplaceItemList.Count);
    }

    /// <summary>
    /// Clears the selection, redraws the visible sell cells so their highlight drops, and hides the
    /// details.
    /// </summary>
    public void DeselectAllNodes()
    {
        selectedAccountItemRef = null;
        selectedItemBaseRef = null;

        RefreshVisibleSellNodes();

        HideDetails();
    }

    /// <summary>
    /// Scrolls the sell grid back to its start.
    /// </summary>
    public void ForceScrollRectMax()
    {
        GetSellGridView().ScrollToStart();
    }

    /// <summary>
    /// Picks the details button state, checking in a fixed order. Icon charms skip the listing
    /// limit: on sale, then seller status, then list. All other items hit the limit checks before
    /// the sale and equip checks. So with a listingCount of 10 and a maxListing of 10, even an
    /// equipped core shows "MAXED LISTING" instead of the unequip button.
    /// </summary>
    public void RefreshButton(AccountItemObj accountItem)
    {
        if (MarketplaceHelper.IsIconCharm(accountItem))
        {
            if (accountItem.IsOnSale())
            {
                ShowDisabledSellButton("ON SALE");
                return;
            }

            if (!MarketplaceHelper.IsIconCharmSeller())
            {
                ShowDisabledSellButton("NOT TRADABLE");
                return;
            }

            ShowListButton();
            return;
        }

        //Max Listing
        if (maxListing <= 0)
        {
            // A limit of zero or less blocks every item except icon charms.
            ShowDisabledSellButton("NO LISTING");
            return;
        }
        else if (listingCount >= maxListing)
        {
            ShowDisabledSellButton("MAXED LISTING");
            return;
        }

        //If not maxed, check what type
        string type = accountItem.ItemBase.type;
        // The type string selects the branch below.
        string category = accountItem.ItemBase.category;
        if (accountItem.IsOnSale())
        {
            ShowDisabledSellButton("ON SALE");
            return;
        }

        // PrimalCore is matched with Contains, so any type string containing that name takes this
        // branch. The other types need an exact match.
        if (type.Contains(ItemBaseType.PrimalCore.ToString()))
        {
            if (AxieSessionHelper.IsPrimalCoreBeingUsed(accountItem.id))
            {
                ShowUnequipButton();
            }
            else
            {
                // Only an unequipped core of grade 0 can be listed. Any higher grade shows "NEEDS
                // RESET".
                if (MarketplaceHelper.GetPrimalCoreGrade(accountItem) > 0)
                {
                    ShowDisabledSellButton("NEEDS RESET");
                    return;
                }

                ShowListButton();
            }
        }
        else if (type.Equals(ItemBaseType.MetaCrystal.ToString()))
        {
            if (AxieSessionHelper.IsMetaCrystalBeingUsed(accountItem.id))
            {
                ShowUnequipButton();
            }
            else
            {
                ShowListButton();
            }
        }
        else if (type.Equals(ItemBaseType.ManaCore.ToString()))
        {
            if (AxieSessionHelper.IsManaCoreBeingUsed(accountItem.id))
            {
                ShowUnequipButton();
            }
            else
            {
                // Same rule as primal cores, using the grade read by GetManaCoreGrade.
                int manaCoreGrade = GetManaCoreGrade(accountItem);
                if (manaCoreGrade > 0)
                {
                    ShowDisabledSellButton("NEEDS RESET");
                    return;
                }

                ShowListButton();
            }
        }
        else if (type.Equals(ItemBaseType.MorphScroll.ToString()))
        {
            ShowListButton();
        }
        else
        {
            // Any other type gets no price, sell or unequip control.
            priceGroup.SetActive(false);
            sellButton.SetActive(false);
            unequipButton.SetActive(false);
        }
    }

    /// <summary>
    /// The sell button stays visible as a dimmed, non-interactive label at alpha 0.8, with the
    /// price controls hidden.
    /// </summary>
    private void ShowDisabledSellButton(string buttonLabel)
    {
        priceGroup.SetActive(false);
        sellButtonText.text = buttonLabel;
        sellButtonGroup.alpha = 0.8f;
        sellButtonGroup.interactable = false;
        sellButton.SetActive(true);
        unequipButton.SetActive(false);
    }

    /// <summary>
    /// The only state that shows the price group and makes the sell button interactive. The price
    /// text is rewritten from selectedPrice.
    /// </summary>
    private void ShowListButton()
    {
        priceText.text = selectedPrice + "";
        priceGroup.SetActive(true);
        sellButtonText.text = "LIST";
        sellButtonGroup.alpha = 1;
        sellButtonGroup.interactable = true;
        sellButton.SetActive(true);
        unequipButton.SetActive(false);
    }

    /// <summary>
    /// Hides the sell button and the price controls and shows only the unequip button.
    /// </summary>
    private void ShowUnequipButton()
    {
        priceGroup.SetActive(false);
        sellButtonGroup.alpha = 1;
        sellButtonGroup.interactable = false;
        sellButton.SetActive(false);
        unequipButton.SetActive(true);
    }

    /// <summary>
    /// Confirms first, then relists selectedMarketplaceItemRef, which must already be set.
    /// </summary>
    public void AttemptRelistItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        confirmationController.GetConfirmation("Relist item for sale?", () => RelistItem());
    }

    /// <summary>
    /// With no busy target given, the sell button group shows "Relisting..." while the request is
    /// open. If the mutation key is already taken, nothing is sent.
    /// </summary>
    public void RelistItem(InlineBusyTarget busyTarget = null)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (busyTarget == null)
        {
            busyTarget = LobbyBusyButtonUtility.Prepare(sellButtonGroup, "Relisting...", sellButtonText);
        }

        if (!lobbyController.TryBeginInlineRequest(MarketplaceSellMutationRequestKey, busyTarget))
        {
            return;
        }

        GenericMarketplaceItemRequest request = new GenericMarketplaceItemRequest();
        // The request carries the wallet id and the selected marketplace item's id.
        GenericMarketplaceItemRequestData data = new GenericMarketplaceItemRequestData(AxieSessionHelper.GetAccountWallet().id, selectedMarketplaceItemRef.id);
        request.data = data;

        APIHelper.RelistItem(request, CheckRelistItemResponseAndRefresh);
    }

    /// <summary>
    /// The confirmation text includes the current price, and ListItem reads selectedPrice when the
    /// user confirms.
    /// </summary>
    public void AttemptListItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        confirmationController.GetConfirmation("List item for " + selectedPrice + " Rainbow Gems?", () => ListItem());
    }

    /// <summary>
    /// Lists the selected item at selectedPrice under the mutation key, showing "Listing..." on the
    /// sell button by default.
    /// </summary>
    public void ListItem(InlineBusyTarget busyTarget = null)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (busyTarget == null)
        {
            busyTarget = LobbyBusyButtonUtility.Prepare(sellButtonGroup, "Listing...", sellButtonText);
        }

        if (!lobbyController.TryBeginInlineRequest(MarketplaceSellMutationRequestKey, busyTarget))
        {
            return;
        }

        ListItemRequest request = new ListItemRequest();
        // The whole available quantity of the selected item goes into this single listing.
        ListItemRequestData data = new ListItemRequestData(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id, selectedPrice, selectedAccountItemRef.GetAvailableQuantity());
        request.data = data;

        APIHelper.ListItem(request, CheckListItemResponseAndRefresh);
    }

    /// <summary>
    /// On success, upserts the returned listing locally. It re-renders the grid if the listing tab
    /// is open, otherwise it marks the marketplace scope dirty. It then starts a silent refresh,
    /// ends the mutation key and shows the sale in the obtained panel. Unlike listing or
    /// collecting, it does not reload account items.
    /// </summary>
    public void CheckRelistItemResponseAndRefresh()
    {
        if (APIHelper.instance.relistItemResponse != null && APIHelper.instance.relistItemResponse.resultCode.Equals("0"))
        {
            MarketplaceItemObj marketplaceItem = APIHelper.instance.relistItemResponse.data != null ? APIHelper.instance.relistItemResponse.data.marketplaceItem : null;
            UpsertMarketplaceItemLocal(marketplaceItem);

            if (marketplaceListingPanel.activeSelf)
            {
                RenderMarketplaceItemList(true);
            }
            else
            {
                lobbyController.MarkDirty(LobbyUiScope.Marketplace);
            }

            // This refresh hides errors and does not reopen the panel. When it arrives, the server
            // list replaces the local patch.
            RefreshListingData(false, false);
            lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
            obtainedController.SetMarketplaceItemSale(APIHelper.instance.relistItemResponse.data.marketplaceItem);
            obtainedController.DisplayObtainedPanel();
        }
        else
        {       
            lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.relistItemResponse != null ? APIHelper.instance.relistItemResponse.resultMessage : "Unable to relist the item.");
            
        }
    }

    /// <summary>
    /// On success, upserts the new listing locally and reloads account items. The listed item's
    /// quantity or sale state changes, and the sell inventory and RefreshButton depend on it.
    /// </summary>
    public void CheckListItemResponseAndRefresh()
    {       
        if (APIHelper.instance.listItemResponse != null && APIHelper.instance.listItemResponse.resultCode.Equals("0"))
        {
            MarketplaceItemObj marketplaceItem = APIHelper.instance.listItemResponse.data != null ? APIHelper.instance.listItemResponse.data.marketplaceItem : null;
            UpsertMarketplaceItemLocal(marketplaceItem);
            // This delegate runs after the reload handler has ended the mutation key, and it runs
            // whether or not the reload succeeded.
            RefreshAccountItemsAfterMarketplaceMutation(delegate
            {
                RefreshListingData(false, false);
                lobbyController.RefreshUi(LobbyUiScope.Header);

                obtainedController.SetMarketplaceItemSale(APIHelper.instance.listItemResponse.data.marketplaceItem);
                obtainedController.DisplayObtainedPanel();
            });
        }
        else
        {
            lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.listItemResponse != null ? APIHelper.instance.listItemResponse.resultMessage : "Unable to list the item.");
        }
    }

    /// <summary>
    /// Called from a listing node. The item is stored first because RelistItem reads the field only
    /// when the user confirms, and the busy target is passed through to it.
    /// </summary>
    public void RelistMarketplaceItem(MarketplaceItemObj marketplaceItemRef, InlineBusyTarget busyTarget = null)
    {
        selectedMarketplaceItemRef = marketplaceItemRef;
        MasterAudio.PlaySoundAndForget("ButtonClick");
        confirmationController.GetConfirmation("Relist item for sale?", () => RelistItem(busyTarget));
    }

    /// <summary>
    /// Acts only when the listing's status is 1 and the current Unix time has reached endDate.
    /// Otherwise nothing happens. A latest bid with a non-empty id routes to collecting sales, and
    /// anything else routes to collecting the unsold return. For example, with an endDate of 1000
    /// and a current time of 999, nothing is sent.
    /// </summary>
    public void CollectMarketplaceItem(MarketplaceItemObj marketplaceItemRef, InlineBusyTarget busyTarget = null)
    {
        long currentTime = DateUtil.GetCurrentUnixTimestamp();
        long endDate = marketplaceItemRef.endDate;

        if (marketplaceItemRef.status == 1 && currentTime >= endDate)
        {
            if (marketplaceItemRef.latestBid != null && marketplaceItemRef.latestBid.id != null && !marketplaceItemRef.latestBid.id.Equals(""))
            {
                CollectMarketplaceItemSales(marketplaceItemRef, busyTarget);
            }
            else
            {
                CollectMarketplaceItemReturn(marketplaceItemRef, busyTarget);
            }
        }
    }

    /// <summary>
    /// The item is stored once the request has begun, because the response handler removes it from
    /// the local list by that id.
    /// </summary>
    public void CollectMarketplaceItemSales(MarketplaceItemObj marketplaceItemRef, InlineBusyTarget busyTarget = null)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (!lobbyController.TryBeginInlineRequest(MarketplaceSellMutationRequestKey, busyTarget))
        {
            return;
        }
        selectedMarketplaceItemRef = marketplaceItemRef;

        GenericMarketplaceItemRequest request = new GenericMarketplaceItemRequest();
        GenericMarketplaceItemRequestData data = new GenericMarketplaceItemRequestData(AxieSessionHelper.GetAccountWallet().id, marketplaceItemRef.id);
        request.data = data;

        APIHelper.CollectMarketplaceItemSales(request, CheckCollectMarketplaceItemSalesResponseAndRefresh);
    }

    /// <summary>
    /// On success, applies the returned items to the session and drops the collected listing
    /// locally. It then reloads account items before refreshing listings and the header and showing
    /// what was obtained.
    /// </summary>
    public void CheckCollectMarketplaceItemSalesResponseAndRefresh()
    {   
        if (APIHelper.instance.collectMarketplaceItemSalesResponse != null && APIHelper.instance.collectMarketplaceItemSalesResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponse(APIHelper.instance.collectMarketplaceItemSalesResponse.data);
            RemoveMarketplaceItemLocal(selectedMarketplaceItemRef != null ? selectedMarketplaceItemRef.id : null);
            RefreshAccountItemsAfterMarketplaceMutation(delegate
            { 
                RefreshListingData(false, false);
                lobbyController.RefreshUi(LobbyUiScope.Header);

                obtainedController.SetObtainedList(APIHelper.instance.collectMarketplaceItemSalesResponse.data);      
                obtainedController.DisplayObtainedPanel();
            });
        }
        else
        {
            lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.collectMarketplaceItemSalesResponse != null ? APIHelper.instance.collectMarketplaceItemSalesResponse.resultMessage : "Unable to collect the sale.");
        }
    }

    /// <summary>
    /// Same flow as collecting sales, but uses the return endpoint for listings that ended without
    /// a bid.
    /// </summary>
    public void CollectMarketplaceItemReturn(MarketplaceItemObj marketplaceItemRef, InlineBusyTarget busyTarget = null)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (!lobbyController.TryBeginInlineRequest(MarketplaceSellMutationRequestKey, busyTarget))
        {
            return;
        }
        selectedMarketplaceItemRef = marketplaceItemRef;

        GenericMarketplaceItemRequest request = new GenericMarketplaceItemRequest();
        GenericMarketplaceItemRequestData data = new GenericMarketplaceItemRequestData(AxieSessionHelper.GetAccountWallet().id, marketplaceItemRef.id);
        request.data = data;

        APIHelper.CollectMarketplaceItemReturn(request, CheckCollectMarketplaceItemReturnResponseAndRefresh);
    }

    /// <summary>
    /// Mirrors the sales handler: apply the items, remove the listing locally, reload the account,
    /// then refresh and show the obtained panel.
    /// </summary>
    public void CheckCollectMarketplaceItemReturnResponseAndRefresh()
    {      
        if (APIHelper.instance.collectMarketplaceItemReturnResponse != null && APIHelper.instance.collectMarketplaceItemReturnResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponse(APIHelper.instance.collectMarketplaceItemReturnResponse.data);
            RemoveMarketplaceItemLocal(selectedMarketplaceItemRef != null ? selectedMarketplaceItemRef.id : null);
            RefreshAccountItemsAfterMarketplaceMutation(delegate
            {                
                RefreshListingData(false, false);
                lobbyController.RefreshUi(LobbyUiScope.Header);

                obtainedController.SetObtainedList(APIHelper.instance.collectMarketplaceItemReturnResponse.data);
                obtainedController.DisplayObtainedPanel();
            });
        }
        else
        {
            lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.collectMarketplaceItemReturnResponse != null ? APIHelper.instance.collectMarketplaceItemReturnResponse.resultMessage : "Unable to collect the item.");
        }
    }

    /// <summary>
    /// Deselects first, so the details start from a hidden, cleared state. With both arguments
    /// present it stores the selection, starts the price at the base price and fills the art, grade
    /// or quantity, and the name. It then fills the type-specific stats, sets the button, shows the
    /// panel, forces layout and redraws the highlight. A null argument only redraws and hides.
    /// </summary>
    public void SelectItem(AccountItemObj accountItem, ItemBaseObj itemBase)
    {
        DeselectAllNodes();

        if (accountItem != null && itemBase != null)
        {
            selectedAccountItemRef = accountItem;
            selectedItemBaseRef = itemBase;
            selectedPrice = itemBase.basePrice;

            ProfileIconBaseObj profileIconBaseObj = MarketplaceHelper.GetAuctionProfileIcon(accountItem);
            MarketplaceHelper.SetAuctionItemArt(itemBorder, itemImage, itemBase, profileIconBaseObj);

            // The primal core grade is kept for the effect binding below. For every other type it
            // stays 0.
            int grade = 0;
            if (itemBase.type.Equals(ItemBaseType.PrimalCore.ToString()))
            {
                grade = MarketplaceHelper.GetPrimalCoreGrade(accountItem);
                itemQuantityText.text = MarketplaceHelper.FormatGrade(grade);
            }
            else if (itemBase.type.Equals(ItemBaseType.ManaCore.ToString()))
            {
                int manaCoreGrade = GetManaCoreGrade(accountItem);
                itemQuantityText.text = MarketplaceHelper.FormatGrade(manaCoreGrade);
            }
            else
            {
                itemQuantityText.text = accountItem.quantity + "";
            }

            // A profile icon's rank and name take priority over the item base. If the icon's name
            // is null, the base name is used.
            itemRankNameText.text = AxieDatabaseHelper.GetItemRankName(profileIconBaseObj != null ? profileIconBaseObj.rank : itemBase.rank);
            itemNameText.text = (profileIconBaseObj != null ? profileIconBaseObj.name : null) ?? selectedItemBaseRef.name;

            // The skill rows are cleared before TryDisplayScrollSkill, so switching from a scroll
            // to another item leaves no stale rows.
            ResetSkillDisplay();
            TryDisplayScrollSkill();
            if (manaStatsView != null)
            {
                manaStatsView.Clear();
            }

            statGroupRoot.SetActive(false);
            if (itemBase.type.Equals(ItemBaseType.PrimalCore.ToString()))
            {
                // BindPrimalCoreEffects returns how many stat rows it filled. The enchant goes in
                // the next free row only when the grade is above zero, the enchant base has a
                // non-blank id and a row remains. For example, with 2 of 4 rows used, the enchant
                // takes row 2 and usedStats becomes 3.
                int usedStats = MarketplaceHelper.BindPrimalCoreEffects(itemBase.name, grade, statRoots, statNameTexts, statValueTexts, statImages);

                PrimalEnchantBaseObj enchantBase = grade > 0 ? AxieDatabaseHelper.GetPrimalEnchantBaseByEnchantMetadata(accountItem.ItemMetadatas.GetMetadataByName("Enchant")) : null;
                if (enchantBase != null && StringUtil.IsNotBlank(enchantBase.id) && usedStats < statRoots.Length)
                {
                    // Enum.Parse throws if the enchant type string is not a PrimalEnchantType
                    // name.
                    PrimalEnchantType enchantType = (PrimalEnchantType)Enum.Parse(typeof(PrimalEnchantType), enchantBase.type);
                    statNameTexts[usedStats].text = SkillDescHelper.GetEnchantTypeName(enchantType);
                    statImages[usedStats].sprite = ResourceHelper.LoadEnchantSprite(enchantBase.type.ToString());
                    statValueTexts[usedStats].text = string.Format("{0}", enchantBase.factor);
                    statRoots[usedStats].SetActive(true);
                    usedStats++;
                }

                // The stat group is shown only if at least one row was filled.
                statGroupRoot.SetActive(usedStats > 0);
                metaStatGroupRoot.SetActive(false);
            }
            else if (itemBase.type.Equals(ItemBaseType.ManaCore.ToString()))
            {
                statGroupRoot.SetActive(false);
                metaStatGroupRoot.SetActive(false);
                if (manaStatsView != null)
                {
                    manaStatsView.Bind(accountItem);
                }
            }
            else if (itemBase.type.Equals(ItemBaseType.MorphScroll.ToString()))
            {
                statGroupRoot.SetActive(false);
                metaStatGroupRoot.SetActive(false);
            }
            else if (itemBase.type.Equals(ItemBaseType.MetaCrystal.ToString()))
            {
                statGroupRoot.SetActive(false);
                metaStatGroupRoot.SetActive(true);

                MetaObj metaObj = new MetaObj(accountItem);
                if (metaObj != null)
                {
                    MetaBaseObj metaBase = metaObj.metaBaseObj;

                    // All trait and special rows are hidden first, so a crystal with fewer entries
                    // than the previous one shows no leftovers.
                    for (int i = 0; i < traitRoots.Count; i++)
                    {
                        traitRoots[i].SetActive(false);
                    }

                    for (int i = 0; i < specialRoots.Count; i++)
                    {
                        specialRoots[i].SetActive(false);
                    }

                    // Trait i is written to row i, so the trait row lists need at least as many
                    // entries as the crystal has traits. The description format receives the
                    // factor, the minimum and the maximum as arguments 0, 1 and 2.
                    if (metaObj.traits != null && metaObj.traits.Count > 0)
                    {
                        for (int i = 0; i < metaObj.traits.Count; i++)
                        {
                            MetaTraitObj traitObj = metaObj.traits[i];
                            MetaTraitType metaTraitType = traitObj.GetMetaTraitType();
                            MetaTraitBaseObj traitBase = metaBase.FindMetaTraitBase(metaTraitType);

                            traitTypeTexts[i].text = MetaDescHelper.GetMetaTraitName(metaTraitType);
                            traitTypeTexts[i].color = baseColor;
                            traitValueTexts[i].text = string.Format(MetaDescHelper.GetMetaTraitDesc(metaTraitType), traitObj.factor, traitBase.minFactor, traitBase.maxFactor);
                            traitValueTexts[i].color = baseColor;
                            traitBorderImages[i].sprite = baseBorder;

                            traitRoots[i].SetActive(true);
                        }
                    }

                    // Specials follow the same row-per-index rule as traits, drawn with the
                    // special color and border.
                    if (metaObj.specials != null && metaObj.specials.Count > 0)
                    {
                        for (int i = 0; i < metaObj.specials.Count; i++)
                        {
                            MetaTraitObj traitObj = metaObj.specials[i];
                            MetaTraitType metaTraitType = traitObj.GetMetaTraitType();
                            MetaTraitBaseObj traitBase = metaBase.FindMetaTraitBase(metaTraitType);

                            specialTypeTexts[i].text = MetaDescHelper.GetMetaTraitName(metaTraitType);
                            specialTypeTexts[i].color = specialColor;
                            specialValueTexts[i].text = string.Format(MetaDescHelper.GetMetaTraitDesc(metaTraitType), traitObj.factor, traitBase.minFactor, traitBase.maxFactor);
                            specialValueTexts[i].color = specialColor;
                            specialBorderImages[i].sprite = specialBorder;

                            specialRoots[i].SetActive(true);
                        }
                    }
                }
                else
                {
                    HideDetails();
                }
            }

            // The button state uses the listingCount and maxListing from the last
            // UpdateMaxListing.
            RefreshButton(accountItem);
            detailsPanel.SetActive(true);
            // Forces layout now so the panel's size reflects the rows that were just shown or
            // hidden.
            ForceContentCalculate();

            RefreshVisibleSellNodes();
        }
        else
        {
            RefreshVisibleSellNodes();
            HideDetails();
        }
    }

    /// <summary>
    /// Clears the mana core stats as well as hiding the panel.
    /// </summary>
    public void HideDetails()
    {
        if (manaStatsView != null)
        {
            manaStatsView.Clear();
        }

        detailsPanel.SetActive(false);
    }

    /// <summary>
    /// Reads the Grade metadata, rounding its factor. If the rounded value is zero or less and the
    /// text value is present, it parses that instead, and a failed parse yields 0. The result is
    /// never negative. For example, a factor of 2.6 gives 3, and a factor of 0 with the value "4"
    /// gives 4.
    /// </summary>
    private static int GetManaCoreGrade(AccountItemObj accountItem)
    {
        if (accountItem == null || accountItem.ItemMetadatas == null)
        {
            return 0;
        }

        AccountItemMetadataObj metadata = accountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
        if (metadata == null)
        {
            return 0;
        }

        int grade = Mathf.RoundToInt(metadata.factor);
        if (grade <= 0 && !string.IsNullOrEmpty(metadata.value))
        {
            int.TryParse(metadata.value, out grade);
        }

        return Mathf.Max(0, grade);
    }

    /// <summary>
    /// Resolves the references first so objects found by path also get cleared. Every reference is
    /// null-checked because any of them may be absent.
    /// </summary>
    private void ResetSkillDisplay()
    {
        ResolveSkillReferences();

        if (skillRoot != null)
        {
            skillRoot.SetActive(false);
        }

        if (skillPartNameText != null)
        {
            skillPartNameText.text = "";
        }

        if (skillResourceText != null)
        {
            skillResourceText.text = "";
        }

        if (skillResourceRoot != null)
        {
            skillResourceRoot.SetActive(false);
        }

        if (skillResourceImage != null)
        {
            skillResourceImage.sprite = null;
            skillResourceImage.gameObject.SetActive(false);
        }

        if (skillRoots != null)
        {
            for (int i = 0; i < skillRoots.Length; i++)
            {
                if (skillRoots[i] != null)
                {
                    skillRoots[i].SetActive(false);
                }
            }
        }

        if (skillTypeTexts != null)
        {
            for (int i = 0; i < skillTypeTexts.Length; i++)
            {
                if (skillTypeTexts[i] != null)
                {
                    skillTypeTexts[i].text = "";
                }
            }
        }

        if (skillDescTexts != null)
        {
            for (int i = 0; i < skillDescTexts.Length; i++)
            {
                if (skillDescTexts[i] != null)
                {
                    skillDescTexts[i].text = "";
                }
            }
        }
    }

    /// <summary>
    /// Only MorphScroll items show a skill. The item's Part metadata value is looked up as a part,
    /// and its highest-level skill fills the title, the resource requirement and the effect rows.
    /// The root is shown only when at least one effect row was written. Missing data returns early
    /// with the section still hidden.
    /// </summary>
    private void TryDisplayScrollSkill()
    {
        if (selectedItemBaseRef == null || !ItemBaseType.MorphScroll.ToString().Equals(selectedItemBaseRef.type))
        {
            return;
        }

        ResolveSkillReferences();

        if (skillRoot == null)
        {
            Debug.LogWarning("MarketplaceSell skill display is missing SkillRoot reference.");
            return;
        }

        if (selectedAccountItemRef == null || selectedAccountItemRef.ItemMetadatas == null)
        {
            return;
        }

        AccountItemMetadataObj metadata = selectedAccountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
        if (metadata == null || string.IsNullOrEmpty(metadata.value))
        {
            return;
        }

        PartBase part = AxieDatabaseHelper.GetPartBase(metadata.value);
        if (part == null)
        {
            return;
        }

        int displayLevel;
        AxieSkillBase skillBase = GetDisplaySkillBase(part, out displayLevel);
        if (skillBase == null)
        {
            Debug.LogWarning("MarketplaceSell skill display could not find skill data for " + part.partId + ".");
            return;
        }

        if (skillPartNameText != null)
        {
            // Produces a title like "Claw (Level 3)", where the level is the one
            // GetDisplaySkillBase returned.
            skillPartNameText.text = part.partName + " (Level " + displayLevel + ")";
        }

        SetSkillRequirementDisplay(skillBase.GetSkillRequirement());
        if (!PopulateSkillEffectRows(skillBase))
        {
            return;
        }

        skillRoot.SetActive(true);
    }

    /// <summary>
    /// Searches part levels from the maximum, clamped to 1 through 10, down to 1 and returns the
    /// first skill found. For example, a maximum of 12 clamps to 10, and if only level 3 exists it
    /// returns that skill. displayLevel is then the skill's own level, or 3 if that is not
    /// positive.
    /// </summary>
    private AxieSkillBase GetDisplaySkillBase(PartBase partBase, out int displayLevel)
    {
        displayLevel = 0;

        if (partBase == null)
        {
            return null;
        }

        int maxPartLevel = Mathf.Clamp(AxieDatabaseHelper.GetMaxPartLevel(), 1, 10);
        for (int partLevel = maxPartLevel; partLevel >= 1; partLevel--)
        {
            AxieSkillBase skillBase = AxieDatabaseHelper.GetAxieSkillBase(partBase, partLevel);
            if (skillBase != null)
            {
                displayLevel = skillBase.level > 0 ? skillBase.level : partLevel;
                return skillBase;
            }
        }

        return null;
    }

    /// <summary>
    /// When skillRoot is not assigned, looks for a child named "SkillRoot" under the parent of
    /// statGroupRoot, or of priceGroup if that parent is missing. The missing title, resource and
    /// row references are then found by fixed paths under skillRoot. Found references are stored in
    /// the fields, so later calls skip these lookups.
    /// </summary>
    private void ResolveSkillReferences()
    {
        if (skillRoot == null)
        {
            Transform detailsParent = null;
            if (statGroupRoot != null && statGroupRoot.transform.parent != null)
            {
                detailsParent = statGroupRoot.transform.parent;
            }
            else if (priceGroup != null && priceGroup.transform.parent != null)
            {
                detailsParent = priceGroup.transform.parent;
            }

            if (detailsParent != null)
            {
                Transform skillRootTransform = detailsParent.Find("SkillRoot");
                if (skillRootTransform != null)
                {
                    skillRoot = skillRootTransform.gameObject;
                }
            }
        }

        if (skillRoot == null)
        {
            return;
        }

        if (skillPartNameText == null)
        {
            skillPartNameText = GetSkillComponent<TextMeshProUGUI>("Skill/TitleGroup/TextPartName");
        }

        if (skillResourceRoot == null)
        {
            skillResourceRoot = GetSkillGameObject("Skill/TitleGroup/Resource");
        }

        if (skillResourceImage == null)
        {
            skillResourceImage = GetSkillComponent<Image>("Skill/TitleGroup/Resource/Mask/Resources");
        }

        if (skillResourceText == null)
        {
            skillResourceText = GetSkillComponent<TextMeshProUGUI>("Skill/TitleGroup/Resource/Amount");
        }

        EnsureSkillRowReferences();
    }

    /// <summary>
    /// Arrays shorter than three are replaced by new three-slot arrays, and longer ones are kept.
    /// Each empty slot among the first three is then looked up at "Skill/SkillGroup/Skill1" through
    /// "Skill3".
    /// </summary>
    private void EnsureSkillRowReferences()
    {
        const int skillRowCount = 3;

        if (skillRoots == null || skillRoots.Length < skillRowCount)
        {
            skillRoots = new GameObject[skillRowCount];
        }

        if (skillTypeTexts == null || skillTypeTexts.Length < skillRowCount)
        {
            skillTypeTexts = new TextMeshProUGUI[skillRowCount];
        }

        if (skillDescTexts == null || skillDescTexts.Length < skillRowCount)
        {
            skillDescTexts = new TextMeshProUGUI[skillRowCount];
        }

        for (int i = 0; i < skillRowCount; i++)
        {
            string skillPath = "Skill/SkillGroup/Skill" + (i + 1);

            if (skillRoots[i] == null)
            {
                skillRoots[i] = GetSkillGameObject(skillPath);
            }

            if (skillTypeTexts[i] == null)
            {
                skillTypeTexts[i] = GetSkillComponent<TextMeshProUGUI>(skillPath + "/TextSkillType");
            }

            if (skillDescTexts[i] == null)
            {
                skillDescTexts[i] = GetSkillComponent<TextMeshProUGUI>(skillPath + "/TextDesc");
            }
        }
    }

    /// <summary>
    /// Resolves a path relative to skillRoot, returning null when there is no root or no such
    /// child.
    /// </summary>
    private GameObject GetSkillGameObject(string path)
    {
        if (skillRoot == null)
        {
            return null;
        }

        Transform childTransform = skillRoot.transform.Find(path);
        return childTransform != null ? childTransform.gameObject : null;
    }

    /// <summary>
    /// Returns null when the child is missing or lacks a component of type T.
    /// </summary>
    private T GetSkillComponent<T>(string path) where T : Component
    {
        GameObject childObject = GetSkillGameObject(path);
        return childObject != null ? childObject.GetComponent<T>() : null;
    }

    /// <summary>
    /// Shows one resource: the first positive entry in gemModifiers, checked in a fixed index
    /// order. Index 0 uses moonSprite, 1 starSprite, 2 sunSprite and 3 the Power gem sprite. For
    /// example, [0, 2, 5, 0] shows starSprite with "2". With no positive entry the resource is
    /// hidden. Missing references or requirement data leave the reset state as it is.
    /// </summary>
    private void SetSkillRequirementDisplay(BoardModifier skillReq)
    {
        if (skillResourceRoot == null || skillResourceImage == null || skillResourceText == null || skillReq == null || skillReq.gemModifiers == null)
        {
            return;
        }

        ResolveSkillResourceSprites();

        Sprite resourceSprite = null;
        int resourceAmount = 0;

        if (skillReq.gemModifiers.Length > 0 && skillReq.gemModifiers[0] > 0)
        {
            resourceSprite = moonSprite;
            resourceAmount = skillReq.gemModifiers[0];
        }
        else if (skillReq.gemModifiers.Length > 1 && skillReq.gemModifiers[1] > 0)
        {
            resourceSprite = starSprite;
            resourceAmount = skillReq.gemModifiers[1];
        }
        else if (skillReq.gemModifiers.Length > 2 && skillReq.gemModifiers[2] > 0)
        {
            resourceSprite = sunSprite;
            resourceAmount = skillReq.gemModifiers[2];
        }
        else if (skillReq.gemModifiers.Length > 3 && skillReq.gemModifiers[3] > 0)
        {
            resourceSprite = LoadGemSprite(AxieGemType.Power);
            resourceAmount = skillReq.gemModifiers[3];
        }

        if (resourceSprite != null && resourceAmount > 0)
        {
            SetSkillRequirementDisplay(resourceSprite, resourceAmount.ToString());
        }
        else
        {
            skillResourceText.text = "";
            skillResourceImage.gameObject.SetActive(false);
            skillResourceRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Fills only the sprites still unassigned, so sprites set on the component are kept.
    /// </summary>
    private void ResolveSkillResourceSprites()
    {
        if (moonSprite == null)
        {
            moonSprite = LoadGemSprite(AxieGemType.Moon);
        }

        if (starSprite == null)
        {
            starSprite = LoadGemSprite(AxieGemType.Star);
        }

        if (sunSprite == null)
        {
            sunSprite = LoadGemSprite(AxieGemType.Sun);
        }
    }

    /// <summary>
    /// Tries ResourceHelper when its instance exists. Otherwise it falls back to the texture
    /// "Gems/&lt;type&gt;" from Resources and builds a centered sprite at 100 pixels per unit. It
    /// returns null if neither source has the gem, and each fallback call creates a new Sprite.
    /// </summary>
    private Sprite LoadGemSprite(AxieGemType gemType)
    {
        Sprite gemSprite = null;
        if (ResourceHelper.instance != null)
        {
            gemSprite = ResourceHelper.LoadGemSprite(gemType.ToString());
        }

        if (gemSprite != null)
        {
            return gemSprite;
        }

        Texture2D gemTexture = Resources.Load<Texture2D>("Gems/" + gemType);
        if (gemTexture == null)
        {
            return null;
        }

        Rect rect = new Rect(0, 0, gemTexture.width, gemTexture.height);
        return Sprite.Create(gemTexture, rect, new Vector2(0.5f, 0.5f), 100f, 1, SpriteMeshType.FullRect);
    }

    /// <summary>
    /// The amount is shown even if the sprite is null, in which case only the image is hidden.
    /// </summary>
    private void SetSkillRequirementDisplay(Sprite sprite, string amount)
    {
        skillResourceImage.sprite = sprite;
        skillResourceText.text = amount;
        skillResourceImage.gameObject.SetActive(sprite != null);
        skillResourceRoot.SetActive(true);
    }

    /// <summary>
    /// Fills rows in a fixed order of active, then passive, then trigger effects. rowIndex is
    /// shared by ref, so each category continues where the previous one stopped. The row capacity
    /// is the shortest of the three arrays. For example, with 3 rows, 2 active and 2 passive
    /// effects show as active, active, passive, and the fourth triggers the warning. It returns
    /// false when no row was written.
    /// </summary>
    private bool PopulateSkillEffectRows(AxieSkillBase skillBase)
    {
        if (skillRoots == null || skillTypeTexts == null || skillDescTexts == null || skillBase == null)
        {
            return false;
        }

        int displayCount = Mathf.Min(skillRoots.Length, Mathf.Min(skillTypeTexts.Length, skillDescTexts.Length));
        int rowIndex = 0;
        int totalEffectCount = 0;

        AddActiveEffectRows(skillBase, ref rowIndex, displayCount, ref totalEffectCount);
        AddPassiveEffectRows(skillBase, ref rowIndex, displayCount, ref totalEffectCount);
        AddTriggerEffectRows(skillBase, ref rowIndex, displayCount, ref totalEffectCount);

        // totalEffectCount counts every effect with non-None types, including ones whose row
        // TrySetSkillEffectRow skipped for blank or "None" text.
        if (totalEffectCount > displayCount)
        {
            Debug.LogWarning("MarketplaceSell skill display has " + totalEffectCount + " effects but only " + displayCount + " rows for " + skillBase.skillName + ".");
        }

        return rowIndex > 0;
    }

    /// <summary>
    /// Adds one row per active effect whose type is not None, described from its type and factor.
    /// </summary>
    private void AddActiveEffectRows(AxieSkillBase skillBase, ref int rowIndex, int displayCount, ref int totalEffectCount)
    {
        if (skillBase.activeEffects == null)
        {
            return;
        }

        for (int i = 0; i < skillBase.activeEffects.Count; i++)
        {
            ActiveSkillEffectBase effectBase = skillBase.activeEffects[i];
            if (effectBase == null || effectBase.activeEffectType == ActiveSkillEffectType.None)
            {
                continue;
            }

            totalEffectCount++;
            TrySetSkillEffectRow(ref rowIndex, displayCount, "Active", SkillDescHelper.GetActiveSkillDesc(effectBase.activeEffectType, effectBase.factor));
        }
    }

    /// <summary>
    /// Adds one row per passive effect whose type is not None.
    /// </summary>
    private void AddPassiveEffectRows(AxieSkillBase skillBase, ref int rowIndex, int displayCount, ref int totalEffectCount)
    {
        if (skillBase.passiveEffects == null)
        {
            return;
        }

        for (int i = 0; i < skillBase.passiveEffects.Count; i++)
        {
            PassiveSkillEffectBase effectBase = skillBase.passiveEffects[i];
            if (effectBase == null || effectBase.passiveEffectType == PassiveSkillEffectType.None)
            {
                continue;
            }

            totalEffectCount++;
            TrySetSkillEffectRow(ref rowIndex, displayCount, "Passive", SkillDescHelper.GetPassiveSkillDesc(effectBase.passiveEffectType, effectBase.factor));
        }
    }

    /// <summary>
    /// A trigger row needs both its event type and its effect type to be non-None. Its text is the
    /// event description, a space, then the effect description.
    /// </summary>
    private void AddTriggerEffectRows(AxieSkillBase skillBase, ref int rowIndex, int displayCount, ref int totalEffectCount)
    {
        if (skillBase.triggerEffects == null)
        {
            return;
        }

        for (int i = 0; i < skillBase.triggerEffects.Count; i++)
        {
            TriggerSkillEffectBase effectBase = skillBase.triggerEffects[i];
            if (effectBase == null || effectBase.triggerEventType == TriggerEventType.None || effectBase.triggerEffectType == ActiveSkillEffectType.None)
            {
                continue;
            }

            totalEffectCount++;
            string desc = SkillDescHelper.GetTriggerSkillDesc(effectBase.triggerEventType) + " " + SkillDescHelper.GetActiveSkillDesc(effectBase.triggerEffectType, effectBase.factor);
            TrySetSkillEffectRow(ref rowIndex, displayCount, "Trigger", desc);
        }
    }

    /// <summary>
    /// Skips the row when capacity is reached or the description is empty or "None". rowIndex
    /// advances only when a row is written, and each part of the row is null-checked.
    /// </summary>
    private void TrySetSkillEffectRow(ref int rowIndex, int displayCount, string skillType, string desc)
    {
        if (rowIndex >= displayCount || string.IsNullOrEmpty(desc) || desc.Equals("None"))
        {
            return;
        }

        if (skillRoots[rowIndex] != null)
        {
            skillRoots[rowIndex].SetActive(true);
        }

        if (skillTypeTexts[rowIndex] != null)
        {
            skillTypeTexts[rowIndex].text = skillType;
        }

        if (skillDescTexts[rowIndex] != null)
        {
            skillDescTexts[rowIndex].text = desc;
        }

        rowIndex++;
    }

    /// <summary>
    /// Disables the layout group, forces a canvas update, and re-runs horizontal layout on the
    /// fitter and the group before enabling it again. Only the horizontal pass is redone here.
    /// </summary>
    public void ForceContentCalculate()
    {
        layoutGroup.enabled = false;
        Canvas.ForceUpdateCanvases();
        contentSizeFitter.SetLayoutHorizontal();
        layoutGroup.SetLayoutHorizontal();
        layoutGroup.enabled = true;
    }

    /// <summary>
    /// Finds the icon charm category index by name. A non-seller asking for it is moved to index 0.
    /// The selection is cleared and the list is re-filtered, then each category shows its focused
    /// or unfocused tab. For non-sellers the icon charm tab is hidden in both states. For example,
    /// if icon charms are index 5 and a non-seller picks 5, all items are shown and tab 0 is
    /// focused.
    /// </summary>
    public void SelectFilterIndex(int index)
    {
        int iconCharmFilterIndex = AxieDatabaseHelper.GetListableItemTypeIndexByName("IconCharm");
        bool isIconCharmSeller = MarketplaceHelper.IsIconCharmSeller();
        if (!isIconCharmSeller && index == iconCharmFilterIndex)
        {
            index = 0;
        }

        selectedIndex = index;        

        DeselectAllNodes();
        FilterListBasedOnIndex();

        for (int i = 0; i < filterCategoryFocusedObjects.Length; i++)
        {
            if (i == iconCharmFilterIndex && !isIconCharmSeller)
            {
                filterCategoryFocusedObjects[i].SetActive(false);
                filterCategoryUnfocusedObjects[i].SetActive(false);
                continue;
            }

            if (index == i)
            {
                filterCategoryFocusedObjects[i].SetActive(true);
                filterCategoryUnfocusedObjects[i].SetActive(false);
            }
            else
            {
                filterCategoryFocusedObjects[i].SetActive(false);
                filterCategoryUnfocusedObjects[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Index 0 keeps every non-null item. Any other index keeps items whose type maps to
    /// selectedIndex through GetListableItemTypeIndexByName. The null padding is appended, the
    /// selection fields are cleared, and the grid count is set.
    /// </summary>
    public void FilterListBasedOnIndex()
    {
        displayedListableItemList.Clear();

        if (listableItemList != null)
        {
            for (int i = 0; i < listableItemList.Count; i++)
            {
                AccountItemObj accountItem = listableItemList[i];
                if (accountItem != null)
                {
                    if (selectedIndex == 0 || AxieDatabaseHelper.GetListableItemTypeIndexByName(accountItem.ItemBase.type) == selectedIndex)
                    {
                        displayedListableItemList.Add(accountItem);
                    }
                }
            }
        }

        for (int i = 0; i < EXTRA_QUANTITY; ++i)
        {
            displayedListableItemList.Add(null);
        }

        selectedAccountItemRef = null;
        selectedItemBaseRef = null;
        GetSellGridView().SetItemCount(displayedListableItemList.Count);
    }

    /// <summary>
    /// Raises the price by one GetMinPriceDelta step and updates the text.
    /// </summary>
    public void AddPrice()
    {
        selectedPrice += AxieDatabaseHelper.GetMinPriceDelta();
        priceText.text = selectedPrice + "";
    }

    /// <summary>
    /// The floor is the selected item's base price, and a step that would go below it is ignored.
    /// For example, with a base of 100, a delta of 10 and a price of 105, the result 95 is refused
    /// and the price stays 105. The text is rewritten either way.
    /// </summary>
    public void MinusPrice()
    {
        int minPrice = selectedItemBaseRef.basePrice;

        int newSelectedPrice = selectedPrice - AxieDatabaseHelper.GetMinPriceDelta();
        if (newSelectedPrice >= minPrice)
        {
            selectedPrice = newSelectedPrice;
        }
        priceText.text = selectedPrice + "";
    }

    /// <summary>
    /// Uses the bid history key. The item is stored only after the request begins, so the popup
    /// pairs the bids with the item that was asked about.
    /// </summary>
    public void InitializeViewBids(MarketplaceItemObj marketplaceItem, InlineBusyTarget busyTarget = null)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (!lobbyController.BeginPanelRefreshRequest(MarketplaceSellBidHistoryRequestKey, busyTarget))
        {
            return;
        }

        selectedMarketplaceItemRef = marketplaceItem;
        APIHelper.GetBidsByItem(CheckGetBidsByItemResponseAndInitializeBidHistory, marketplaceItem.id);
    }

    /// <summary>
    /// Ends the bid history key in both branches. On success, the popup gets the bid data together
    /// with the stored listing.
    /// </summary>
    public void CheckGetBidsByItemResponseAndInitializeBidHistory()
    {
        if (APIHelper.instance.getMarketplaceItemBidsResponse != null && APIHelper.instance.getMarketplaceItemBidsResponse.resultCode.Equals("0"))
        {
            lobbyController.EndInlineRequest(MarketplaceSellBidHistoryRequestKey);
            marketplaceBidHistoryController.DisplayPopup(APIHelper.instance.getMarketplaceItemBidsResponse.data, selectedMarketplaceItemRef);
        }
        else
        {
            lobbyController.EndInlineRequest(MarketplaceSellBidHistoryRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.getMarketplaceItemBidsResponse != null ? APIHelper.instance.getMarketplaceItemBidsResponse.resultMessage : "Unable to load the bids.");
        }
    }

    /// <summary>
    /// Confirms, then unequips the selected account item from every team.
    /// </summary>
    public void AttemptRemoveEquip()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        confirmationController.GetConfirmation("Unequip this from all Teams?", () => RemoveEquip());
    }

    /// <summary>
    /// By default the unequip button shows "Removing..." while the request is open. The request
    /// carries the wallet id and the selected account item's id.
    /// </summary>
    public void RemoveEquip(InlineBusyTarget busyTarget = null)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (busyTarget == null)
        {
            busyTarget = LobbyBusyButtonUtility.Prepare(unequipButton, "Removing...");
        }

        if (!lobbyController.TryBeginInlineRequest(MarketplaceSellMutationRequestKey, busyTarget))
        {
            return;
        }

        GenericItemRequest request = new GenericItemRequest();
        GenericItemRequestData data = new GenericItemRequestData(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id);
        request.data = data;

        APIHelper.RemoveEquip(request, CheckRemoveEquipResponseAndRefresh);
    }

    /// <summary>
    /// On success, applies the response without its items and marks the selected item unequipped
    /// locally. It then reloads account items and refreshes the header and team views before
    /// showing the obtained panel titled "REMOVED FROM TEAMS".
    /// </summary>
    public void CheckRemoveEquipResponseAndRefresh()
    {
        if (APIHelper.instance.removeEquipResponse != null && APIHelper.instance.removeEquipResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(APIHelper.instance.removeEquipResponse.data);
            LobbyMutationHelper.ApplyItemUnequipped(selectedAccountItemRef);
            RefreshAccountItemsAfterMarketplaceMutation(delegate
            {
                lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Team);

                obtainedController.SetObtainedList(APIHelper.instance.removeEquipResponse.data);
                obtainedController.SetTitle("REMOVED FROM TEAMS");
                obtainedController.DisplayObtainedPanel();
            });
        }
        else
        {
            lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.removeEquipResponse != null ? APIHelper.instance.removeEquipResponse.resultMessage : "Unable to remove the item from the teams.");
        }
    }

    /// <summary>
    /// The flags are stored before the request begins and are read by the GetItemsByAccount
    /// callback. If the refresh key is already taken, no request is sent.
    /// </summary>
    private void RefreshListingData(bool showErrorOnFailure, bool openPanel)
    {
        showErrorOnListingRefresh = showErrorOnFailure;
        openListingPanelAfterRefresh = openPanel;

        if (!lobbyController.BeginPanelRefreshRequest(MarketplaceSellRefreshRequestKey, null))
        {
            return;
        }

        APIHelper.GetItemsByAccount(CheckGetItemsByAccountResponseAndInitializeMarketplaceItemList, AxieSessionHelper.GetAccountWallet().id);
    }

    /// <summary>
    /// Rebuilds the listing grid from marketplaceItemList and switches to the listing tab only when
    /// openPanel is true.
    /// </summary>
    private void RenderMarketplaceItemList(bool openPanel)
    {
        RemoveAllListingNodes();
        InitializeMarketplaceItemList();

        if (openPanel)
        {
            DisplayListingPanel();
        }
    }

    /// <summary>
    /// Swaps panels without a transition and flips the focus indicators. Visible cells are redrawn
    /// only if the grid already exists, so a tab switch never creates it.
    /// </summary>
    private void SwitchToListingTab()
    {
        LobbyUiTransitionUtility.ShowImmediate(marketplaceListingPanel);
        LobbyUiTransitionUtility.HideImmediate(marketplaceSellPanel);

        sellFocusedObject.SetActive(false);
        sellUnfocusedObject.SetActive(true);
        listingFocusedObject.SetActive(true);
        listingUnfocusedObject.SetActive(false);

        if (listingGridView != null)
        {
            listingGridView.RefreshVisibleCells();
        }
    }

    /// <summary>
    /// Mirror of SwitchToListingTab for the sell panel.
    /// </summary>
    private void SwitchToSellTab()
    {
        LobbyUiTransitionUtility.ShowImmediate(marketplaceSellPanel);
        LobbyUiTransitionUtility.HideImmediate(marketplaceListingPanel);

        sellFocusedObject.SetActive(true);
        sellUnfocusedObject.SetActive(false);
        listingFocusedObject.SetActive(false);
        listingUnfocusedObject.SetActive(true);

        if (sellGridView != null)
        {
            sellGridView.RefreshVisibleCells();
        }
    }

    /// <summary>
    /// Finds or adds the grid component on first use. Initialize runs on every call with the sell
    /// prefab, scroll rect and cell callbacks, not only when the grid is created.
    /// </summary>
    private VirtualizedGridView GetSellGridView()
    {
        if (sellGridView == null)
        {
            sellGridView = marketplaceSellItemContentRoot.GetComponent<VirtualizedGridView>();
            if (sellGridView == null)
            {
                sellGridView = marketplaceSellItemContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        sellGridView.Initialize(scrollRect, marketplaceSellItemContentRoot, marketplaceSellItemNodePrefab, BindSellCell, null, ClearSellCell);
        return sellGridView;
    }

    /// <summary>
    /// Same as GetSellGridView, for the listing grid and its callbacks.
    /// </summary>
    private VirtualizedGridView GetListingGridView()
    {
        if (listingGridView == null)
        {
            listingGridView = marketplaceListingItemContentRoot.GetComponent<VirtualizedGridView>();
            if (listingGridView == null)
            {
                listingGridView = marketplaceListingItemContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        listingGridView.Initialize(listingScrollRect, marketplaceListingItemContentRoot, marketplaceListingItemNodePrefab, BindListingCell, null, ClearListingCell);
        return listingGridView;
    }

    /// <summary>
    /// Indexes outside the displayed list and the null padding both bind an empty node. The
    /// highlight compares ids with the current selection.
    /// </summary>
    private void BindSellCell(GameObject cell, int index)
    {
        MarketplaceSellItemNodeController controller = cell.GetComponent<MarketplaceSellItemNodeController>();
        AccountItemObj accountItem = index >= 0 && index < displayedListableItemList.Count ? displayedListableItemList[index] : null;

        controller.SetItem(this, accountItem);
        controller.SetSelected(IsSelectedSellItem(accountItem));

        if (!marketplaceSellItemNodeControllers.Contains(controller))
        {
            marketplaceSellItemNodeControllers.Add(controller);
        }
    }

    /// <summary>
    /// Unbinds a recycled sell cell by giving its node a null item.
    /// </summary>
    private void ClearSellCell(GameObject cell)
    {
        MarketplaceSellItemNodeController controller = cell.GetComponent<MarketplaceSellItemNodeController>();
        controller.SetItem(this, null);
    }

    /// <summary>
    /// An index with no listing clears the node and deactivates the cell, unlike the sell grid,
    /// which keeps empty cells visible.
    /// </summary>
    private void BindListingCell(GameObject cell, int index)
    {
        if (marketplaceItemList == null || index < 0 || index >= marketplaceItemList.Count || marketplaceItemList[index] == null)
        {
            ClearListingCell(cell);
            cell.SetActive(false);
            return;
        }

        MarketplaceListingItemNodeController controller = cell.GetComponent<MarketplaceListingItemNodeController>();
        controller.SetItem(this, marketplaceItemList[index]);

        if (!marketplaceListingItemNodeControllers.Contains(controller))
        {
            marketplaceListingItemNodeControllers.Add(controller);
        }
    }

    /// <summary>
    /// Unbinds a recycled listing cell by giving its node a null item.
    /// </summary>
    private void ClearListingCell(GameObject cell)
    {
        MarketplaceListingItemNodeController controller = cell.GetComponent<MarketplaceListingItemNodeController>();
        controller.SetItem(this, null);
    }

    /// <summary>
    /// Does nothing before the sell grid has been created.
    /// </summary>
    private void RefreshVisibleSellNodes()
    {
        if (sellGridView != null)
        {
            sellGridView.RefreshAllVisibleCells();
        }
    }

    /// <summary>
    /// Matches by id rather than by reference, so an item reloaded from the server with the same id
    /// stays highlighted.
    /// </summary>
    private bool IsSelectedSellItem(AccountItemObj accountItem)
    {
        return accountItem != null && selectedAccountItemRef != null && accountItem.id.Equals(selectedAccountItemRef.id);
    }

    /// <summary>
    /// Replaces the entry with the same id in place. Otherwise it inserts at index 0, so a new
    /// listing appears first. A null item is ignored, and a null list is created.
    /// </summary>
    private void UpsertMarketplaceItemLocal(MarketplaceItemObj marketplaceItem)
    {
        if (marketplaceItem == null)
        {
            return;
        }

        if (marketplaceItemList == null)
        {
            marketplaceItemList = new List<MarketplaceItemObj>();
        }

        for (int i = 0; i < marketplaceItemList.Count; i++)
        {
            if (marketplaceItemList[i] != null && marketplaceItemList[i].id.Equals(marketplaceItem.id))
            {
                marketplaceItemList[i] = marketplaceItem;
                return;
            }
        }

        marketplaceItemList.Insert(0, marketplaceItem);
    }

    /// <summary>
    /// Removes every entry with the id. It re-renders the grid if the listing tab is open,
    /// otherwise it marks the marketplace scope dirty. An empty id or a null list does nothing.
    /// </summary>
    private void RemoveMarketplaceItemLocal(string marketplaceItemId)
    {
        if (string.IsNullOrEmpty(marketplaceItemId) || marketplaceItemList == null)
        {
            return;
        }

        marketplaceItemList.RemoveAll(delegate(MarketplaceItemObj item)
        {
            return item != null && item.id.Equals(marketplaceItemId);
        });

        if (marketplaceListingPanel.activeSelf)
        {
            RenderMarketplaceItemList(true);
        }
        else
        {
            lobbyController.MarkDirty(LobbyUiScope.Marketplace);
        }
    }

    /// <summary>
    /// Requests the account's items and passes onComplete through to the handler.
    /// </summary>
    private void RefreshAccountItemsAfterMarketplaceMutation(System.Action onComplete)
    {
        APIHelper.GetAccountItems(AxieSessionHelper.GetAccountWallet().id, delegate
        {
            CheckRefreshAccountItemsAfterMarketplaceMutation(onComplete);
        });
    }

    /// <summary>
    /// Success needs both the wrapper and the inner response to carry "0". Then the session items
    /// are replaced, using an empty list if data is missing, and the counter is updated. The sell
    /// inventory is rebuilt if its tab is open, which clears the selection, otherwise it is marked
    /// dirty. On failure the items and marketplace scopes are marked dirty and a silent account
    /// sync starts.
    /// </summary>
    private void CheckRefreshAccountItemsAfterMarketplaceMutation(System.Action onComplete)
    {
        GetAccountItemsResponseWrapper responseWrapper = APIHelper.instance.getAccountItemsResponseWrapper;
        bool isSuccess = responseWrapper != null && responseWrapper.resultCode == "0" && responseWrapper.response != null && responseWrapper.response.resultCode == "0";

        if (isSuccess)
        {
            AccountItemObjList itemList = responseWrapper.response.data != null ? responseWrapper.response.data.listAccountItems : null;
            AxieSessionHelper.SetAccountItemsList(itemList != null && itemList.items != null ? itemList.items : new List<AccountItemObj>());
            UpdateMaxListing();

            if (marketplaceSellPanel.activeSelf)
            {
                InitializeSellInventory();
            }
            else
            {
                lobbyController.MarkDirty(LobbyUiScope.Marketplace);
            }
        }
        else
        {
            lobbyController.MarkDirty(LobbyUiScope.Items | LobbyUiScope.Marketplace);
            lobbyController.RefreshAccountAndSyncLobbySilently();
        }

        // The mutation key is released before onComplete in both branches, so the completion step
        // runs with the key already free.
        lobbyController.EndInlineRequest(MarketplaceSellMutationRequestKey);
        if (onComplete != null)
        {
            onComplete();
        }
    }
}
