/*
 * Runs the primal core forge screen. It lists the account's cores in a virtualized grid, narrows
 * them with three cycling filters, shows the selected core's details and action buttons, and sends
 * upgrade, reset, salvage, disenchant and unequip requests. Cores flow from AxieSessionHelper's
 * list through FilterPrimalInventoryList into displayedPrimalList, which BindPrimalCell reads as
 * the grid scrolls. selectedPrimalCoreRef holds the current selection, and upgradedAccountItemRef
 * carries a sticky item across list rebuilds so ReloadAllPrimalList can reselect and scroll to it.
 * Each mutation claims one shared request key before calling the server and releases it in its
 * response handler, which patches session data and refreshes the affected lobby scopes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PrimalForgeController : MonoBehaviour
{
    /// <summary>
    /// False whenever no toolbar is assigned, so every multi-select branch below falls back to
    /// single-selection behaviour.
    /// </summary>
    public bool IsMultiSelecting
        => salvageToolbar != null && salvageToolbar.Selecting;
    public CoreSalvageToolbar salvageToolbar;
    /// <summary>
    /// One key for every server mutation on this screen. While one upgrade, reset, salvage,
    /// disenchant or unequip is in flight, TryBeginInlineRequest with this key gates the others,
    /// and each response path must release it.
    /// </summary>
    private const string PrimalForgeMutationRequestKey = "primal-forge.mutation";
    private const LobbyUiScope SalvageUiScope = LobbyUiScope.Header
        | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Marketplace;

    /// <summary>
    /// Hands the toolbar its entry source, the refilter and deselect callbacks, display labels, the
    /// shared mutation key and the panels it needs. It runs on every DisplayForgePanel, so the
    /// toolbar is always bound before the panel shows.
    /// </summary>
    private void BindSalvageToolbar()
        => salvageToolbar?.Configure(EligibleSalvageEntries, FilterPrimalInventoryList,
            DeselectAllNodes, "Primal cores", "Primal Dust", PrimalForgeMutationRequestKey,
            lobbyController, confirmationController, obtainedController);

    /// <summary>
    /// A core can join a batch salvage only with a non-empty id, a stack quantity of exactly 1, a
    /// loaded base, and all the single-salvage guidance rules (grade 0, not on sale, not in use,
    /// not favourited, not enchanted).
    /// </summary>
    public bool CanMultiSalvage(PrimalCoreObj core)
    {
        var item = core?.accountItemObj;
        return !string.IsNullOrEmpty(item?.id)
            && item.quantity == 1
            && core.primalCoreBase != null
            && IsGuidanceSalvageablePrimal(core);
    }

    /// <summary>
    /// A lazy iterator, so the list is read when the toolbar enumerates it, not when this is
    /// called. With filtered true it walks the currently filtered cores; otherwise it walks the
    /// whole session list. Cores failing CanMultiSalvage are skipped.
    /// </summary>
    private IEnumerable<CoreSalvageToolbar.Entry> EligibleSalvageEntries(bool filtered)
    {
        foreach (var core in filtered
            ? filteredPrimalList
            : AxieSessionHelper.GetPrimalCoreList())
        {
            if (!CanMultiSalvage(core))
            {
                continue;
            }
            var baseObj = core.primalCoreBase;
            yield return new CoreSalvageToolbar.Entry
            {
                id = core.accountItemObj.id,
                dust = baseObj.salvageDustQuantity > 0 ? baseObj.salvageDustQuantity : 5,
                bonus = baseObj.salvageItemName,
                bonusQuantity = baseObj.salvageItemQuantity
            };
        }
    }

    /// <summary>
    /// Tapping the already-selected core again while multi-selecting toggles its preview in the
    /// toolbar, with eligibility passed along. SelectPrimal always runs afterwards, so the tapped
    /// core ends up selected in both modes.
    /// </summary>
    public void TapPrimal(PrimalCoreObj core)
    {
        if (IsMultiSelecting
            && core?.accountItemObj != null
            && selectedPrimalCoreRef?.accountItemObj?.id == core.accountItemObj.id)
        {
            salvageToolbar.TogglePreviewed(core.accountItemObj.id, CanMultiSalvage(core));
        }
        SelectPrimal(core);
    }

    /// <summary>
    /// Backing list for the grid. It holds the filtered (or reviewed) cores followed by
    /// EXTRA_QUANTITY null entries, and cell indices map straight into it.
    /// </summary>
    private readonly List<PrimalCoreObj> displayedPrimalList = new List<PrimalCoreObj>();

    public GameObject forgePanel;
    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public ConfirmationController confirmationController;
    public InfoPanelController infoPanelController;
    public PrimalEnchantController primalEnchantController;
    public List<PrimalForgeNodeController> primalForgeNodeControllers;
    public List<PrimalCoreObj> primalCoreList, filteredPrimalList;
    private VirtualizedGridView primalGridView;
    /// <summary>
    /// The core whose details and action buttons are shown; null when nothing is selected.
    /// </summary>
    public PrimalCoreObj selectedPrimalCoreRef;
    /// <summary>
    /// Sticky item: set before a list rebuild so SelectStickyPrimal can find the same core again by
    /// id. It is cleared once that match is found.
    /// </summary>
    public AccountItemObj upgradedAccountItemRef;
    /// <summary>
    /// Holds the item sent for unequipping until its response arrives, because the selection may
    /// change meanwhile. It is cleared on both the success and failure paths.
    /// </summary>
    private AccountItemObj pendingUnequipItemRef;
    /// <summary>
    /// The core sent for a reset and the dust cost of the upgrade sent, kept until the response
    /// arrives because the selection may change meanwhile.
    /// </summary>
    private PrimalCoreObj pendingResetPrimalCoreRef;
    private int pendingPrimalDustRequired;
    public int filterPrimalEffectIndex, filterTierIndex, filterGradeIndex;
    public GameObject enchantButton, disenchantButton, unequipButton;
    /// <summary>
    /// Number of empty padding cells appended after the real cores in the grid.
    /// </summary>
    public static int EXTRA_QUANTITY = 40;
    /// <summary>
    /// Cap on the number of cores one salvage-all request includes.
    /// </summary>
    public static int MAX_SALVAGE_QUANTITY = 100;
    private static readonly bool SALVAGE_ALL_BUTTON_ENABLED = false;
    public TextMeshProUGUI primalEffectFilterText, tierFilterText, gradeFilterText;
    public GameObject primalInventoryPanel, primalDetailsPanel, forgePrimalListContentRoot;
    public ScrollRect scrollRect;
    public LayoutGroup layoutGroup;
    public ContentSizeFitter contentSizeFitter;
    public Image rankBorderImage, primalImage;
    public TextMeshProUGUI primalNameText, primalGradeText;
    public List<GameObject> primalCoreEffectRoots;
    public List<Image> effectTypeImages;
    public List<TextMeshProUGUI> primalCoreFactorTexts;
    public Image enchantTypeImage;
    public TextMeshProUGUI enchantFactorText;
    public GameObject enchantRoot, favouriteButtonRoot, starOnRoot, starOffRoot, manageButtonRoot, upgradeButtonRoot;
    public TextMeshProUGUI upgradeQuantityText, upgradeCostText;
    public GameObject resetButtons, salvageButtons, salvageAllButtons, salvageXButton;
    public TextMeshProUGUI resetReturnText, salvageReturnText, salvageAllActionText, salvageAllReturnText, salvageXPrimalDustText, salvageXPrimeCrystalText;
    public Image salvageXPrimeCrystalImage;
    public CanvasGroup addQuantityButtonGroup, minusQuantityButtonGroup, upgradeButtonGroup, salvageButtonGroup, resetButtonGroup;
    /// <summary>
    /// One-shot flag: when true, the next InitializeForge keeps the current filter indices and then
    /// clears the flag.
    /// </summary>
    public bool noRefreshFilter;
    /// <summary>
    /// totalPrimalDustRequired is computed by RefreshButton for the current upgrade quantity; the
    /// value at the time an upgrade is sent is deducted from the local dust count when it succeeds.
    /// </summary>
    public int totalPrimalDustRequired, resetPrimalDustReturn, salvagePrimalDustReturn, totalSalvageAllPrimalDustReturn;
    /// <summary>
    /// Number of grades to add in one upgrade. AddQuantity and MinusQuantity keep it at least 1 and
    /// never let grade plus quantity exceed the maximum grade.
    /// </summary>
    public int upgradeQuantity = 1;
    /// <summary>
    /// The batch sent by the last salvage-all request, kept so its response handler knows which
    /// items to remove locally.
    /// </summary>
    public List<PrimalCoreObj> salvageAllPrimalList;
    public GameObject primalNodePrefab;

    private const string DISENCHANT_BUTTON_NAME = "Button_Disenchant";

    public void SaveStickyItem()
    {
        // Records the current selection, or null, as the sticky item for the next list rebuild.
        upgradedAccountItemRef = selectedPrimalCoreRef != null ? selectedPrimalCoreRef.accountItemObj : null;
    }

    /// <summary>
    /// Opens the forge on a given item: it becomes sticky, the list is rebuilt (selecting and
    /// scrolling to it if shown), then the panel is displayed.
    /// </summary>
    public void DisplayDirectPrimal(AccountItemObj stickyAccountItem)
    {
        upgradedAccountItemRef = stickyAccountItem;
        InitializeForge();
        DisplayForgePanel();
    }

    public void DisplayForgePanel()
    {
        BindSalvageToolbar();
        MasterAudio.PlaySoundAndForget("ButtonClick");

        // Applies any refresh that was deferred while the forge scope was marked dirty, before the
        // panel becomes visible.
        if (lobbyController.HasDirtyScope(LobbyUiScope.Forge))
        {
            lobbyController.RefreshUi(LobbyUiScope.Forge, true);
        }

        // With no selection the manage buttons would refer to nothing, so they are hidden.
        if(selectedPrimalCoreRef == null)
        {
            manageButtonRoot.SetActive(false);
        }

        LobbyUiTransitionUtility.Show(forgePanel);
        // Rebinds visible cells so their selected state matches the current selection after a
        // show.
        RefreshVisiblePrimalNodes();

    }

    public void CloseForgePanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideForgePanel();
    }

    public void HideForgePanel()
    {
        // Leaving the panel mid multi-select clears the selection first, then the toolbar mode is
        // reset.
        if (IsMultiSelecting)
        {
            DeselectAllNodes();
        }

        salvageToolbar?.ResetMode();
        LobbyUiTransitionUtility.Hide(forgePanel);
    }

    public void InitializeForge()
    {
        // Filters go back to their first entries unless a failure path asked to keep them through
        // noRefreshFilter.
        if (!noRefreshFilter)
        {
            filterPrimalEffectIndex = 0;
            filterTierIndex = 0;
            filterGradeIndex = 0;
        }
        noRefreshFilter = false;
        RefreshFilterText();
        ReloadAllPrimalList();
    }

    /// <summary>
    /// Clears grid cells, the backing list, the selection and the tracked node list.
    /// upgradedAccountItemRef is left untouched, so a sticky item survives this.
    /// </summary>
    public void RemoveAllNodes()
    {
        GetPrimalGridView().ClearItems(false);
        displayedPrimalList.Clear();
        selectedPrimalCoreRef = null;
        primalForgeNodeControllers = new List<PrimalForgeNodeController>();

        primalDetailsPanel.SetActive(false);
    }

    public void ReloadAllPrimalList()
    {
        // The sticky item is read before RemoveAllNodes so it can be reselected after the rebuild.
        var stickyAccountItem = upgradedAccountItemRef;
        RemoveAllNodes();

        // primalCoreList holds the full sorted list, while the grid itself is fed by
        // FilterPrimalInventoryList below.
        primalCoreList = PrimalCoreFavouriteHelper.SortForUi(AxieSessionHelper.GetPrimalCoreList());
        FilterPrimalInventoryList();
        // Sticky reselection is skipped during multi-select so it does not change the toolbar's
        // selection.
        if (!IsMultiSelecting)
        {
            SelectStickyPrimal(stickyAccountItem);
        }
    }

    public void FilterPrimalInventoryList()
    {
        // Each call starts again from the full session list, then the effect, tier and grade
        // filters narrow it in turn.
        filteredPrimalList = AxieSessionHelper.GetPrimalCoreList();

        FilterPrimalList();
        filteredPrimalList = PrimalCoreFavouriteHelper.SortForUi(filteredPrimalList);

        displayedPrimalList.Clear();
        // In review mode the grid shows exactly the cores the toolbar holds, taken from the full
        // list and ignoring the filters.
        if (IsMultiSelecting && salvageToolbar.Reviewing)
        {
            displayedPrimalList.AddRange(AxieSessionHelper.GetPrimalCoreList().FindAll(
                core => salvageToolbar.Contains(core.accountItemObj.id)));
        }
        else
        {
            displayedPrimalList.AddRange(filteredPrimalList);
        }

        // Pads the grid with empty cells; for example, 12 matching cores produce 52 cells with
        // EXTRA_QUANTITY at 40.
        for (var i = 0; i < EXTRA_QUANTITY; i++)
        {
            displayedPrimalList.Add(null);
        }

        GetPrimalGridView().SetItemCount(displayedPrimalList.Count, true);
    }

    public void DeselectAllNodes()
    {
        selectedPrimalCoreRef = null;
        RefreshVisiblePrimalNodes();
        manageButtonRoot.SetActive(false);
        HideDetails();
    }

    public void ForceScrollRectMin()
    {
        GetPrimalGridView().ScrollToStart();
    }

    /// <summary>
    /// Finds or adds the VirtualizedGridView on the content root once and caches it. Initialize
    /// runs on every call with the same scroll rect, prefab and bind and clear callbacks.
    /// </summary>
    private VirtualizedGridView GetPrimalGridView()
    {
        if (primalGridView == null)
        {
            primalGridView = forgePrimalListContentRoot.GetComponent<VirtualizedGridView>();
            if (primalGridView == null)
            {
                primalGridView = forgePrimalListContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        primalGridView.Initialize(
            scrollRect,
            forgePrimalListContentRoot,
            primalNodePrefab,
            BindPrimalCell,
            null,
            ClearPrimalCell);
        return primalGridView;
    }

    private void BindPrimalCell(GameObject cell, int index)
    {
        var node = cell.GetComponent<PrimalForgeNodeController>();
        // Indices outside the backing list, and padding entries, both bind as an empty node.
        PrimalCoreObj primalCore = index >= 0 && index < displayedPrimalList.Count
            ? displayedPrimalList[index]
            : null;
        node.SetPrimal(this, primalCore);
        node.SetSelected(IsSelectedPrimal(primalCore));

        // Every node that has ever been bound is tracked once in primalForgeNodeControllers.
        // RemoveAllNodes resets that list.
        if (!primalForgeNodeControllers.Contains(node))
        {
            primalForgeNodeControllers.Add(node);
        }
    }

    private void ClearPrimalCell(GameObject cell)
    {
        cell.GetComponent<PrimalForgeNodeController>().SetPrimal(this, null);
    }

    private void RefreshVisiblePrimalNodes()
    {
        // Does nothing before the grid view has been created, because only cells that exist can be
        // refreshed.
        if (primalGridView != null)
        {
            primalGridView.RefreshAllVisibleCells();
        }
    }

    /// <summary>
    /// Compares by account item id rather than by reference, so a rebuilt list's object for the
    /// same item still shows as selected.
    /// </summary>
    private bool IsSelectedPrimal(PrimalCoreObj primalCore)
    {
        return primalCore != null
            && primalCore.accountItemObj != null
            && selectedPrimalCoreRef != null
            && selectedPrimalCoreRef.accountItemObj != null
            && primalCore.accountItemObj.id.Equals(selectedPrimalCoreRef.accountItemObj.id);
    }

    private void SelectStickyPrimal(AccountItemObj stickyAccountItem)
    {
        // Null means there is no sticky item, so the current selection state is kept.
        if (stickyAccountItem == null)
        {
            return;
        }

        for (var i = 0; i < displayedPrimalList.Count; i++)
        {
            var primalCore = displayedPrimalList[i];
            if (primalCore != null
                && primalCore.accountItemObj != null
                && primalCore.accountItemObj.id.Equals(stickyAccountItem.id))
            {
                // Cleared on a match so later rebuilds do not jump back to this item. When no
                // displayed core matches, for example because it was filtered out, the sticky item
                // stays set.
                upgradedAccountItemRef = null;
                GetPrimalGridView().ScrollToIndex(i);
                SelectPrimal(primalCore);
                return;
            }
        }
    }

    public RectTransform GetGuidanceUpgradeablePrimalTarget()
    {
        return GetGuidancePrimalTarget(IsGuidanceUpgradeablePrimal);
    }

    public RectTransform GetGuidanceSalvageablePrimalTarget()
    {
        // Scans from the end, so tutorial guidance points at the last salvageable core in display
        // order rather than the first.
        return GetGuidancePrimalTarget(IsGuidanceSalvageablePrimal, true);
    }

    public RectTransform GetGuidanceUpgradeButtonTarget()
    {
        // Prefers the upgrade button group while it is active in the hierarchy; otherwise falls
        // back to the upgrade root's rect, which may be null.
        if (upgradeButtonGroup != null && upgradeButtonGroup.gameObject.activeInHierarchy)
        {
            return upgradeButtonGroup.GetComponent<RectTransform>();
        }

        return GetRect(upgradeButtonRoot);
    }

    public RectTransform GetGuidanceSalvageButtonTarget()
    {
        // Points at whichever single-salvage button is showing, the regular one or the X variant;
        // null when neither is active.
        if (salvageButtons != null && salvageButtons.activeInHierarchy)
        {
            return GetRect(salvageButtons);
        }

        if (salvageXButton != null && salvageXButton.activeInHierarchy)
        {
            return GetRect(salvageXButton);
        }

        return null;
    }

    private RectTransform GetGuidancePrimalTarget(Predicate<PrimalCoreObj> predicate)
    {
        return GetGuidancePrimalTarget(predicate, false);
    }

    /// <summary>
    /// Finds the first display index that matches the predicate in the chosen direction, scrolls
    /// there, then looks for the visible cell at that index bound to the same item id. It returns
    /// null for an empty list, when nothing matches, or when the cell is not visible after the
    /// scroll.
    /// </summary>
    private RectTransform GetGuidancePrimalTarget(Predicate<PrimalCoreObj> predicate, bool preferLast)
    {
        if (predicate == null)
        {
            return null;
        }

        var displayIndex = -1;
        PrimalCoreObj targetPrimal = null;
        // Bounds for either direction: forward runs 0 up to Count, reverse runs Count-1 down to
        // -1. An empty list gives start equal to end in both cases, so no index is visited.
        var start = preferLast ? displayedPrimalList.Count - 1 : 0;
        var end = preferLast ? -1 : displayedPrimalList.Count;
        var step = preferLast ? -1 : 1;
        for (var index = start; index != end; index += step)
        {
            var primalCore = displayedPrimalList[index];
            if (predicate(primalCore))
            {
                displayIndex = index;
                targetPrimal = primalCore;
                break;
            }
        }

        if (displayIndex < 0 || targetPrimal == null || targetPrimal.accountItemObj == null)
        {
            return null;
        }

        GetPrimalGridView().ScrollToIndex(displayIndex);

        PrimalForgeNodeController targetNode = null;
        GetPrimalGridView().ForEachVisibleCell((cell, visibleIndex) =>
        {
            if (visibleIndex != displayIndex || targetNode != null)
            {
                return;
            }

            var node = cell.GetComponent<PrimalForgeNodeController>();
            if (node != null && node.primalCoreRef != null && node.primalCoreRef.accountItemObj != null
                && node.primalCoreRef.accountItemObj.id.Equals(targetPrimal.accountItemObj.id))
            {
                targetNode = node;
            }
        });

        if (targetNode == null)
        {
            return null;
        }

        // The node's primal group rect is the preferred highlight target, used only while it is
        // active in the hierarchy.
        if (targetNode.primalGroup != null && targetNode.primalGroup.gameObject.activeInHierarchy)
        {
            return targetNode.primalGroup.GetComponent<RectTransform>();
        }

        return targetNode.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Guidance upgrade candidates are owned, not on sale, and below the maximum grade; padding
    /// nulls fail the first check.
    /// </summary>
    private bool IsGuidanceUpgradeablePrimal(PrimalCoreObj primalCore)
    {
        return primalCore != null
            && primalCore.accountItemObj != null
            && !primalCore.accountItemObj.IsOnSale()
            && primalCore.grade < AxieDatabaseHelper.GetMaxPrimalGrade();
    }

    /// <summary>
    /// These same rules are reused by CanMultiSalvage, so single-salvage guidance and batch
    /// eligibility agree.
    /// </summary>
    private bool IsGuidanceSalvageablePrimal(PrimalCoreObj primalCore)
    {
        return primalCore != null
            && primalCore.accountItemObj != null
            && !primalCore.accountItemObj.IsOnSale()
            && primalCore.grade == 0
            && !AxieSessionHelper.IsPrimalCoreBeingUsed(primalCore.accountItemObj.id)
            && !PrimalCoreFavouriteHelper.IsFavourite(primalCore.accountItemObj.id)
            && !HasPrimalEnchant(primalCore);
    }

    private RectTransform GetRect(GameObject target)
    {
        return target != null ? target.GetComponent<RectTransform>() : null;
    }

    public void DisplayPrimalEnchant()
    {
        // When the event system's current selection is the disenchant button, the click goes to
        // the disenchant confirmation and the enchant panel is not opened.
        var currentDisenchantButton = GetDisenchantButton();
        if (UnityEngine.EventSystems.EventSystem.current != null
            && currentDisenchantButton != null
            && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == currentDisenchantButton)
        {
            InitiateDisenchantItem();
            return;
        }

        if (selectedPrimalCoreRef != null)
        {
            // Opens the enchant panel only when a core is selected; otherwise it does nothing.
            primalEnchantController.DisplayDirectPrimal(selectedPrimalCoreRef);
        }
    }

    public void RefreshPrimalEnchant()
    {
        if (selectedPrimalCoreRef != null)
        {
            primalEnchantController.RefreshDirectPrimal(selectedPrimalCoreRef);
        }
    }

    public void RefreshFavouriteButton()
    {
        // An id is required, since favourites are keyed by account item id.
        var isSelectedPrimalValid = selectedPrimalCoreRef != null
            && selectedPrimalCoreRef.accountItemObj != null
            && !string.IsNullOrEmpty(selectedPrimalCoreRef.accountItemObj.id);

        if (favouriteButtonRoot != null)
        {
            // The favourite toggle is hidden during multi-select even when a core is selected.
            favouriteButtonRoot.SetActive(isSelectedPrimalValid && !IsMultiSelecting);
        }

        var isFavourite = isSelectedPrimalValid
            && PrimalCoreFavouriteHelper.IsFavourite(selectedPrimalCoreRef.accountItemObj.id);

        if (starOnRoot != null)
        {
            starOnRoot.SetActive(isFavourite);
        }

        if (starOffRoot != null)
        {
            starOffRoot.SetActive(!isFavourite);
        }
    }

    private bool IsSelectedPrimalFavourite()
    {
        return selectedPrimalCoreRef != null
            && selectedPrimalCoreRef.accountItemObj != null
            && PrimalCoreFavouriteHelper.IsFavourite(selectedPrimalCoreRef.accountItemObj.id);
    }

    /// <summary>
    /// Builds the salvage-all candidates: cores of the selected core's rank, minus favourites and
    /// enchanted ones. Without a selection it returns an empty list.
    /// </summary>
    private List<PrimalCoreObj> GetEligibleSalvageAllPrimalList()
    {
        if (selectedPrimalCoreRef == null || selectedPrimalCoreRef.accountItemObj == null)
        {
            return new List<PrimalCoreObj>();
        }
        var rankPrimalList = PrimalCoreFavouriteHelper.FilterOutFavourites(
            AxieSessionHelper.GetRawPrimalCoresByRarity(selectedPrimalCoreRef.accountItemObj.ItemBase.rank));
        var eligiblePrimalList = new List<PrimalCoreObj>();
        foreach (var primalCore in rankPrimalList)
        {
            if (!HasPrimalEnchant(primalCore))
            {
                eligiblePrimalList.Add(primalCore);
            }
        }
        return eligiblePrimalList;
    }

    private List<PrimalCoreObj> GetEligibleSalvageAllPrimalBatch()
    {
        var eligiblePrimalList = GetEligibleSalvageAllPrimalList();
        // Keeps at most MAX_SALVAGE_QUANTITY entries; for example, 250 eligible cores at a cap of
        // 100 send the first 100 in list order.
        if (eligiblePrimalList.Count <= MAX_SALVAGE_QUANTITY)
        {
            return eligiblePrimalList;
        }
        return eligiblePrimalList.GetRange(0, MAX_SALVAGE_QUANTITY);
    }

    private void DisplayFavouriteSalvageBlockedMessage()
    {
        lobbyController.DisplayMessagePanel("Unavailable", "Favourited primal cores cannot be salvaged.");
    }

    private void DisplayEnchantedSalvageBlockedMessage()
    {
        lobbyController.DisplayMessagePanel("Unavailable", "Enchanted primal cores cannot be salvaged.");
    }

    private void DisplayFavouriteLimitReachedMessage()
    {
        lobbyController.DisplayMessagePanel(
            "Unavailable",
            "You can only favourite up to " + PrimalCoreFavouriteHelper.GetMaxFavouriteCount() + " primal cores.");
    }

    /// <summary>
    /// Resolves the disenchant button lazily and caches it, searching the manage buttons first and
    /// then the whole forge panel.
    /// </summary>
    private GameObject GetDisenchantButton()
    {
        if (disenchantButton == null)
        {
            disenchantButton = FindChildByName(manageButtonRoot, DISENCHANT_BUTTON_NAME);
        }

        if (disenchantButton == null)
        {
            disenchantButton = FindChildByName(forgePanel, DISENCHANT_BUTTON_NAME);
        }

        return disenchantButton;
    }

    private GameObject FindChildByName(GameObject rootObject, string objectName)
    {
        if (rootObject == null)
        {
            return null;
        }

        // Inactive children are included, so the button can be found while hidden. The first exact
        // name match in hierarchy order wins.
        var transforms = rootObject.GetComponentsInChildren<Transform>(true);
        foreach (var transformItem in transforms)
        {
            if (transformItem.name.Equals(objectName))
            {
                return transformItem.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// A core counts as enchanted only when its metadata list exists and holds an entry named
    /// Enchant; a null core or missing metadata counts as not enchanted.
    /// </summary>
    private bool HasPrimalEnchant(PrimalCoreObj primalCore)
    {
        if (primalCore == null || primalCore.accountItemObj == null || primalCore.accountItemObj.ItemMetadatas?.items == null)
        {
            return false;
        }

        return primalCore.accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Enchant.ToString()) != null;
    }

    private bool HasSelectedPrimalEnchant()
    {
        return HasPrimalEnchant(selectedPrimalCoreRef);
    }

    private void RefreshManageActionButtons()
    {
        if (enchantButton != null)
        {
            // The enchant button shows whenever a core is selected, while disenchant shows only
            // for an enchanted selection.
            enchantButton.SetActive(selectedPrimalCoreRef != null);
        }

        var currentDisenchantButton = GetDisenchantButton();
        if (currentDisenchantButton != null)
        {
            currentDisenchantButton.SetActive(HasSelectedPrimalEnchant());
        }
    }

    /// <summary>
    /// Canvases are updated before the rebuild so sizes are current, and again after it so the
    /// rebuilt layout takes effect now rather than on a later frame.
    /// </summary>
    private void RefreshManageButtonLayout()
    {
        Canvas.ForceUpdateCanvases();
        RefreshLayoutHierarchy(upgradeButtonRoot);
        RefreshLayoutHierarchy(manageButtonRoot);
        Canvas.ForceUpdateCanvases();
    }

    private void RefreshLayoutHierarchy(GameObject rootObject)
    {
        if (rootObject == null)
        {
            return;
        }

        // Walks from the given object up through every ancestor, forcing each layout group and
        // size fitter on the way. This lets parent layouts react at once to buttons shown or
        // hidden in RefreshButton.
        for (Transform currentTransform = rootObject.transform; currentTransform != null; currentTransform = currentTransform.parent)
        {
            var currentLayoutGroup = currentTransform.GetComponent<LayoutGroup>();
            if (currentLayoutGroup != null)
            {
                currentLayoutGroup.CalculateLayoutInputHorizontal();
                currentLayoutGroup.SetLayoutHorizontal();
                currentLayoutGroup.CalculateLayoutInputVertical();
                currentLayoutGroup.SetLayoutVertical();
            }

            var contentFitter = currentTransform.GetComponent<ContentSizeFitter>();
            if (contentFitter != null)
            {
                contentFitter.SetLayoutHorizontal();
                contentFitter.SetLayoutVertical();
            }

            var rectTransform = currentTransform as RectTransform;
            if (rectTransform != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            }
        }
    }

    public void ToggleFavouriteSelectedPrimal()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (selectedPrimalCoreRef == null || selectedPrimalCoreRef.accountItemObj == null || string.IsNullOrEmpty(selectedPrimalCoreRef.accountItemObj.id))
        {
            return;
        }

        var primalId = selectedPrimalCoreRef.accountItemObj.id;
        var isFavourite = !PrimalCoreFavouriteHelper.IsFavourite(primalId);
        // TrySetFavourite is given the full core list; a false result is treated as hitting the
        // favourite limit, and the toggle is redrawn in its unchanged state.
        if (!PrimalCoreFavouriteHelper.TrySetFavourite(primalId, isFavourite, AxieSessionHelper.GetPrimalCoreList()))
        {
            DisplayFavouriteLimitReachedMessage();
            RefreshFavouriteButton();
            return;
        }

        RefreshFavouriteButton();
        // After a successful toggle the list is rebuilt, since SortForUi orders by favourites.
        // Making the core sticky reselects it and scrolls to its new position.
        upgradedAccountItemRef = selectedPrimalCoreRef.accountItemObj;
        ReloadAllPrimalList();
    }

    public void RefreshButton()
    {
        if (IsMultiSelecting)
        {
            // Salvage Toolbar drives the left-side action state while multi-select is active.
            if (manageButtonRoot != null) manageButtonRoot.SetActive(false);
            if (upgradeButtonRoot != null) upgradeButtonRoot.SetActive(false);
            return;
        }

        // Outside multi-select this reads the selection without a null check, so a core must be
        // selected before it runs. The grade comes from the Grade metadata's factor cast to int,
        // not from the grade field.
        var accountItem = selectedPrimalCoreRef.accountItemObj;
        var currentGrade = (int) accountItem
            .ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString())
            .factor;

        var maxPrimalGrade = AxieDatabaseHelper.GetMaxPrimalGrade();
        var userPrimalDustQuantity = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.PrimalDust);

        if (currentGrade < maxPrimalGrade)
        {
            // Cost covers all upgradeQuantity grades starting from the current one; the button is
            // enabled only when the held dust covers it.
            totalPrimalDustRequired = AxieDatabaseHelper.GetPrimalUpgradeTotalDustRequired(
                currentGrade, upgradeQuantity);

            if (userPrimalDustQuantity >= totalPrimalDustRequired)
            {
                upgradeButtonGroup.alpha = 1f;
                upgradeButtonGroup.interactable = true;
            }
            else
            {
                upgradeButtonGroup.alpha = 0.5f;
                upgradeButtonGroup.interactable = false;
            }
            upgradeCostText.text = userPrimalDustQuantity + "/" + totalPrimalDustRequired;

            addQuantityButtonGroup.alpha = 1f;
            addQuantityButtonGroup.interactable = true;
            minusQuantityButtonGroup.alpha = 1f;
            minusQuantityButtonGroup.interactable = true;

            // Shows the target grade: a core at +2 with an upgrade quantity of 3 reads "+5".
            upgradeQuantityText.text = "+" + (currentGrade + upgradeQuantity);
        }
        else
        {
            upgradeCostText.text = userPrimalDustQuantity.ToString();

            addQuantityButtonGroup.alpha = 0.5f;
            addQuantityButtonGroup.interactable = false;
            minusQuantityButtonGroup.alpha = 0.5f;
            minusQuantityButtonGroup.interactable = false;

            upgradeQuantityText.text = "MAXED";
            upgradeButtonGroup.alpha = 0.5f;
            upgradeButtonGroup.interactable = false;
        }

        salvagePrimalDustReturn = selectedPrimalCoreRef.primalCoreBase.salvageDustQuantity;
        resetPrimalDustReturn = AxieDatabaseHelper.GetPrimalResetDustObtained(currentGrade);

        var accountItemRank = accountItem.ItemBase.rank;
        var isSelectedPrimalFavourite = IsSelectedPrimalFavourite();
        var hasSelectedPrimalEnchant = HasSelectedPrimalEnchant();

        // Primal Cores that are being used
        if (AxieSessionHelper.IsPrimalCoreBeingUsed(accountItem.id))
        {
            resetButtonGroup.alpha = 0.5f;
            resetButtonGroup.interactable = false;
            resetButtons.SetActive(false);

            salvageButtonGroup.alpha = 0.5f;
            salvageButtonGroup.interactable = false;
            salvageAllButtons.SetActive(false);
            salvageButtons.SetActive(false);
            salvageXButton.SetActive(false);

            unequipButton.SetActive(true);
        }
        else
        {
            unequipButton.SetActive(false);

            resetButtonGroup.alpha = 1f;
            resetButtonGroup.interactable = true;
            resetReturnText.text = "+" + resetPrimalDustReturn;

            // Favourited or enchanted cores keep the salvage group visible but dimmed and
            // non-interactive.
            salvageButtonGroup.alpha = isSelectedPrimalFavourite || hasSelectedPrimalEnchant ? 0.5f : 1f;
            salvageButtonGroup.interactable = !isSelectedPrimalFavourite && !hasSelectedPrimalEnchant;

            // Single salvage is offered only for a grade 0, non-favourite, non-enchanted core.
            // Rank 6 uses the X button, which also shows the bonus item return.
            if (currentGrade > 0 || isSelectedPrimalFavourite || hasSelectedPrimalEnchant)
            {
                salvageButtons.SetActive(false);
                salvageXButton.SetActive(false);
            }
            else
            {
                // Rank 6
                if (selectedPrimalCoreRef.accountItemObj.ItemBase.rank == 6)
                {
                    salvageButtons.SetActive(false);
                    salvageXButton.SetActive(true);
                }
                else
                {
                    salvageButtons.SetActive(true);
                    salvageXButton.SetActive(false);
                }
            }

            if (accountItemRank <= 5)
            {
                var shouldShowSalvageAllButton =
                    SALVAGE_ALL_BUTTON_ENABLED
                    && currentGrade == 0
                    && !hasSelectedPrimalEnchant
                    && !isSelectedPrimalFavourite;

                if (shouldShowSalvageAllButton)
                {
                    var eligiblePrimalList = GetEligibleSalvageAllPrimalBatch();

                    var eligiblePrimalQuantity = eligiblePrimalList.Count;
                    if (eligiblePrimalQuantity > 1)
                    {
                        // Sums the per-core dust of the capped batch; the button appears only when
                        // more than one core qualifies.
                        totalSalvageAllPrimalDustReturn = 0;
                        foreach (var primalCore in eligiblePrimalList)
                        {
                            totalSalvageAllPrimalDustReturn += primalCore.primalCoreBase.salvageDustQuantity;
                        }

                        salvageAllActionText.text = "Salvage " + eligiblePrimalQuantity + " (" + AxieDatabaseHelper.GetItemRankName(accountItemRank) + ")";
                        salvageAllReturnText.text = "+" + totalSalvageAllPrimalDustReturn;
                        salvageAllButtons.SetActive(true);
                    }
                    else
                    {
                        salvageAllButtons.SetActive(false);
                    }
                }
                else
                {
                    salvageAllButtons.SetActive(false);
                }
            }
            else
            {
                salvageAllButtons.SetActive(false);
            }

            // Reset button
            if (currentGrade == 0)
            {
                resetButtons.SetActive(false);
            }
            else
            {
                resetButtons.SetActive(true);
            }
        }

        // Rank 6
        if (accountItemRank == 6)
        {
            salvageXPrimalDustText.text = "+"+salvagePrimalDustReturn.ToString();
            // Rank 6 salvage shows both the dust and the base's bonus item, with the item's sprite
            // looked up from its base by name.
            var itemBaseObj = AxieDatabaseHelper.GetItemBaseByName(selectedPrimalCoreRef.primalCoreBase.salvageItemName);
            salvageXPrimeCrystalText.text = "+"+selectedPrimalCoreRef.primalCoreBase.salvageItemQuantity;
            salvageXPrimeCrystalImage.sprite = ResourceHelper.LoadItemSprite(itemBaseObj.imageUrl);
        }
        else
        {
            salvageAllReturnText.text = "+" + totalSalvageAllPrimalDustReturn;
            salvageReturnText.text = "+" + salvagePrimalDustReturn;
        }

        upgradeButtonRoot.SetActive(true);
        manageButtonRoot.SetActive(true);
        // Action visibility is settled before the layout rebuild, so the rebuild measures the
        // final button set.
        RefreshManageActionButtons();
        RefreshManageButtonLayout();
    }

    public void UpgradePrimal()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        var upgradeBusyTarget = LobbyBusyButtonUtility.Prepare(upgradeButtonGroup);
        // Returns early when the shared mutation key is not granted, so a second tap cannot start
        // an overlapping request.
        if (!lobbyController.TryBeginInlineRequest(PrimalForgeMutationRequestKey, upgradeBusyTarget))
        {
            return;
        }

        var accountWalletId = AxieSessionHelper.GetAccountWallet().id;
        var primalId = selectedPrimalCoreRef.accountItemObj.id;
        pendingPrimalDustRequired = totalPrimalDustRequired;

        // The handler reads APIHelper's shared upgradeItemResponse field rather than a callback
        // argument.
        APIHelper.UpgradeItem(accountWalletId, primalId, upgradeQuantity, CheckUpgradePrimalResponseAndRefresh);
    }

    public void CheckUpgradePrimalResponseAndRefresh()
    {
        if (APIHelper.instance.upgradeItemResponse != null
            && APIHelper.instance.upgradeItemResponse.resultCode.Equals("0"))
        {
            var obtainedItemList = APIHelper.instance.upgradeItemResponse.data.obtainedItems;
            // On success the first returned item replaces the session copy and is shown in the
            // obtained panel with its grade value, or an empty string when no grade metadata
            // exists.
            if (obtainedItemList.Count > 0)
            {
                var upgradedAccountitem = obtainedItemList[0];
                AxieSessionHelper.UpdateAccountItem(upgradedAccountitem);

                obtainedController.ResetObtainedList();

                var itemObtained = AxieDatabaseHelper.GetItemBaseById(
                    upgradedAccountitem.accountItemItemBaseId);
                var gradeMetadata = upgradedAccountitem.ItemMetadatas.GetMetadataByName(
                    ItemMetadataName.Grade.ToString());

                if (gradeMetadata != null)
                {
                    obtainedController.SetEquipObtained(itemObtained, gradeMetadata.value);
                }
                else
                {
                    obtainedController.SetEquipObtained(itemObtained, "");
                }

                obtainedController.SetTitle("Success");
                obtainedController.ActivateShine();
                obtainedController.DisplayObtainedPanel();
                // Made sticky so the forge rebuild triggered by the refresh below reselects the
                // upgraded core.
                upgradedAccountItemRef = obtainedItemList[0];
            }
            else
            {
                lobbyController.DisplayMessagePanel("Failed", "Upgrade Failed");
                // Keeps the current filters through the next InitializeForge.
                noRefreshFilter = true;
            }

            // Deducts the cost that RefreshButton computed for the quantity that was sent, so the
            // dust shown matches without a refetch.
            AxieSessionHelper.ReduceAccountItemQuantityByType(
                ItemBaseType.PrimalDust,
                pendingPrimalDustRequired);

            lobbyController.RefreshUi(LobbyUiScope.Header
                | LobbyUiScope.Quests
                | LobbyUiScope.Items
                | LobbyUiScope.Shop
                | LobbyUiScope.Forge
                | LobbyUiScope.Marketplace, false);
            // The mutation key is released after the UI refresh on success, and before the error
            // panel on failure.
            lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
        }
        else
        {
            lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
            lobbyController.DisplayErrorPanel(
                APIHelper.instance.upgradeItemResponse != null ? APIHelper.instance.upgradeItemResponse.resultMessage : "Upgrade Failed", false);
        }
    }

    public void InitiateSalvageItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Favourites and enchanted cores are blocked with a message before any confirmation is
        // shown.
        if (IsSelectedPrimalFavourite())
        {
            DisplayFavouriteSalvageBlockedMessage();
            return;
        }

        if (HasSelectedPrimalEnchant())
        {
            DisplayEnchantedSalvageBlockedMessage();
            return;
        }
        confirmationController.GetConfirmation("Are you sure? It cannot be undone.",
            SalvageItem, null);
    }

    public void InitiateResetItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        confirmationController.GetConfirmation("Are you sure? It cannot be undone.",
            ResetItem, null);
    }

    public void InitiateDisenchantItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Nothing happens unless the selection is enchanted.
        if (!HasSelectedPrimalEnchant())
        {
            return;
        }

        confirmationController.GetConfirmation("Remove enchantment?", DisenchantItem, null);
    }

    public void DisenchantItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // This is checked again after confirmation, since the selection can change while the
        // dialog is open.
        if (selectedPrimalCoreRef == null || selectedPrimalCoreRef.accountItemObj == null)
        {
            return;
        }

        var disenchantBusyTarget = LobbyBusyButtonUtility.Prepare(disenchantButton);
        if (!lobbyController.TryBeginInlineRequest(PrimalForgeMutationRequestKey, disenchantBusyTarget))
        {
            return;
        }

        APIHelper.DisenchantItem(new GenericItemRequest
        {
            data = new GenericItemRequestData(
                AxieSessionHelper.GetAccountWallet().id,
                selectedPrimalCoreRef.accountItemObj.id)
        }, CheckDisenchantItemResponseAndRefresh);
    }

    public void CheckDisenchantItemResponseAndRefresh()
    {
        if (APIHelper.instance.disenchantItemResponse != null
            && APIHelper.instance.disenchantItemResponse.resultCode.Equals("0")
            && APIHelper.instance.disenchantItemResponse.data != null)
        {
            var obtainedItemList = APIHelper.instance.disenchantItemResponse.data.obtainedItems;
            if (obtainedItemList != null && obtainedItemList.Count > 0)
            {
                var updatedAccountItem = obtainedItemList[0];
                // Prefers the currently selected item as the reselection target and falls back to
                // the server's item only when nothing is selected.
                var fallbackForgeItem = selectedPrimalCoreRef != null && selectedPrimalCoreRef.accountItemObj != null
                    ? selectedPrimalCoreRef.accountItemObj
                    : updatedAccountItem;

                AxieSessionHelper.UpdateAccountItem(updatedAccountItem);

                obtainedController.ResetObtainedList();

                var itemObtained = AxieDatabaseHelper.GetItemBaseById(updatedAccountItem.accountItemItemBaseId);
                AccountItemMetadataObj gradeMetadata = null;
                if (updatedAccountItem.ItemMetadatas != null)
                {
                    gradeMetadata = updatedAccountItem.ItemMetadatas.GetMetadataByName(
                        ItemMetadataName.Grade.ToString());
                }

                var gradeValue = gradeMetadata != null ? gradeMetadata.value : "";
                obtainedController.SetEquipObtained(itemObtained, gradeValue);

                obtainedController.SetTitle("Disenchanted");
                obtainedController.ActivateShine();
                obtainedController.DisplayObtainedPanel();
                // Set before the reload so the core is reselected, and set again after it because
                // SelectStickyPrimal clears the sticky item on a match. That keeps the core as the
                // target for the forge refresh below.
                upgradedAccountItemRef = fallbackForgeItem;
                ReloadAllPrimalList();
                upgradedAccountItemRef = fallbackForgeItem;
            }
            else
            {
                lobbyController.DisplayMessagePanel("Failed", "Disenchant Failed");
                noRefreshFilter = true;
            }

            lobbyController.RefreshUi(LobbyUiScope.Header
                | LobbyUiScope.Items
                | LobbyUiScope.Shop
                | LobbyUiScope.Forge
                | LobbyUiScope.Marketplace, false);
            lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
        }
        else
        {
            lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
            // A missing response still produces a message, via the fixed fallback text.
            var resultMessage = APIHelper.instance.disenchantItemResponse != null
                ? APIHelper.instance.disenchantItemResponse.resultMessage
                : "Disenchant Failed";
            lobbyController.DisplayErrorPanel(resultMessage, false);
        }
    }

    public void ResetItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        var resetBusyTarget = LobbyBusyButtonUtility.Prepare(resetButtonGroup);
        if (!lobbyController.TryBeginInlineRequest(PrimalForgeMutationRequestKey, resetBusyTarget))
        {
            return;
        }

        var accountWalletId = AxieSessionHelper.GetAccountWallet().id;
        pendingResetPrimalCoreRef = selectedPrimalCoreRef;
        var primalId = pendingResetPrimalCoreRef.accountItemObj.id;

        APIHelper.ResetItem(accountWalletId, primalId, CheckResetPrimalResponseAndRefresh);
    }

    public void CheckResetPrimalResponseAndRefresh()
    {
        if (APIHelper.instance.resetItemResponse != null
            && APIHelper.instance.resetItemResponse.resultCode.Equals("0"))
        {
            // Returned dust is added locally from the response's obtained items.
            AxieSessionHelper.AddAccountItemQuantity(
                APIHelper.instance.resetItemResponse.data.obtainedItems);

            // The grade is zeroed both on the core and in its Grade metadata, value and factor,
            // because RefreshButton reads the factor while AddQuantity reads the grade field.
            pendingResetPrimalCoreRef.grade = 0;

            var accountItem = pendingResetPrimalCoreRef.accountItemObj;
            var gradeMetadata = accountItem.ItemMetadatas.GetMetadataByName(
                ItemMetadataName.Grade.ToString());
            gradeMetadata.value = "0";
            gradeMetadata.factor = 0f;

            AxieSessionHelper.UpdateAccountItem(accountItem);
            obtainedController.SetObtainedList(APIHelper.instance.resetItemResponse.data);
            obtainedController.DisplayObtainedPanel();

            // The manage buttons are hidden until the core is reselected by the forge refresh,
            // which uses the sticky item set next.
            manageButtonRoot.SetActive(false);
            upgradedAccountItemRef = accountItem;
            lobbyController.RefreshUi(LobbyUiScope.Header
                | LobbyUiScope.Items
                | LobbyUiScope.Shop
                | LobbyUiScope.Forge
                | LobbyUiScope.Marketplace, false);
            lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
        }
        else
        {
            lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
            lobbyController.DisplayErrorPanel(
                APIHelper.instance.resetItemResponse != null ? APIHelper.instance.resetItemResponse.resultMessage : "Reset Failed", false);
        }
    }

    public void SalvageItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        var accountItem = selectedPrimalCoreRef?.accountItemObj;
        if (accountItem == null)
        {
            return;
        }

        // Favourite and enchant checks run again here because this is the confirmation callback
        // and state may have changed.
        if (IsSelectedPrimalFavourite())
        {
            DisplayFavouriteSalvageBlockedMessage();
            return;
        }

        if (HasSelectedPrimalEnchant())
        {
            DisplayEnchantedSalvageBlockedMessage();
            return;
        }

        // The busy indicator goes on whichever salvage button is showing for this rank.
        var salvageBusyTarget = accountItem.ItemBase.rank == 6
            ? LobbyBusyButtonUtility.Prepare(salvageXButton)
            : LobbyBusyButtonUtility.Prepare(salvageButtonGroup);
        if (!lobbyController.TryBeginInlineRequest(PrimalForgeMutationRequestKey, salvageBusyTarget))
        {
            return;
        }

        var itemId = accountItem.id;
        var accountWallet = AxieSessionHelper.GetAccountWallet();
        // The count is captured before the request so the response handler can raise it by exactly
        // one. A missing stat reads as 0.
        var previousSalvageCount = accountWallet.AccountStat?.salvagePrimalCount ?? 0;

        // The wallet id, item id and previous count are captured in the closure, so the response
        // is judged against the request that was sent rather than the selection at reply time.
        APIHelper.SalvageItem(accountWallet.id, itemId, () => CheckSalvagePrimalResponseAndRefresh(accountWallet.id, itemId, previousSalvageCount));
    }

    public void InitiateSalvageAllItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (HasSelectedPrimalEnchant())
        {
            DisplayEnchantedSalvageBlockedMessage();
            return;
        }

        // An empty capped batch is refused with a message before asking for confirmation.
        if (GetEligibleSalvageAllPrimalBatch().Count == 0)
        {
            lobbyController.DisplayMessagePanel("Unavailable", "No non-favourited, non-enchanted primal cores are available for Salvage All.");
            return;
        }

        confirmationController.GetConfirmation("Are you sure? It cannot be undone.",
            SalvageAllItem, null);
    }

    public void SalvageAllItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The checks repeat after confirmation, and the batch is rebuilt, so it reflects state at
        // send time.
        if (HasSelectedPrimalEnchant())
        {
            DisplayEnchantedSalvageBlockedMessage();
            return;
        }

        var eligiblePrimalList = GetEligibleSalvageAllPrimalBatch();
        if (eligiblePrimalList.Count == 0)
        {
            lobbyController.DisplayMessagePanel("Unavailable", "No non-favourited, non-enchanted primal cores are available for Salvage All.");
            return;
        }

        var salvageBusyTarget = LobbyBusyButtonUtility.Prepare(salvageAllButtons);
        if (!lobbyController.TryBeginInlineRequest(PrimalForgeMutationRequestKey, salvageBusyTarget))
        {
            return;
        }

        // Kept for CheckSalvageAllPrimalResponseAndRefresh, which removes exactly these items
        // locally.
        salvageAllPrimalList = eligiblePrimalList;

        // Ids are sent as one comma-separated string; three cores with ids a, b and c become
        // "a,b,c".
        var primalIds = "";
        for (var i = 0; i < eligiblePrimalList.Count; i++)
        {
            if (i > 0)
            {
                primalIds += ",";
            }
            primalIds += eligiblePrimalList[i].accountItemObj.id;
        }

        APIHelper.SalvageItem(AxieSessionHelper.GetAccountWallet().id, primalIds, CheckSalvageAllPrimalResponseAndRefresh);
    }

    private void CheckSalvagePrimalResponseAndRefresh(string walletId, string itemId, int previousSalvageCount)
    {
        // If the controller is gone or the session has switched to another wallet, the response no
        // longer applies; the key is released and nothing is changed.
        if (lobbyController == null || AxieSessionHelper.instance?.accountWallet?.id != walletId)
        {
            lobbyController?.EndRequest(PrimalForgeMutationRequestKey, false);
            return;
        }

        var response = APIHelper.instance.salvageItemResponse;
        var obtainedItemList = response?.data?.obtainedItems;
        // Items are granted locally only on code "0" with a non-empty list in which every item has
        // an id and a positive quantity.
        if (response?.resultCode == "0" && obtainedItemList != null && obtainedItemList.Count > 0
            && obtainedItemList.TrueForAll(item => item != null && !string.IsNullOrEmpty(item.id) && item.quantity > 0))
        {
            AxieSessionHelper.AddAccountItemQuantity(obtainedItemList);
            AxieSessionHelper.RemoveAccountItemFromAccountItemList(itemId);
            RefreshAfterPrimalSalvage(itemId, previousSalvageCount);
            obtainedController.SetObtainedList(response.data);
            obtainedController.SetTitle("Salvaged");
            obtainedController.DisplayObtainedPanel();
            lobbyController.RefreshUi(LobbyUiScope.Header
                | LobbyUiScope.Quests
                | LobbyUiScope.Items
                | LobbyUiScope.Shop
                | LobbyUiScope.Marketplace, false);
        }
        else if (string.IsNullOrEmpty(response?.resultCode) || response.resultCode == "1" || response.resultCode == "0")
        {
            // Missing, malformed, or ambiguous successes must never apply an optimistic grant.
            APIHelper.instance.StartCoroutine(ReconcilePrimalSalvage(walletId, itemId, previousSalvageCount));
        }
        else
        {
            // Any other result code is a definite failure: the key is released and the server's
            // message, or a fallback, is shown.
            lobbyController.EndRequest(PrimalForgeMutationRequestKey, false);
            lobbyController.DisplayErrorPanel(response.resultMessage ?? "Salvage failed.", false);
        }
    }

    /// <summary>
    /// Confirms a salvage outcome by refetching the inventory, with at most two attempts and a
    /// one-second realtime wait before the second. Each attempt waits for its callback, checks the
    /// wallet is unchanged, then accepts the inventory only if the salvaged item is gone.
    /// </summary>
    private IEnumerator ReconcilePrimalSalvage(string walletId, string itemId, int previousSalvageCount)
    {
        for (var attempt = 0; attempt < 2; attempt++)
        {
            if (attempt > 0) yield return new WaitForSecondsRealtime(1f);
            var finished = false;
            GetAccountItemsResponseWrapper response = null;
            APIHelper.GetAccountItems(walletId, () =>
            {
                response = APIHelper.instance.getAccountItemsResponseWrapper;
                finished = true;
            });
            yield return new WaitUntil(() => finished);
            if (lobbyController == null || AxieSessionHelper.instance?.accountWallet?.id != walletId)
            {
                lobbyController?.EndRequest(PrimalForgeMutationRequestKey, false);
                yield break;
            }
            if (TryApplyRecoveredSalvageInventory(response, itemId))
            {
                RefreshAfterPrimalSalvage(itemId, previousSalvageCount);
                lobbyController.DisplayMessagePanel("Salvaged", "Your Forge inventory has been updated.");
                lobbyController.RefreshUi(LobbyUiScope.Header
                    | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Shop
                    | LobbyUiScope.Marketplace, false);
                yield break;
            }
            // A definitive readable negative cannot be outlasted by a third request.
            if (response?.resultCode != "0") break;
        }
        // Reached after both attempts fail or an early break, so the key is always released before
        // the error is shown.
        lobbyController.EndRequest(PrimalForgeMutationRequestKey, false);
        lobbyController.DisplayErrorPanel("Could not confirm salvage. Refresh your inventory before trying again.", false);
    }

    /// <summary>
    /// Rejects the fetched inventory when the wrapper code is not "0", the item list is missing,
    /// the inner code is present and not "0", any item lacks an id, or the salvaged item is still
    /// held with a positive quantity. An empty inner code is accepted. On acceptance the whole
    /// session item list is replaced.
    /// </summary>
    private static bool TryApplyRecoveredSalvageInventory(GetAccountItemsResponseWrapper wrapper, string itemId)
    {
        var response = wrapper?.response;
        var items = response?.data?.listAccountItems?.items;
        if (wrapper?.resultCode != "0" || items == null
            || !string.IsNullOrEmpty(response.resultCode) && response.resultCode != "0"
            || items.Exists(item => string.IsNullOrEmpty(item?.id) || item.id == itemId && item.quantity > 0))
        {
            return false;
        }

        AxieSessionHelper.SetAccountItemsList(items);
        return true;
    }

    private void RefreshAfterPrimalSalvage(string itemId, int previousSalvageCount)
    {
        // Releases the mutation key before refreshing, so actions can start again once the grid is
        // rebuilt.
        lobbyController.EndRequest(PrimalForgeMutationRequestKey, true);
        var accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
        // Raises the salvage count by one without double counting: a previous count of 7 becomes
        // 8, and if the session already reads 8 it stays 8.
        if (accountStat != null) accountStat.salvagePrimalCount = Math.Max(accountStat.salvagePrimalCount, previousSalvageCount + 1);
        // The forge scope is marked dirty so a hidden panel refreshes on its next show, while a
        // visible panel is rebuilt now.
        lobbyController.MarkDirty(LobbyUiScope.Forge);
        if (forgePanel != null && forgePanel.activeInHierarchy)
        {
            // If the salvaged core was selected, its manage buttons go away, since it no longer
            // exists.
            if (selectedPrimalCoreRef?.accountItemObj?.id == itemId)
            {
                manageButtonRoot.SetActive(false);
            }
            ReloadAllPrimalList();
        }
    }

    public void CheckSalvageAllPrimalResponseAndRefresh()
    {
        if (APIHelper.instance.salvageItemResponse != null
            && APIHelper.instance.salvageItemResponse.resultCode.Equals("0"))
        {
            AxieSessionHelper.AddAccountItemQuantity(
                APIHelper.instance.salvageItemResponse.data.obtainedItems);

            // The salvage count is raised by the batch size and each sent item is removed locally;
            // if no batch was recorded, only the obtained items are applied.
            if (salvageAllPrimalList != null && salvageAllPrimalList.Count > 0)
            {
                AxieSessionHelper.UpdateSalvagePrimalCount(salvageAllPrimalList.Count);
                foreach (var primalCore in salvageAllPrimalList)
                {
                    AxieSessionHelper.RemoveAccountItemFromAccountItemList(primalCore.accountItemObj.id);
                }
            }

            obtainedController.SetObtainedList(APIHelper.instance.salvageItemResponse.data);
            obtainedController.DisplayObtainedPanel();

            manageButtonRoot.SetActive(false);

            lobbyController.RefreshUi(LobbyUiScope.Header
                | LobbyUiScope.Quests
                | LobbyUiScope.Items
                | LobbyUiScope.Shop
                | LobbyUiScope.Forge
                | LobbyUiScope.Marketplace, false);
            lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
        }
        else
        {
            lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
            lobbyController.DisplayErrorPanel(
                APIHelper.instance.salvageItemResponse != null ? APIHelper.instance.salvageItemResponse.resultMessage : "Salvage Failed", false);
        }
    }

    public void SelectPrimal(PrimalCoreObj primalCore)
    {
        // Every new selection starts with an upgrade quantity of 1.
        upgradeQuantity = 1;
        // Clears the previous selection and hides details first; a null argument therefore just
        // deselects.
        DeselectAllNodes();

        if (primalCore != null)
        {
            selectedPrimalCoreRef = primalCore;

            var itemBase = primalCore.accountItemObj.ItemBase;
            var primalBase = primalCore.primalCoreBase;
            var primalEffectList = primalCore.GetPrimalEffectBases();
            var grade = primalCore.grade;

            primalNameText.text = primalBase.name;
            rankBorderImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
            primalImage.sprite = ResourceHelper.LoadPrimalSprite(primalBase.name);
            primalGradeText.text = grade > 0 ? "+" + grade : "0";

            // All effect rows are hidden, then the first N are filled, so the effect image, text
            // and root lists need at least as many entries as the core has effects.
            for (var i = 0; i < primalCoreEffectRoots.Count; i++)
            {
                primalCoreEffectRoots[i].SetActive(false);
            }

            for (var i = 0; i < primalEffectList.Count; i++)
            {
                var effectType = primalEffectList[i].GetEffectType();
                effectTypeImages[i].sprite = ResourceHelper.LoadEffectSprite(effectType.ToString());
                primalCoreFactorTexts[i].text = string.Format(
                    PrimalCoreDescHelper.GetPrimalEffectFactorFormat(effectType),
                    primalEffectList[i].factor);
                primalCoreEffectRoots[i].SetActive(true);
            }

            primalNameText.text = primalBase.name;

            enchantRoot.SetActive(false);

            // The enchant row appears only when the enchant base exists and has a non-blank id.
            if (primalCore.primalEnchantBase != null
                && StringUtil.IsNotBlank(primalCore.primalEnchantBase.id))
            {
                enchantTypeImage.sprite = ResourceHelper.LoadEnchantSprite(
                    primalCore.primalEnchantBase.type.ToString());
                enchantFactorText.text = string.Format("{0}", primalCore.primalEnchantBase.factor);
                enchantRoot.SetActive(true);
            }

            RefreshFavouriteButton();
            // RefreshButton runs after selectedPrimalCoreRef is assigned, because it reads the
            // selection directly.
            RefreshButton();
            ShowDetails();
            RefreshVisiblePrimalNodes();
        }
        else
        {
            RefreshVisiblePrimalNodes();
            HideDetails();
        }
    }

    public void ShowDetails()
    {
        primalDetailsPanel.SetActive(true);
    }

    public void HideDetails()
    {
        // With the selection already cleared, these calls hide the favourite toggle and the
        // enchant and disenchant buttons.
        RefreshFavouriteButton();
        RefreshManageActionButtons();
        primalDetailsPanel.SetActive(false);
    }

    public void AddQuantity(int quantity)
    {
        // Uses the core's grade field. The change applies only if grade plus the new quantity
        // stays within the maximum: with a maximum of 10, a grade 8 core at quantity 2 ignores a
        // further +1.
        var currentGrade = selectedPrimalCoreRef.grade;
        var newQuantity = upgradeQuantity + quantity;
        var totalGrade = currentGrade + newQuantity;
        var maxPrimalGrade = AxieDatabaseHelper.GetMaxPrimalGrade();

        if (totalGrade <= maxPrimalGrade)
        {
            upgradeQuantity = newQuantity;
        }

        RefreshButton();
    }

    public void MinusQuantity(int quantity)
    {
        var newQuantity = upgradeQuantity - quantity;
        // Floors at 1: quantity 3 minus 5 becomes 1, and 4 minus 1 becomes 3.
        if (newQuantity > 1)
        {
            upgradeQuantity = newQuantity;
        }
        else
        {
            upgradeQuantity = 1;
        }
        RefreshButton();
    }

    public void RefreshFilterText()
    {
        // Changing filters leaves the toolbar's review mode, so the grid returns to showing filter
        // results.
        salvageToolbar?.LeaveReview();
        // The indices must be within each filter array; the cycling methods below keep them in
        // range by wrapping.
        primalEffectFilterText.text = AxieDatabaseHelper.GetPrimalEffectFilters()[filterPrimalEffectIndex];
        tierFilterText.text = AxieDatabaseHelper.GetPrimalTierFilters()[filterTierIndex];
        gradeFilterText.text = AxieDatabaseHelper.GetPrimalGradeFilters()[filterGradeIndex];
    }

    public void PrevEffectFilter()
    {
        // Wraps around: stepping back from the first entry jumps to the last. Each change clears
        // the selection and rebuilds the grid.
        filterPrimalEffectIndex--;
        if (filterPrimalEffectIndex < 0)
        {
            filterPrimalEffectIndex = AxieDatabaseHelper.GetPrimalEffectFilters().Length - 1;
        }
        DeselectAllNodes();
        RefreshFilterText();
        FilterPrimalInventoryList();
    }

    public void NextEffectFilter()
    {
        filterPrimalEffectIndex++;
        if (filterPrimalEffectIndex >= AxieDatabaseHelper.GetPrimalEffectFilters().Length)
        {
            filterPrimalEffectIndex = 0;
        }
        DeselectAllNodes();
        RefreshFilterText();
        FilterPrimalInventoryList();
    }

    public void PrevTierFilter()
    {
        filterTierIndex--;
        if (filterTierIndex < 0)
        {
            filterTierIndex = AxieDatabaseHelper.GetPrimalTierFilters().Length - 1;
        }
        DeselectAllNodes();
        RefreshFilterText();
        FilterPrimalInventoryList();
    }

    public void NextTierFilter()
    {
        filterTierIndex++;
        if (filterTierIndex >= AxieDatabaseHelper.GetPrimalTierFilters().Length)
        {
            filterTierIndex = 0;
        }
        DeselectAllNodes();
        RefreshFilterText();
        FilterPrimalInventoryList();
    }

    public void PrevGradeFilter()
    {
        filterGradeIndex--;
        if (filterGradeIndex < 0)
        {
            filterGradeIndex = AxieDatabaseHelper.GetPrimalGradeFilters().Length - 1;
        }
        DeselectAllNodes();
        RefreshFilterText();
        FilterPrimalInventoryList();
    }

    public void NextGradeFilter()
    {
        filterGradeIndex++;
        if (filterGradeIndex >= AxieDatabaseHelper.GetPrimalGradeFilters().Length)
        {
            filterGradeIndex = 0;
        }
        DeselectAllNodes();
        RefreshFilterText();
        FilterPrimalInventoryList();
    }

    /// <summary>
    /// Order matters only for speed: each step narrows filteredPrimalList in place, so the result
    /// is the intersection of all three filters.
    /// </summary>
    public void FilterPrimalList()
    {
        FilterListByPrimalEffect();
        FilterListByTier();
        FilterListByGrade();
    }

    public void FilterListByPrimalEffect()
    {
        var filteredList = new List<PrimalCoreObj>();
        var filterPrimalEffectType = AxieDatabaseHelper.GetPrimalEffectFilterValue(filterPrimalEffectIndex);

        // Not None
        if (!filterPrimalEffectType.Equals(PrimalEffectType.None))
        {
            foreach (var primalCore in filteredPrimalList)
            {
                var hasFilteringEffect = false;

                if (primalCore.primalEffectBases != null)
                {
                    foreach (var primalEffectBase in primalCore.primalEffectBases)
                    {
                        if (filterPrimalEffectType.Equals(primalEffectBase.GetEffectType()))
                        {
                            hasFilteringEffect = true;
                            break;
                        }
                    }
                }

                if (hasFilteringEffect)
                {
                    filteredList.Add(primalCore);
                }
            }

            filteredPrimalList = filteredList;
        }
    }

    public void FilterListByTier()
    {
        var filteredList = new List<PrimalCoreObj>();
        var filterText = AxieDatabaseHelper.GetPrimalTierFilterValue(filterTierIndex);

        // Index 0 leaves the list unchanged. An empty filter value keeps names not ending in "I",
        // "V" or "X"; any other value keeps names ending in a space followed by that value.
        if (filterTierIndex > 0)
        {
            if (filterText.Equals(""))
            {
                foreach (var primalCore in filteredPrimalList)
                {
                    if (!primalCore.primalCoreBase.name.EndsWith("I")
                        && !primalCore.primalCoreBase.name.EndsWith("V")
                        && !primalCore.primalCoreBase.name.EndsWith("X"))
                    {
                        filteredList.Add(primalCore);
                    }
                }
            }
            else
            {
                foreach (var primalCore in filteredPrimalList)
                {
                    if (primalCore.primalCoreBase.name.EndsWith(" " + filterText))
                    {
                        filteredList.Add(primalCore);
                    }
                }
            }

            filteredPrimalList = filteredList;
        }
    }

    public void FilterListByGrade()
    {
        var filteredList = new List<PrimalCoreObj>();
        var filterGrade = AxieDatabaseHelper.GetPrimalGradeFilterValue(filterGradeIndex);
        // Index 0 leaves the list unchanged; otherwise only cores whose grade equals the filter's
        // value remain.
        if (filterGradeIndex > 0)
        {
            foreach (var primalCore in filteredPrimalList)
            {
                if (primalCore.grade == filterGrade)
                {
                    filteredList.Add(primalCore);
                }
            }

            filteredPrimalList = filteredList;
        }
    }

    public void ForceContentCalculate()
    {
        // Disables the layout group while canvases update, applies the size fitter's and then the
        // group's horizontal layout by hand, then turns the group back on.
        layoutGroup.enabled = false;
        Canvas.ForceUpdateCanvases();
        contentSizeFitter.SetLayoutHorizontal();
        layoutGroup.SetLayoutHorizontal();
        layoutGroup.enabled = true;
    }

    public void DisplayForgeInfoImage()
    {
        infoPanelController.DisplayInfoPanel("PrimalCores.png");
    }

    public void AttemptRemoveEquip()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        confirmationController.GetConfirmation("Unequip this from all Teams?",
            RemoveEquip, null);
    }

    public void RemoveEquip()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (selectedPrimalCoreRef == null || selectedPrimalCoreRef.accountItemObj == null)
        {
            return;
        }

        var removeEquipBusyTarget = LobbyBusyButtonUtility.Prepare(unequipButton);
        if (!lobbyController.TryBeginInlineRequest(PrimalForgeMutationRequestKey, removeEquipBusyTarget))
        {
            return;
        }

        // The item is captured now because the selection may change before the response arrives.
        pendingUnequipItemRef = selectedPrimalCoreRef.accountItemObj;
        APIHelper.RemoveEquip(new GenericItemRequest
        {
            data = new GenericItemRequestData(
                AxieSessionHelper.GetAccountWallet().id,
                pendingUnequipItemRef.id)
        }, CheckRemoveEquipResponseAndRefresh);
    }

    public void CheckRemoveEquipResponseAndRefresh()
    {
        if (APIHelper.instance.removeEquipResponse != null
            && APIHelper.instance.removeEquipResponse.resultCode.Equals("0"))
        {
            var responseData = APIHelper.instance.removeEquipResponse.data;
            // After applying the response, the account items are refetched instead of patched. The
            // forge is rebuilt only in the callback, once the fresh list is in place.
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(responseData);
            LobbyMutationHelper.ApplyItemUnequipped(pendingUnequipItemRef);

            RefreshAccountItemsAfterMutation(LobbyUiScope.Header
                | LobbyUiScope.Team
                | LobbyUiScope.Items, () =>
                {
                    lobbyController.MarkDirty(LobbyUiScope.Forge);
                    if (responseData != null && responseData.obtainedItems != null
                        && responseData.obtainedItems.Count > 0)
                    {
                        // The first returned item becomes sticky; if none is returned, the forge
                        // rebuild uses whatever sticky item was already set.
                        upgradedAccountItemRef = responseData.obtainedItems[0];
                    }
                    InitializeForge();

                    obtainedController.SetObtainedList(responseData);
                    obtainedController.SetTitle("REMOVED FROM TEAMS");
                    obtainedController.DisplayObtainedPanel();
                    pendingUnequipItemRef = null;
                });
        }
        else
        {
            pendingUnequipItemRef = null;
            lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);
            lobbyController.DisplayErrorPanel(
                APIHelper.instance.removeEquipResponse != null ? APIHelper.instance.removeEquipResponse.resultMessage : "Unequip Failed", false);
        }
    }

    /// <summary>
    /// Fetches the account items and hands the result to CheckRefreshAccountItemsAfterMutation,
    /// which releases the mutation key and then runs onComplete.
    /// </summary>
    private void RefreshAccountItemsAfterMutation(
        LobbyUiScope scope,
        Action onComplete)
    {
        APIHelper.GetAccountItems(
            AxieSessionHelper.GetAccountWallet().id,
            () => CheckRefreshAccountItemsAfterMutation(scope, onComplete));
    }

    private void CheckRefreshAccountItemsAfterMutation(
        LobbyUiScope scope,
        Action onComplete)
    {
        var getAccountItemsWrapper = APIHelper.instance.getAccountItemsResponseWrapper;
        // Both the wrapper code and the inner response code must be "0"; a missing data or list
        // section is stored as an empty item list.
        if (getAccountItemsWrapper != null
            && getAccountItemsWrapper.resultCode == "0"
            && getAccountItemsWrapper.response != null
            && getAccountItemsWrapper.response.resultCode == "0")
        {
            var accountItemList = getAccountItemsWrapper.response.data != null
                ? getAccountItemsWrapper.response.data.listAccountItems
                : null;
            AxieSessionHelper.SetAccountItemsList(
                accountItemList != null && accountItemList.items != null
                    ? accountItemList.items
                    : new List<AccountItemObj>());
            lobbyController.RefreshUi(scope, false);
        }
        else
        {
            // On a failed fetch the scopes and the forge are marked dirty and a silent resync is
            // started instead.
            lobbyController.MarkDirty(scope | LobbyUiScope.Forge);
            lobbyController.RefreshAccountAndSyncLobbySilently();
        }

        // The key is released and onComplete runs whether or not the fetch succeeded.
        lobbyController.EndInlineRequest(PrimalForgeMutationRequestKey);

        if (onComplete != null)
        {
            onComplete();
        }
    }
}
