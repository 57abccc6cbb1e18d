/*
 * Runs the forge screen. It builds a virtualized grid of either the player's filtered crystals or
 * the craftable recipes, and shows the chosen entry's traits, costs and actions in a details
 * panel. It also sends craft, upgrade, salvage and unequip requests. Every mutation is opened and
 * closed with the lobby controller under one shared request key, and each response callback
 * adjusts local session balances, refreshes lobby UI scopes and shows the obtained panel.
 * displayedMetaItems is the one list the grid's bind callbacks read, so it is rebuilt before every
 * SetItemCount call. Bulk salvage and multi-crystal crafting run as a batch that resends the
 * unconfirmed remainder until everything is committed or a response fails.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class ForgeController : MonoBehaviour {

    /// <summary>
    /// Account item ids queued for bulk salvage. The add paths cap it at 99 entries, and being a
    /// set, an id is never counted twice.
    /// </summary>
    private readonly HashSet<string> selectedSalvage = new HashSet<string>();
    public RectTransform bulkToolbar;
    public Button bulkModeButton, selectAllButton, selectNoneButton, salvageSelectedButton;
    public TMP_Text bulkModeLabel, salvageSelectedLabel;
    public TMP_Text crystalQuantityLabel;
    public TMP_Text crystalCraftLabel;
    /// <summary>
    /// bulkSelecting is multi-select mode, reviewing means the grid shows only the queued crystals,
    /// and batchRunning is set while a batch request chain is in flight and blocks every bulk
    /// action.
    /// </summary>
    private bool bulkSelecting, reviewing, batchRunning;
    public bool IsMultiSelecting { get { return bulkSelecting; } }
    /// <summary>
    /// Reports an id as queued only while multi-select is on, so stale set contents never show
    /// outside that mode.
    /// </summary>
    public bool IsQueuedForSalvage(string itemId) { return bulkSelecting && selectedSalvage.Contains(itemId); }
    /// <summary>
    /// Recomputes crystal-recipe costs for the current craftQuantity from selectedMetaBaseRef, so
    /// that field must be set first. The essence kind is found by parsing the recipe type plus
    /// "Essence" as an ItemBaseType, and Enum.Parse throws if no such member exists.
    /// </summary>
    void RefreshCrystalQuantity() {
        MetaBaseObj meta = selectedMetaBaseRef;
        int materialQuantity = AxieSessionHelper.GetAccountItemQuantityByType((ItemBaseType)System.Enum.Parse(typeof(ItemBaseType), meta.type + "Essence"));
        int shard = AxieSessionHelper.GetAccountWallet().shardAmount;
        // Costs are multiplied in long so a large per-craft cost times the quantity cannot
        // overflow int. For example, essenceRequired 30 at quantity 5 shows "have/150".
        long materialCost = (long)meta.essenceRequired * craftQuantity, shardCost = (long)meta.shardRequired * craftQuantity;
        essenceCostText.text = materialQuantity + "/" + materialCost;
        shardCostText.text = shard + "/" + shardCost;
        if (crystalQuantityLabel != null) crystalQuantityLabel.text = craftQuantity.ToString();
        if (crystalCraftLabel != null) crystalCraftLabel.text = "Craft " + craftQuantity;
        // Crafting stays disabled while a batch runs even when balances suffice, so a second batch
        // cannot be started from this button.
        bool canCraft = !batchRunning && materialQuantity >= materialCost && shard >= shardCost;
        craftButtonCanvasGroup.interactable = canCraft;
        craftButtonCanvasGroup.blocksRaycasts = canCraft;
        craftButtonCanvasGroup.alpha = canCraft ? 1f : 0.5f;
    }
    /// <summary>
    /// A crystal is eligible for bulk salvage only if it is a single unit (quantity exactly 1), its
    /// base is salvagable, it is not on sale, not favourited and not equipped in a team. A null
    /// meta or a null account item is rejected, but metaBaseObj is assumed present.
    /// </summary>
    static bool CanBulkSalvage(MetaObj meta) { AccountItemObj item = meta != null ? meta.accountItemObj : null; return item != null && item.quantity == 1 && meta.metaBaseObj.salvagable > 0 && !item.IsOnSale() && !MetaCrystalFavouriteHelper.IsFavourite(item.id) && !AxieSessionHelper.IsMetaCrystalBeingUsed(item.id); }

	public GameObject forgePanel;
	public AxieLobbyController lobbyController;
	public ObtainedController obtainedController;
	public ConfirmationController confirmationController;
	public InfoPanelController infoPanelController;

	public List<MetaForgeNodeController> metaForgeNodeControllers;
    /// <summary>
    /// metaList holds the session crystal list from the last reload. filteredMetaList is the
    /// working list that the filter steps narrow and that select-all walks.
    /// </summary>
    public List<MetaObj> metaList;
    public List<MetaObj> filteredMetaList;
    private readonly List<MetaBaseObj> craftableMetaBaseList = new List<MetaBaseObj>();
    private VirtualizedGridView metaGridView;
    /// <summary>
    /// Backing list for the virtualized grid: one entry per cell, including the empty filler cells
    /// appended at the end.
    /// </summary>
    private readonly List<MetaForgeDisplayItem> displayedMetaItems = new List<MetaForgeDisplayItem>();
    public MetaObj selectedMetaRef;
    /// <summary>
    /// Crystal to reselect and scroll to after the next list reload. It is set after crafting,
    /// upgrading, favouriting or unequipping, and cleared once found.
    /// </summary>
    public AccountItemObj craftedAccountItemRef;
    /// <summary>
    /// Item sent in the last unequip request, kept so the response is applied to that item even if
    /// the selection changes meanwhile.
    /// </summary>
    private AccountItemObj pendingUnequipItemRef;
    /// <summary>
    /// Item sent in the last salvage request, so the response removes that item even if the
    /// selection changes meanwhile.
    /// </summary>
    private AccountItemObj pendingSalvageItemRef;
    /// <summary>
    /// Crystal sent in the last upgrade request, so the response deducts its cost and reselects it
    /// even if the selection changes meanwhile.
    /// </summary>
    private MetaObj pendingUpgradeMetaRef;
    public MetaBaseObj selectedMetaBaseRef;
    /// <summary>
    /// 0 shows the owned-crystal inventory and any other value shows the craftable recipe list.
    /// Index 1 is treated as the craft tab by the guidance lookups.
    /// </summary>
    public int selectedType;

    /// <summary>
    /// Indexes into the filter tables from AxieDatabaseHelper. Index 0 of type and grade means no
    /// filtering.
    /// </summary>
    public int filterEffectIndex = 0;
    public int filterTypeIndex = 0;
    public int filterGradeIndex = 0;

    public GameObject[] filterModeFocusedObjects;
    public GameObject[] filterModeUnfocusedObjects;
    public TextMeshProUGUI effectFilterText;
    public TextMeshProUGUI typeFilterText;
    public GameObject[] gradeSelectedRoots;

    public GameObject filterPanel, metaInventoryPanel, metaDetailsPanel;

    public GameObject forgeMetaListContentRoot;
    public ScrollRect scrollRect;
    public LayoutGroup layoutGroup;
    public ContentSizeFitter contentSizeFitter;

    public LayoutGroup metaLayoutGroup;
    public ContentSizeFitter metaContentSizeFitter;

    public Image metaImage, affinityImage;
    public TextMeshProUGUI metaRankText;
    public TextMeshProUGUI metaNameText;

    /// <summary>
    /// Trait and special rows are addressed by index, so each list must have at least as many
    /// entries as the largest trait or special count a crystal or its next grade can show.
    /// </summary>
    public List<GameObject> traitRoots, traitUpgradeRoots;
    public List<Image> traitBorderImages;
    public List<TextMeshProUGUI> traitTypeTexts, traitValueTexts;

    public List<GameObject> specialRoots, specialUpgradeRoots;
    public List<Image> specialBorderImages;
    public List<TextMeshProUGUI> specialTypeTexts, specialValueTexts;

    /// <summary>
    /// Number of units to craft, kept within MIN_CRAFT_QUANTITY..MAX_CRAFT_QUANTITY by the add and
    /// minus handlers.
    /// </summary>
    public int craftQuantity = 1;
    /// <summary>
    /// Key passed to the lobby controller when every forge mutation begins and ends, so begin and
    /// end calls must use the same string.
    /// </summary>
    private const string ForgeMutationRequestKey = "forge.mutation";

    public GameObject craftButtonRoot;
    public Image essenceImage;
    public TextMeshProUGUI essenceCostText, shardCostText;
    public Button craftButton;
    public CanvasGroup craftButtonCanvasGroup;

    public TextMeshProUGUI itemQuantityText;
    public CanvasGroup addTenQuantityButtonGroup, addQuantityButtonGroup, minusTenQuantityButtonGroup, minusQuantityButtonGroup;

    public GameObject craftEssenceButtonRoot;
    public TextMeshProUGUI fragmentCostText, fragmentShardCostText;
    public Button fragmentCraftButton;
    public CanvasGroup craftEssenceButtonCanvasGroup;
    public GameObject unequipButton, favouriteButtonRoot, starOnRoot, starOffRoot, manageButtonRoot;

    public GameObject upgradeStatsRoot;
    public Image upgradeEssenceImage;
    public TextMeshProUGUI upgradeEssenceCostText, upgradeShardCostText, upgradeSuccessRateText;
    public Button upgradeButton;
    public CanvasGroup upgradeButtonCanvasGroup;
    public GameObject upgradeButtonRoot;
    public Image upgradeOldMetaImage;
    public Image upgradeNewMetaImage;

    public CanvasGroup salvageButtonCanvasGroup;
    public TextMeshProUGUI salvageGainText;
    public Image salvageEssenceImage;

    public GameObject salvageButtonRoot;
    /// <summary>
    /// Per-unit essence recipe costs. RefreshQuantity and CraftMeta multiply them by craftQuantity.
    /// </summary>
    public int fragmentRequiredPerCraft = 10;
    public int shardRequiredPerCraft = 1000;

    /// <summary>
    /// Number of empty filler cells appended after every grid list.
    /// </summary>
    public static int EXTRA_QUANTITY = 40;
    public static int MAX_CRAFT_QUANTITY = 99;
    public static int MIN_CRAFT_QUANTITY = 1;

    /// <summary>
    /// True while a crystal recipe is selected and false for the essence recipe. It picks the cost
    /// path, the busy button and whether crafting becomes a batch.
    /// </summary>
    public bool craftingMeta;
    /// <summary>
    /// Set after a successful craft and consumed once by InitializeForge to decide which tab opens.
    /// </summary>
    public bool postCrafting;
    /// <summary>
    /// One-shot flag: when set, the next InitializeForge keeps the current filter indexes instead
    /// of resetting them to 0.
    /// </summary>
    public bool noRefreshFilter;

    public Color baseColor;
    public Color specialColor;

    public Sprite baseBorder;
    public Sprite specialBorder;

    public GameObject metaNodePrefab;
    public GameObject metaCraftNodePrefab;

    void ClearBulkSelection() {
    // Resets all three bulk flags' related state except batchRunning, which only the batch
    // completion callback clears.
    selectedSalvage.Clear(); bulkSelecting = false; reviewing = false;
    }
    /// <summary>
    /// Shows the bulk toolbar only on the inventory tab. The select-all, select-none and salvage
    /// buttons also need multi-select mode. Returns early if the bulk button is not assigned, so
    /// the other references are only touched when it is.
    /// </summary>
    void UpdateBulkControls(bool inventory) {
    if (bulkModeButton == null) return;
    if (bulkToolbar != null) bulkToolbar.gameObject.SetActive(inventory);
    bulkModeButton.gameObject.SetActive(inventory);
    bulkModeLabel.text = bulkSelecting ? "Cancel" : "Multi-Select";
    foreach (Button b in new Button[] { selectAllButton, selectNoneButton, salvageSelectedButton })
    b.gameObject.SetActive(inventory && bulkSelecting);
    // Before review the label reads "Review (n/99)" and during review "Salvage (n/99)", matching
    // the two-step flow in ReviewSalvage.
    salvageSelectedLabel.text = (reviewing ? "Salvage (" : "Review (") +
    selectedSalvage.Count + "/99)";
    salvageSelectedButton.interactable = selectedSalvage.Count > 0 && !batchRunning;
    }
    public void ToggleBulkMode() {
    if (batchRunning) return;
    // Leaving multi-select drops the whole queue. Either way the inventory list is rebuilt and the
    // selection cleared so cells redraw their check state.
    if (bulkSelecting) ClearBulkSelection(); else bulkSelecting = true;
    FilterMetaInventoryList(); DeselectAllNodes();
    }
    /// <summary>
    /// Returns true when multi-select consumed the tap, so the caller skips its normal selection. A
    /// tap on a crystal that is not already open in the details panel only opens it; a second tap
    /// on the same open, eligible crystal toggles it in the queue.
    /// </summary>
    public bool ToggleBulkCrystal(MetaObj meta) {
    if (!bulkSelecting) return false;
    if (batchRunning || meta?.accountItemObj == null) return true;
    string id = meta.accountItemObj.id;
    if (metaDetailsPanel.activeSelf && selectedMetaRef?.accountItemObj?.id == id && CanBulkSalvage(meta)) {
    // Remove doubles as the toggle test: if the id was absent it is added, but only while the
    // queue holds fewer than 99.
    if (!selectedSalvage.Remove(id) && selectedSalvage.Count < 99) selectedSalvage.Add(id);
    // In review mode a removed crystal must vanish from the grid, so the list is rebuilt, which
    // also leaves review mode.
    if (reviewing) FilterMetaInventoryList(); UpdateBulkControls(true);
    }
    SelectMeta(meta); return true;
    }
    public void SelectAllFiltered() {
    if (batchRunning) return;
    // Leaving review first rebuilds filteredMetaList from the current filters, so select-all works
    // on the filtered inventory rather than on the review subset.
    if (reviewing) FilterMetaInventoryList();
    foreach (MetaObj meta in filteredMetaList) {
    // Stops at 99 queued ids. Ids already in the set do not count twice.
    if (selectedSalvage.Count >= 99) break;
    if (CanBulkSalvage(meta)) selectedSalvage.Add(meta.accountItemObj.id);
    }
    UpdateBulkControls(true); RefreshVisibleMetaNodes();
    }
    public void SelectNone() { if (batchRunning) return; selectedSalvage.Clear(); reviewing = false; FilterMetaInventoryList(); UpdateBulkControls(true); RefreshVisibleMetaNodes(); }
    /// <summary>
    /// Two-step action. The first call switches the grid to show only the queued crystals that are
    /// still eligible; a second call while reviewing asks for confirmation and starts the salvage
    /// batch. Cancelling the confirmation rebuilds the inventory list, which ends review.
    /// </summary>
    public void ReviewSalvage() {
    if (batchRunning || selectedSalvage.Count == 0) return;
    // Eligibility is rechecked against the live session list, and the queue is narrowed to what
    // passed, so crystals favourited, equipped or removed since queuing are dropped.
    var items = AxieSessionHelper.GetMetaList().Where(m => CanBulkSalvage(m) && selectedSalvage.Contains(m.accountItemObj.id)).ToList();
    selectedSalvage.IntersectWith(items.Select(m => m.accountItemObj.id));
    UpdateBulkControls(true);
    if (items.Count == 0) return;
    displayedMetaItems.Clear();
    foreach (MetaObj meta in items) displayedMetaItems.Add(new MetaForgeDisplayItem { Meta = meta });
    // The review grid gets no filler cells, so the item count is exactly the number of queued
    // crystals.
    GetMetaGridView().SetItemCount(items.Count, true);
    if (!reviewing) { reviewing = true; DeselectAllNodes(); UpdateBulkControls(true); return; }
    // Groups the salvage returns by crystal type for the prompt. For example, two Fire crystals
    // returning 5 and 3 and one Water returning 4 give "8 Fire Essence, 4 Water Essence", ordered
    // by first appearance.
    var rewards = items.GroupBy(m => m.metaBaseObj.type).Select(g => g.Sum(m => m.metaBaseObj.salvageReturn) + " " + g.Key + " Essence");
    confirmationController.GetConfirmation("Salvage " + items.Count + " crystals for " + string.Join(", ", rewards) + "?", () => { BeginMetaBatch(false); }, FilterMetaInventoryList);
    }
    /// <summary>
    /// Builds one batch request. Crafting sends the recipe's item base id and craftQuantity;
    /// salvage sends a copy of the queued ids. Totals outside 1..99 are dropped without a request,
    /// and nothing runs if the lobby controller refuses to open the blocking request.
    /// </summary>
    void BeginMetaBatch(bool craft) {
    if (batchRunning) return;
    var data = new BatchData { accountWalletId = AxieSessionHelper.GetAccountWallet().id };
    if (craft) { data.itemBaseId = AxieDatabaseHelper.GetItemBaseByName(selectedMetaBaseRef.name).id; data.quantity = craftQuantity; }
    else data.accountItemIds = selectedSalvage.ToList();
    int total = craft ? data.quantity : data.accountItemIds.Count;
    if (total < 1 || total > 99) return;
    if (!lobbyController.BeginBlockingRequest(ForgeMutationRequestKey, null, true, true)) return;
    batchRunning = true;
    // Accumulates what every committed chunk returned, so the final obtained panel covers the
    // whole batch.
    var rewards = new GenericItemResponseData { obtainedItems = new List<AccountItemObj>() };
    SubmitMetaGroup(data, craft, total, 0, rewards);
    }
    /// <summary>
    /// Sends the remaining work and handles a partial commit. The server reports committedCount,
    /// and the reply is accepted only if the result code is "0", at least one and at most the
    /// remaining count were committed, and an obtained list exists. For example, total 10 with 4
    /// committed leaves 6, which are resent with done at 4.
    /// </summary>
    void SubmitMetaGroup(BatchData data, bool craft, int total, int done, GenericItemResponseData rewards) {
    APIHelper.SendLobbyRequestOnce<GenericItemResponse>(craft ? "craft-meta-batch" : "salvage-meta-batch", new BatchEnvelope { data = data }, response => {
    GenericItemResponseData responseData = response != null ? response.data : null;
    int committed = responseData != null ? responseData.committedCount : 0;
    bool confirmed = response?.resultCode == "0" && committed > 0 && committed <= total - done && responseData.obtainedItems != null;
    // For salvage the server must also echo exactly the first committed ids in request order, so
    // the local list can be trimmed from the front without losing track of which crystals were
    // consumed.
    if (confirmed && !craft) confirmed = responseData.consumedItemIds != null && responseData.consumedItemIds.SequenceEqual(data.accountItemIds.Take(committed));
    if (confirmed) {
    foreach (AccountItemObj item in responseData.obtainedItems) {
    // Salvage rewards that share an item id are merged by adding quantities. Crafted items are
    // always appended as separate entries.
    AccountItemObj existing = craft ? null : rewards.obtainedItems.Find(i => i.id == item.id);
    if (existing == null) rewards.obtainedItems.Add(item); else existing.quantity += item.quantity;
    }
    done += committed;
    // Trims the request to the uncommitted remainder before the recursive resend.
    if (craft) data.quantity -= committed; else data.accountItemIds.RemoveRange(0, committed);
    if (done < total) { SubmitMetaGroup(data, craft, total, done, rewards); return; }
    }
    string message = response?.resultMessage ?? "Connection interrupted. Refreshing inventory.";
    // Runs on completion and on any failure alike. After the account refresh it clears the batch
    // flag and the request, drops bulk state and rebuilds the lists. Items obtained from chunks
    // confirmed before a failure are still shown, with an error reporting how many of the total
    // were confirmed.
    lobbyController.RefreshAccountAfterMorphExtraction(() => {
        batchRunning = false; lobbyController.EndRequest(ForgeMutationRequestKey, confirmed); ClearBulkSelection();
        ReloadAllMetaList(); lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Forge, false);
        if (done > 0) { obtainedController.SetObtainedList(rewards); obtainedController.SetTitle((craft ? "CRAFTED " : "SALVAGED ") + done + " / " + total); obtainedController.DisplayObtainedPanel(); }
        if (!confirmed) lobbyController.DisplayErrorPanel(done + " of " + total + " confirmed. " + message, false);
    });
    });
    }
    public void DisplayForgePanel() {
    MasterAudio.PlaySoundAndForget("ButtonClick");
    // Forge content marked dirty by other screens is rebuilt before the panel is shown.
    if (lobbyController.HasDirtyScope(LobbyUiScope.Forge)) lobbyController.RefreshUi(LobbyUiScope.Forge, true);
    LobbyUiTransitionUtility.Show(forgePanel);
    if (metaGridView != null) metaGridView.RefreshVisibleCells();
    }

    public void CloseForgePanel() {
    MasterAudio.PlaySoundAndForget("ButtonClick");
    HideForgePanel();
    }

    /// <summary>
    /// Switching tabs clears multi-select and both selections, then redraws tabs, filter text and
    /// grade marker before rebuilding the grid for the new tab.
    /// </summary>
    public void SelectModeType(int selectedTypeIndex) {
    ClearBulkSelection();

    selectedType = selectedTypeIndex;
    selectedMetaRef = null;
    selectedMetaBaseRef = null;

    DeselectAllNodes();

    RefreshModeTab();
    RefreshFilterText();
    RefreshGradeSelection();
    FilterDisplayMetaList();
    }

    public void HideForgePanel() {
    // Leaving the screen turns multi-select off, unless a batch is running, in which case
    // ToggleBulkMode returns without change.
    if (bulkSelecting) ToggleBulkMode();
    LobbyUiTransitionUtility.Hide(forgePanel);
    }

    /// <summary>
    /// Chooses the opening tab. After a crystal craft it opens the inventory so the new crystal can
    /// be reselected; after an essence craft it keeps the current tab. Otherwise it opens the
    /// inventory when the player owns crystals, and the craft tab when they own none. Filters reset
    /// unless noRefreshFilter was set.
    /// </summary>
    public void InitializeForge() {
    int metaListCount = AxieSessionHelper.GetMetaList().Count;

    if (postCrafting) {
    postCrafting = false;

    if (craftingMeta) {
    selectedType = 0;
    }
    } else {
    if (metaListCount > 0) {
    selectedType = 0;
    } else {
    selectedType = 1;
    }
    }

    if (!noRefreshFilter) {
    filterEffectIndex = 0;
    filterTypeIndex = 0;
    filterGradeIndex = 0;
    }

    noRefreshFilter = false;

    RefreshModeTab();
    RefreshFilterText();
    RefreshGradeSelection();

    ReloadAllMetaList();
    }

    /// <summary>
    /// Empties the grid and drops both selections. The node controller list is replaced because
    /// cells are rebound on the next SetItemCount.
    /// </summary>
    public void RemoveAllNodes() {
    GetMetaGridView().ClearItems(false);
    displayedMetaItems.Clear();
    selectedMetaRef = null;
    selectedMetaBaseRef = null;
    metaForgeNodeControllers = new List<MetaForgeNodeController>();
    metaDetailsPanel.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the recipe list and crystal list from session data, redraws the current tab, then
    /// reselects the sticky crystal if it is still listed.
    /// </summary>
    public void ReloadAllMetaList() {
    AccountItemObj stickyAccountItem = craftedAccountItemRef;

    RemoveAllNodes();

    craftableMetaBaseList.Clear();
    craftableMetaBaseList.AddRange(AxieDatabaseHelper.GetCraftableMetaBaseList());

    metaList = AxieSessionHelper.GetMetaList();

    FilterDisplayMetaList();

    SelectStickyMeta(stickyAccountItem);
    }

    public void ChangeScrollRectHeight(float height) {
    RectTransform rt = (scrollRect.GetComponent(typeof(RectTransform)) as RectTransform);
    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    /// <summary>
    /// Rebuilds the inventory grid. It starts from the full session list, applies the effect, type
    /// and grade filters in that order, sorts for display, skips null entries and appends the
    /// filler cells. The scroll area is 800 tall minus the toolbar height and a 10 gap when the
    /// toolbar exists.
    /// </summary>
    public void FilterMetaInventoryList() {
    reviewing = false;
    UpdateBulkControls(true);
    ChangeScrollRectHeight(bulkToolbar != null ? 800f - bulkToolbar.rect.height - 10f : 800f);
    filterPanel.SetActive(true);
    filteredMetaList = AxieSessionHelper.GetMetaList();

    FilterMetaList();
    filteredMetaList = MetaCrystalFavouriteHelper.SortForUi(filteredMetaList);

    displayedMetaItems.Clear();
    for (int i = 0; i < filteredMetaList.Count; i++) {
    if (filteredMetaList[i] == null) {
    continue;
    }

    displayedMetaItems.Add(new MetaForgeDisplayItem { Meta = filteredMetaList[i] });
    }

    AddEmptyMetaCells();
    GetMetaGridView().SetItemCount(displayedMetaItems.Count, true);
    }

    /// <summary>
    /// Rebuilds the craft grid from the recipe list. The bulk controls and filter panel are hidden,
    /// since filters apply only to owned crystals.
    /// </summary>
    public void FilterCraftableMetaList() {
    UpdateBulkControls(false);
    ChangeScrollRectHeight(1100);
    filterPanel.SetActive(false);

    displayedMetaItems.Clear();
    for (int i = 0; i < craftableMetaBaseList.Count; i++) {
    if (craftableMetaBaseList[i] == null) {
    continue;
    }

    displayedMetaItems.Add(new MetaForgeDisplayItem { IsCraft = true, MetaBase = craftableMetaBaseList[i] });
    }

    AddEmptyMetaCells();
    GetMetaGridView().SetItemCount(displayedMetaItems.Count, true);
    }

    public void DeselectAllNodes() {
    selectedMetaRef = null;
    selectedMetaBaseRef = null;
    RefreshVisibleMetaNodes();

    HideDetails();
    }

    public void ForceScrollRectMax() {
    GetMetaGridView().ScrollToStart();
    }

    /// <summary>
    /// Finds or adds the grid component lazily and passes it the bind, prefab and clear callbacks
    /// on every call, so all grid use goes through this method.
    /// </summary>
    VirtualizedGridView GetMetaGridView() {
    if (metaGridView == null) {
    metaGridView = forgeMetaListContentRoot.GetComponent<VirtualizedGridView>();
    if (metaGridView == null) {
    metaGridView = forgeMetaListContentRoot.AddComponent<VirtualizedGridView>();
    }
    }

    metaGridView.Initialize(scrollRect, forgeMetaListContentRoot, metaNodePrefab, BindMetaCell, GetMetaCellPrefab, ClearMetaCell);
    return metaGridView;
    }

    /// <summary>
    /// Recipe entries use the craft prefab. Crystals, filler cells and out-of-range indexes use the
    /// regular node prefab.
    /// </summary>
    GameObject GetMetaCellPrefab(int index) {
    MetaForgeDisplayItem item = index >= 0 && index < displayedMetaItems.Count ? displayedMetaItems[index] : null;
    return item != null && item.IsCraft ? metaCraftNodePrefab : metaNodePrefab;
    }

    /// <summary>
    /// Binds a pooled cell to the entry at index, treating a missing entry as empty. Each cell's
    /// controller is recorded once in metaForgeNodeControllers, so FindNode searches the pooled
    /// cells rather than one node per crystal.
    /// </summary>
    void BindMetaCell(GameObject cell, int index) {
    MetaForgeNodeController nodeController = cell.GetComponent<MetaForgeNodeController>();
    MetaForgeDisplayItem item = index >= 0 && index < displayedMetaItems.Count ? displayedMetaItems[index] : null;

    if (item == null || item.IsEmpty) {
    nodeController.SetEmpty(this);
    } else if (item.IsCraft) {
    nodeController.SetCraftMeta(this, item.MetaBase);
    } else {
    nodeController.SetMeta(this, item.Meta);
    }

    if (!metaForgeNodeControllers.Contains(nodeController)) {
    metaForgeNodeControllers.Add(nodeController);
    }
    }

    void ClearMetaCell(GameObject cell) {
    cell.GetComponent<MetaForgeNodeController>().SetEmpty(this);
    }

    void RefreshVisibleMetaNodes() {
    if (metaGridView != null) {
    metaGridView.RefreshAllVisibleCells();
    }
    }

    void AddEmptyMetaCells() {
    for (int i = 0; i < EXTRA_QUANTITY; i++) {
    displayedMetaItems.Add(new MetaForgeDisplayItem { IsEmpty = true });
    }
    }

    /// <summary>
    /// Finds the sticky crystal by account item id among the displayed entries. On a match it
    /// clears the sticky reference, scrolls there and selects it; if nothing matches, the reference
    /// is kept for a later reload.
    /// </summary>
    void SelectStickyMeta(AccountItemObj stickyAccountItem) {
    if (stickyAccountItem == null) {
    return;
    }

    for (int i = 0; i < displayedMetaItems.Count; i++) {
    MetaForgeDisplayItem item = displayedMetaItems[i];
    if (item == null || item.Meta == null || item.Meta.accountItemObj == null) {
    continue;
    }

    if (item.Meta.accountItemObj.id.Equals(stickyAccountItem.id)) {
    craftedAccountItemRef = null;
    GetMetaGridView().ScrollToIndex(i);
    SelectMeta(item.Meta);
    return;
    }
    }
    }

    /// <summary>
    /// Points at the craft tab's focused object when that tab is active and the unfocused one
    /// otherwise, falling back to the other array when the preferred entry is missing.
    /// </summary>
    public RectTransform GetGuidanceCraftTabTarget() {
    GameObject target = GetModeFilterObject(1, selectedType == 1);
    if (target == null) {
    target = GetModeFilterObject(1, !(selectedType == 1));
    }

    return GetRect(target);
    }

    public bool IsGuidanceCraftTabSelected() {
    return selectedType == 1;
    }

    public RectTransform GetGuidanceCraftableMetaTarget() {
    return GetGuidanceCraftableMetaTarget(null);
    }

    public RectTransform GetGuidanceCraftableMetaTargetForFirstTeamAxie() {
    Axie teamAxie = MetaHelper.GetFirstAxieInGuidanceTeam();
    string metaType = MetaHelper.GetMetaTypeForAxie(teamAxie);
    if (string.IsNullOrEmpty(metaType)) {
    return null;
    }

    return GetGuidanceCraftableMetaTarget(metaType);
    }

    /// <summary>
    /// Gives guidance a cell to highlight: the first craftable non-Essence recipe, optionally
    /// limited to one crystal type. Returns null off the craft tab.
    /// </summary>
    RectTransform GetGuidanceCraftableMetaTarget(string targetMetaType) {
    if (selectedType != 1) {
    return null;
    }

    int displayIndex = -1;
    MetaBaseObj targetMetaBase = null;
    for (int i = 0; i < displayedMetaItems.Count; i++) {
    MetaForgeDisplayItem item = displayedMetaItems[i];
    if (item == null || !item.IsCraft || item.MetaBase == null || string.Equals(item.MetaBase.type, "Essence")) {
    continue;
    }

    if (!string.IsNullOrEmpty(targetMetaType) && !MetaHelper.IsMetaBaseType(item.MetaBase, targetMetaType)) {
    continue;
    }

    displayIndex = i;
    targetMetaBase = item.MetaBase;
    break;
    }

    if (displayIndex < 0 || targetMetaBase == null) {
    return null;
    }

    // Scrolls first so the target cell is bound, then scans only the visible cells for one at the
    // same index whose recipe name matches. Null is returned if no bound cell qualifies.
    GetMetaGridView().ScrollToIndex(displayIndex);

    MetaForgeNodeController targetNode = null;
    GetMetaGridView().ForEachVisibleCell((cell, visibleIndex) => {
    if (visibleIndex != displayIndex || targetNode != null) {
    return;
    }

    MetaForgeNodeController nodeController = cell.GetComponent<MetaForgeNodeController>();
    if (nodeController != null && nodeController.metaBaseObj != null && string.Equals(nodeController.metaBaseObj.name, targetMetaBase.name)) {
    targetNode = nodeController;
    }
    });

    if (targetNode == null) {
    return null;
    }

    // Prefers the node's meta group when it is active, so the highlight frames the crystal art
    // rather than the whole cell.
    if (targetNode.metaGroup != null && targetNode.metaGroup.gameObject.activeInHierarchy) {
    return targetNode.metaGroup.GetComponent<RectTransform>();
    }

    return targetNode.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Prefers the canvas group object, then the button, then the root, taking the first one active
    /// in the hierarchy.
    /// </summary>
    public RectTransform GetGuidanceCraftButtonTarget() {
    if (craftButtonCanvasGroup != null && craftButtonCanvasGroup.gameObject.activeInHierarchy) {
    return craftButtonCanvasGroup.GetComponent<RectTransform>();
    }

    if (craftButton != null && craftButton.gameObject.activeInHierarchy) {
    return craftButton.GetComponent<RectTransform>();
    }

    return GetRect(craftButtonRoot);
    }

    GameObject GetModeFilterObject(int index, bool focused) {
    GameObject[] objects = focused ? filterModeFocusedObjects : filterModeUnfocusedObjects;
    if (objects == null || index < 0 || index >= objects.Length) {
    return null;
    }

    return objects[index];
    }

    RectTransform GetRect(GameObject target) {
    return target != null ? target.GetComponent<RectTransform>() : null;
    }

    /// <summary>
    /// Sets the action area for an owned crystal. In multi-select mode every action control is
    /// hidden. The equipped check reads selectedMetaRef, so SelectMeta assigns it before calling
    /// this.
    /// </summary>
    public void RefreshButton(MetaObj meta) {
    if (bulkSelecting) {
    manageButtonRoot.SetActive(false); upgradeButtonRoot.SetActive(false);
    upgradeStatsRoot.SetActive(false); salvageButtonRoot.SetActive(false); unequipButton.SetActive(false);
    craftButtonRoot.SetActive(false); craftEssenceButtonRoot.SetActive(false); return;
    }
    MetaBaseObj meta_obj = meta.metaBaseObj;
    string metaResource = meta_obj.type + "Essence";
    ItemBaseType itemBaseType = (ItemBaseType)System.Enum.Parse(typeof(ItemBaseType), metaResource);
    ItemBaseObj essenceItemBaseObj = AxieDatabaseHelper.GetItemBaseByType(itemBaseType.ToString());

    if (meta_obj.upgradable >= 1) {
    int accountItemQuantity = AxieSessionHelper.GetAccountItemQuantityByType(itemBaseType);
    int shardAmount = AxieSessionHelper.GetAccountWallet().shardAmount;

    upgradeEssenceImage.sprite = ResourceHelper.LoadItemSprite(essenceItemBaseObj.imageUrl);
    upgradeEssenceCostText.text = accountItemQuantity + "/" + meta_obj.upgradeEssenceRequired;
    upgradeShardCostText.text = shardAmount + "/" + meta_obj.upgradeShardRequired;
    // The rate is formatted as a whole percentage, for example 0.75 becomes "75% Success".
    upgradeSuccessRateText.text = string.Format("{0:0%}", meta_obj.upgradeRate) + " Success";

    // The next-grade base supplies the preview image, so an upgradable crystal needs a base at
    // grade plus one.
    MetaBaseObj new_meta_obj = AxieDatabaseHelper.GetMetaBaseByTypeAndGrade(meta_obj.type, meta_obj.grade + 1);

    upgradeOldMetaImage.sprite = ResourceHelper.LoadMetaSprite(meta_obj.name);
    upgradeNewMetaImage.sprite = ResourceHelper.LoadMetaSprite(new_meta_obj.name);

    SetUpgradeButtonState(accountItemQuantity >= meta_obj.upgradeEssenceRequired && shardAmount >= meta_obj.upgradeShardRequired);

    upgradeButtonRoot.SetActive(true);
    upgradeStatsRoot.SetActive(true);
    } else {
    upgradeStatsRoot.SetActive(false);
    upgradeButtonRoot.SetActive(false);
    }

    if (meta_obj.salvagable >= 1) {
    salvageEssenceImage.sprite = ResourceHelper.LoadItemSprite(essenceItemBaseObj.imageUrl);
    salvageGainText.text = "+" + meta_obj.salvageReturn;

    // An equipped crystal shows the unequip button and its salvage button is dimmed and
    // non-interactive until it is removed from teams.
    if (AxieSessionHelper.IsMetaCrystalBeingUsed(selectedMetaRef.accountItemObj.id)) {
    unequipButton.SetActive(true);
    salvageButtonCanvasGroup.alpha = 0.5f;
    salvageButtonCanvasGroup.interactable = false;
    } else {
    unequipButton.SetActive(false);
    salvageButtonCanvasGroup.alpha = 1f;
    salvageButtonCanvasGroup.interactable = true;
    }

    salvageButtonRoot.SetActive(true);
    } else {
    // Unequip is also offered on crystals that cannot be salvaged.
    if (AxieSessionHelper.IsMetaCrystalBeingUsed(selectedMetaRef.accountItemObj.id)) {
    unequipButton.SetActive(true);
    } else {
    unequipButton.SetActive(false);
    }

    salvageButtonRoot.SetActive(false);
    }

    // The manage area appears only if at least one of upgrade or salvage applies.
    if (meta_obj.salvagable >= 1 || meta_obj.upgradable >= 1) {
    manageButtonRoot.SetActive(true);
    } else {
    manageButtonRoot.SetActive(false);
    }

    craftButtonRoot.SetActive(false);
    craftEssenceButtonRoot.SetActive(false);
    }

    /// <summary>
    /// The favourite control is hidden in multi-select mode and whenever no crystal with an id is
    /// selected. Neither star shows then.
    /// </summary>
    public void RefreshFavouriteButton() {
    bool hasMeta = !bulkSelecting && selectedMetaRef != null && selectedMetaRef.accountItemObj != null && !string.IsNullOrEmpty(selectedMetaRef.accountItemObj.id);

    if (favouriteButtonRoot != null) {
    favouriteButtonRoot.SetActive(hasMeta);
    }

    bool isFavourite = hasMeta && MetaCrystalFavouriteHelper.IsFavourite(selectedMetaRef.accountItemObj.id);
    if (starOnRoot != null) {
    starOnRoot.SetActive(isFavourite);
    }
    if (starOffRoot != null) {
    starOffRoot.SetActive(hasMeta && !isFavourite);
    }
    }

    void DisplayFavouriteLimitReachedMessage() {
    lobbyController.DisplayMessagePanel("Unavailable", "You can only favourite up to " + MetaCrystalFavouriteHelper.GetMaxFavouriteCount() + " meta crystals.");
    }

    public void ToggleFavouriteSelectedMeta() {
    MasterAudio.PlaySoundAndForget("ButtonClick");

    if (selectedMetaRef == null || selectedMetaRef.accountItemObj == null || string.IsNullOrEmpty(selectedMetaRef.accountItemObj.id)) {
    return;
    }

    string itemId = selectedMetaRef.accountItemObj.id;
    // Flips the current state. A refusal from the helper is reported as the favourite limit.
    bool favourite = !MetaCrystalFavouriteHelper.IsFavourite(itemId);
    if (!MetaCrystalFavouriteHelper.TrySetFavourite(itemId, favourite, AxieSessionHelper.GetMetaList())) {
    DisplayFavouriteLimitReachedMessage();
    RefreshFavouriteButton();
    return;
    }

    RefreshFavouriteButton();
    // Favouriting reorders the sorted list, so the crystal is made sticky and reselected after the
    // reload.
    craftedAccountItemRef = selectedMetaRef.accountItemObj;
    ReloadAllMetaList();
    }

    /// <summary>
    /// Sets the action area for a recipe. The Essence recipe uses the fragment cost path. A crystal
    /// recipe first shows single-unit costs, then RefreshCrystalQuantity rewrites them for
    /// craftQuantity, which needs selectedMetaBaseRef already set.
    /// </summary>
    public void RefreshButton(MetaBaseObj meta) {
    if (meta.type.Equals("Essence")) {
    craftingMeta = false;
    SetFragmentCost(meta);
    RefreshQuantity();
    craftingMeta = false;
    } else {
    int essenceAmount = meta.essenceRequired;
    int shardAmount = meta.shardRequired;

    string metaResource = meta.type + "Essence";
    ItemBaseType itemBaseType = (ItemBaseType)System.Enum.Parse(typeof(ItemBaseType), metaResource);
    ItemBaseObj itemBaseObj = AxieDatabaseHelper.GetItemBaseByType(itemBaseType.ToString());

    int accountItemQuantity = AxieSessionHelper.GetAccountItemQuantityByType(itemBaseType);
    int accountItemQuantityShard = AxieSessionHelper.GetAccountWallet().shardAmount;

    essenceImage.sprite = ResourceHelper.LoadItemSprite(itemBaseObj.imageUrl);
    essenceCostText.text = accountItemQuantity + "/" + essenceAmount;
    shardCostText.text = accountItemQuantityShard + "/" + shardAmount;

    if (accountItemQuantity >= essenceAmount && accountItemQuantityShard >= shardAmount) {
    craftButtonCanvasGroup.interactable = true;
    craftButtonCanvasGroup.blocksRaycasts = true;
    craftButtonCanvasGroup.alpha = 1f;
    } else {
    craftButtonCanvasGroup.interactable = false;
    craftButtonCanvasGroup.blocksRaycasts = false;
    craftButtonCanvasGroup.alpha = 0.5f;
    }

    craftButtonRoot.SetActive(true);

    craftEssenceButtonRoot.SetActive(false);

    manageButtonRoot.SetActive(false);

    craftingMeta = true;
    RefreshCrystalQuantity();
    }
    }

    /// <summary>
    /// Runs the essence cost and stepper refresh, then shows only the essence craft button.
    /// </summary>
    public void SetFragmentCost(MetaBaseObj meta) {
    RefreshQuantity();

    craftEssenceButtonRoot.SetActive(true);

    craftButtonRoot.SetActive(false);

    manageButtonRoot.SetActive(false);
    }

    /// <summary>
    /// Crystal recipes delegate to RefreshCrystalQuantity and return before the stepper buttons and
    /// itemQuantityText are touched. The essence path costs fragmentRequiredPerCraft and
    /// shardRequiredPerCraft per unit; with the defaults, quantity 3 needs 30 fragments and 3000
    /// shards.
    /// </summary>
    public void RefreshQuantity() {
    if (craftingMeta && selectedMetaBaseRef != null) {
    RefreshCrystalQuantity();
    return;
    }

    int fragmentAmount = fragmentRequiredPerCraft * craftQuantity;
    int shardAmount = shardRequiredPerCraft * craftQuantity;

    int accountItemQuantity = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.MetaFragment);
    int accountItemQuantityShard = AxieSessionHelper.GetAccountWallet().shardAmount;


    itemQuantityText.text = craftQuantity.ToString();
    fragmentCostText.text = accountItemQuantity + "/" + fragmentAmount;
    fragmentShardCostText.text = accountItemQuantityShard + "/" + shardAmount;

    if (accountItemQuantity >= fragmentAmount && accountItemQuantityShard >= shardAmount) {
    craftEssenceButtonCanvasGroup.interactable = true;
    craftEssenceButtonCanvasGroup.blocksRaycasts = true;
    craftEssenceButtonCanvasGroup.alpha = 1f;
    } else {
    craftEssenceButtonCanvasGroup.interactable = false;
    craftEssenceButtonCanvasGroup.blocksRaycasts = false;
    craftEssenceButtonCanvasGroup.alpha = 0.5f;
    }

    // At the maximum both add buttons dim. At the minimum both minus buttons dim. Between the
    // bounds all four stay active.
    if (craftQuantity >= MAX_CRAFT_QUANTITY) {
    addQuantityButtonGroup.alpha = 0.5f;
    addQuantityButtonGroup.interactable = false;

    addTenQuantityButtonGroup.alpha = 0.5f;
    addTenQuantityButtonGroup.interactable = false;

    if (craftQuantity <= MIN_CRAFT_QUANTITY) {
    minusQuantityButtonGroup.alpha = 0.5f;
    minusQuantityButtonGroup.interactable = false;

    minusTenQuantityButtonGroup.alpha = 0.5f;
    minusTenQuantityButtonGroup.interactable = false;
    } else {
    minusQuantityButtonGroup.alpha = 1f;
    minusQuantityButtonGroup.interactable = true;

    minusTenQuantityButtonGroup.alpha = 1f;
    minusTenQuantityButtonGroup.interactable = true;
    }
    } else {
    if (craftQuantity <= MIN_CRAFT_QUANTITY) {
    addQuantityButtonGroup.alpha = 1f;
    addQuantityButtonGroup.interactable = true;

    addTenQuantityButtonGroup.alpha = 1f;
    addTenQuantityButtonGroup.interactable = true;

    minusQuantityButtonGroup.alpha = 0.5f;
    minusQuantityButtonGroup.interactable = false;

    minusTenQuantityButtonGroup.alpha = 0.5f;
    minusTenQuantityButtonGroup.interactable = false;
    } else {
    addQuantityButtonGroup.alpha = 1f;
    addQuantityButtonGroup.interactable = true;

    addTenQuantityButtonGroup.alpha = 1f;
    addTenQuantityButtonGroup.interactable = true;

    minusQuantityButtonGroup.alpha = 1f;
    minusQuantityButtonGroup.interactable = true;

    minusTenQuantityButtonGroup.alpha = 1f;
    minusTenQuantityButtonGroup.interactable = true;
    }
    }
    }

    /// <summary>
    /// Assumes both tab arrays have the same length. Only the tab at selectedType shows its focused
    /// object.
    /// </summary>
    public void RefreshModeTab() {
    for (int i = 0; i < filterModeFocusedObjects.Length; i++) {
    if (i == selectedType) {
    filterModeFocusedObjects[i].SetActive(true);
    filterModeUnfocusedObjects[i].SetActive(false);
    } else {
    filterModeFocusedObjects[i].SetActive(false);
    filterModeUnfocusedObjects[i].SetActive(true);
    }
    }
    }

    /// <summary>
    /// A crystal recipe with quantity above 1 goes through the batch path. Essence crafts and
    /// single crystals use one request carrying craftQuantity, with the matching craft button shown
    /// as busy.
    /// </summary>
    public void CraftMeta() {
    if (craftingMeta && craftQuantity > 1) { BeginMetaBatch(true); return; }
    ItemBaseObj itemBaseObj = AxieDatabaseHelper.GetItemBaseByName(selectedMetaBaseRef.name);

    MasterAudio.PlaySoundAndForget("ButtonClick");
    InlineBusyTarget busyTarget = craftingMeta
        ? LobbyBusyButtonUtility.Prepare(craftButtonCanvasGroup, "Crafting...")
        : LobbyBusyButtonUtility.Prepare(craftEssenceButtonCanvasGroup, "Crafting...");
    if (!lobbyController.TryBeginInlineRequest(ForgeMutationRequestKey, busyTarget)) {
    return;
    }

    GenericItemBaseRequestData craftRequest = new GenericItemBaseRequestData(
    AxieSessionHelper.GetAccountWallet().id,
    itemBaseObj.id,
    craftQuantity
    );

    GenericItemBaseRequest request = new GenericItemBaseRequest();
    request.data = craftRequest;

    // Recipe, mode, quantity and costs are captured before the request, so the response is
    // reconciled against what was sent even if the selection changes meanwhile.
    MetaBaseObj recipe = selectedMetaBaseRef;
    bool isCrystal = craftingMeta;
    int quantity = craftQuantity;
    int shardCost = (isCrystal ? recipe.shardRequired : shardRequiredPerCraft) * quantity;
    int fragmentCost = fragmentRequiredPerCraft * quantity;
    APIHelper.CraftMeta(request, () => { FinishCraft(recipe, isCrystal, quantity, shardCost, fragmentCost); });
    }

    /// <summary>
    /// On result code "0" the local session is updated to match the craft. Crystal crafts add the
    /// new items, deduct the essence as essenceRequired times quantity and the shards, count the
    /// crafts and make the first obtained item sticky. Essence crafts deduct fragments and shards
    /// and add the essence quantity. Quests refresh only after crystal crafts.
    /// </summary>
    void FinishCraft(MetaBaseObj recipe, bool isCrystal, int quantity, int shardCost, int fragmentCost) {
    if (APIHelper.instance.craftMetaResponse != null &&
    APIHelper.instance.craftMetaResponse.resultCode.Equals("0")) {
    postCrafting = true;

    List<AccountItemObj> obtainedItems = APIHelper.instance.craftMetaResponse.data.obtainedItems;
    if (isCrystal) {
    AxieSessionHelper.AddAccountItem(obtainedItems);
    obtainedController.SetObtainedList(APIHelper.instance.craftMetaResponse.data);
    obtainedController.ActivateShine();

    string metaResource = recipe.type + "Essence";
    ItemBaseType itemBaseType = (ItemBaseType)System.Enum.Parse(typeof(ItemBaseType), metaResource);
    int recipePrice = recipe.essenceRequired * quantity;

    AxieSessionHelper.ReduceAccountItemQuantityByType(itemBaseType, recipePrice);
    AxieSessionHelper.UpdateShardSpent(shardCost);
    AxieSessionHelper.UpdateMetaCraftCount(quantity);

    obtainedController.DisplayObtainedPanel();
    craftedAccountItemRef = obtainedItems[0];
    } else {
    craftedAccountItemRef = null;

    AxieSessionHelper.ReduceAccountItemQuantityByType(ItemBaseType.MetaFragment, fragmentCost);
    AxieSessionHelper.UpdateShardSpent(shardCost);
    AxieSessionHelper.AddAccountItemQuantity(APIHelper.instance.craftMetaResponse.data.obtainedItems);

    obtainedController.SetObtainedList(APIHelper.instance.craftMetaResponse.data);
    obtainedController.DisplayObtainedPanel();
    }

    LobbyUiScope refreshScope = LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Marketplace;
    if (isCrystal) refreshScope |= LobbyUiScope.Quests;
    lobbyController.RefreshUi(refreshScope, false);
    lobbyController.EndInlineRequest(ForgeMutationRequestKey);
    } else {
    lobbyController.EndInlineRequest(ForgeMutationRequestKey);
    lobbyController.DisplayErrorPanel(
    APIHelper.instance.craftMetaResponse?.resultMessage ?? "Could not confirm crafting.",
    false);
    }
    }

    /// <summary>
    /// Rechecks affordability at click time and disables the button instead of sending when the
    /// balance is short.
    /// </summary>
    public void UpgradeMeta() {
    if (selectedMetaRef == null || selectedMetaRef.metaBaseObj == null ||
    !CanAffordUpgrade(selectedMetaRef.metaBaseObj)) {
    SetUpgradeButtonState(false);
    return;
    }

    MasterAudio.PlaySoundAndForget("ButtonClick");
    InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(
    upgradeButtonCanvasGroup,
    "Upgrading...");
    if (!lobbyController.TryBeginInlineRequest(ForgeMutationRequestKey, busyTarget)) {
    return;
    }

    pendingUpgradeMetaRef = selectedMetaRef;

    GenericItemRequestData upgradeRequest = new GenericItemRequestData(
    AxieSessionHelper.GetAccountWallet().id,
    pendingUpgradeMetaRef.accountItemObj.id
    );

    GenericItemRequest request = new GenericItemRequest();
    request.data = upgradeRequest;

    APIHelper.UpgradeMeta(request, CheckUpgradeMetaResponseAndRefresh);
    }

    /// <summary>
    /// Returns false for a null base. Otherwise both the matching essence and the shards must cover
    /// the upgrade cost.
    /// </summary>
    bool CanAffordUpgrade(MetaBaseObj metaBase) {
    if (metaBase == null) {
    return false;
    }

    string metaResource = metaBase.type + "Essence";
    ItemBaseType itemBaseType = (ItemBaseType)System.Enum.Parse(typeof(ItemBaseType), metaResource);
    int accountItemQuantity = AxieSessionHelper.GetAccountItemQuantityByType(itemBaseType);
    int shardAmount = AxieSessionHelper.GetAccountWallet().shardAmount;
    return accountItemQuantity >= metaBase.upgradeEssenceRequired &&
    shardAmount >= metaBase.upgradeShardRequired;
    }

    /// <summary>
    /// Applies one state to the button, to its canvas group (falling back to the root's CanvasGroup
    /// when none is assigned) and to every Selectable under the root, inactive ones included.
    /// </summary>
    void SetUpgradeButtonState(bool canUpgrade) {
    if (upgradeButton != null) {
    upgradeButton.interactable = canUpgrade;
    }

    CanvasGroup upgradeGroup = upgradeButtonCanvasGroup;
    if (upgradeGroup == null && upgradeButtonRoot != null) {
    upgradeGroup = upgradeButtonRoot.GetComponent<CanvasGroup>();
    }
    if (upgradeGroup != null) {
    upgradeGroup.interactable = canUpgrade;
    upgradeGroup.blocksRaycasts = canUpgrade;
    upgradeGroup.alpha = canUpgrade ? 1f : 0.5f;
    }

    if (upgradeButtonRoot != null) {
    Selectable[] selectables = upgradeButtonRoot.GetComponentsInChildren<Selectable>(true);
    for (int i = 0; i < selectables.Length; i++) {
    if (selectables[i] != null) {
    selectables[i].interactable = canUpgrade;
    }
    }
    }
    }

    /// <summary>
    /// Result code "0" with an obtained item means the upgrade succeeded and the item is replaced
    /// in the session. Code "0" with an empty list is shown as a failed upgrade and keeps the
    /// filters on the next initialize. In both cases the essence and shard cost is deducted locally
    /// and the crystal is made sticky for reselection.
    /// </summary>
    public void CheckUpgradeMetaResponseAndRefresh() {
    if (APIHelper.instance.upgradeMetaResponse != null && APIHelper.instance.upgradeMetaResponse.resultCode.Equals("0")) {
    List<AccountItemObj> accountItemList = APIHelper.instance.upgradeMetaResponse.data.obtainedItems;

    if (accountItemList.Count > 0) {
    AccountItemObj accountItem = accountItemList[0];

    AxieSessionHelper.UpdateAccountItem(accountItem);

    obtainedController.ResetObtainedList();

    ItemBaseObj itemBaseObj = AxieDatabaseHelper.GetItemBaseById(accountItem.accountItemItemBaseId);
    obtainedController.SetEquipObtained(itemBaseObj, "");
    obtainedController.SetTitle("Success");
    obtainedController.ActivateShine();

    obtainedController.DisplayObtainedPanel();
    } else {
    lobbyController.DisplayMessagePanel("Failed", "Upgrade Failed");
    noRefreshFilter = true;
    }

    craftedAccountItemRef = pendingUpgradeMetaRef.accountItemObj;

    MetaBaseObj meta_obj = pendingUpgradeMetaRef.metaBaseObj;
    string metaResource = meta_obj.type + "Essence";
    ItemBaseType itemBaseType = (ItemBaseType)System.Enum.Parse(typeof(ItemBaseType), metaResource);
    int reducedQuantity = meta_obj.upgradeEssenceRequired;

    AxieSessionHelper.ReduceAccountItemQuantityByType(itemBaseType, reducedQuantity);
    AxieSessionHelper.GetAccountWallet().shardAmount -= meta_obj.upgradeShardRequired;

    lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Marketplace, false);
    lobbyController.EndInlineRequest(ForgeMutationRequestKey);
    } else {
    lobbyController.EndInlineRequest(ForgeMutationRequestKey);
    lobbyController.DisplayErrorPanel(APIHelper.instance.upgradeMetaResponse != null ? APIHelper.instance.upgradeMetaResponse.resultMessage : "Could not confirm the upgrade.", false);
    }
    }

    /// <summary>
    /// The salvage runs only after the confirmation accepts.
    /// </summary>
    public void InitiateSalvageMeta() {
    MasterAudio.PlaySoundAndForget("ButtonClick");
    confirmationController.GetConfirmation(SalvageMeta, null);
    }

    /// <summary>
    /// Sends the id of selectedMetaRef, so a crystal must be selected when the confirmation
    /// accepts.
    /// </summary>
    public void SalvageMeta() {
    MasterAudio.PlaySoundAndForget("ButtonClick");
    InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(
    salvageButtonCanvasGroup,
    "Salvaging...");
    if (!lobbyController.TryBeginInlineRequest(ForgeMutationRequestKey, busyTarget)) {
    return;
    }

    pendingSalvageItemRef = selectedMetaRef.accountItemObj;

    GenericItemRequestData salvageRequest = new GenericItemRequestData(
    AxieSessionHelper.GetAccountWallet().id,
    pendingSalvageItemRef.id
    );

    GenericItemRequest request = new GenericItemRequest();
    request.data = salvageRequest;

    APIHelper.SalvageMeta(request, CheckSalvageMetaResponseAndRefresh);
    }

    /// <summary>
    /// On success the returned essence is added and the salvaged crystal is removed from the
    /// session item list before the UI scopes refresh.
    /// </summary>
    public void CheckSalvageMetaResponseAndRefresh() {
    if (APIHelper.instance.salvageMetaResponse != null && APIHelper.instance.salvageMetaResponse.resultCode.Equals("0")) {
    AxieSessionHelper.AddAccountItemQuantity(APIHelper.instance.salvageMetaResponse.data.obtainedItems);

    AxieSessionHelper.RemoveAccountItemFromAccountItemList(pendingSalvageItemRef.id);

    obtainedController.SetObtainedList(APIHelper.instance.salvageMetaResponse.data);
    obtainedController.DisplayObtainedPanel();

    lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Marketplace, false);
    lobbyController.EndInlineRequest(ForgeMutationRequestKey);
    } else {
    lobbyController.EndInlineRequest(ForgeMutationRequestKey);
    lobbyController.DisplayErrorPanel(APIHelper.instance.salvageMetaResponse != null ? APIHelper.instance.salvageMetaResponse.resultMessage : "Could not confirm the salvage.", false);
    }
    }

    /// <summary>
    /// Shows an owned crystal. Every trait and special row is hidden first, then row i is filled
    /// for the crystal's trait i. Each description is a format string taking the factor, the
    /// minimum and the maximum as arguments 0, 1 and 2. A null meta only hides the details panel.
    /// </summary>
    public void SelectMeta(MetaObj meta) {
    selectedMetaBaseRef = null;
    selectedMetaRef = meta;

    if (meta != null) {
    ItemBaseObj itemBaseObj = meta.accountItemObj.ItemBase;
    MetaBaseObj meta_obj = meta.metaBaseObj;

    metaNameText.text = meta_obj.name;
    metaRankText.text = AxieDatabaseHelper.GetItemRankName(itemBaseObj.rank);

    metaImage.sprite = ResourceHelper.LoadMetaSprite(meta_obj.name);
    affinityImage.sprite = ResourceHelper.LoadGemSprite(meta_obj.affinity);

    for (int i = 0; i < traitRoots.Count; i++) {
    traitRoots[i].SetActive(false);
    traitUpgradeRoots[i].SetActive(false);
    }

    for (int i = 0; i < specialRoots.Count; i++) {
    specialRoots[i].SetActive(false);
    specialUpgradeRoots[i].SetActive(false);
    }

    if (meta.traits != null && meta.traits.Count > 0) {
    for (int i = 0; i < meta.traits.Count; i++) {
    MetaTraitObj trait = meta.traits[i];
    MetaTraitType metaTraitType = trait.GetMetaTraitType();
    MetaTraitBaseObj metaTraitBase = meta_obj.FindMetaTraitBase(metaTraitType);

    traitTypeTexts[i].text = MetaDescHelper.GetMetaTraitName(metaTraitType);
    traitTypeTexts[i].color = baseColor;

    traitValueTexts[i].text = string.Format(MetaDescHelper.GetMetaTraitDesc(metaTraitType), trait.factor, metaTraitBase.minFactor, metaTraitBase.maxFactor);
    traitValueTexts[i].color = baseColor;

    traitBorderImages[i].sprite = baseBorder;

    traitRoots[i].SetActive(true);
    }
    }

    if (meta.specials != null && meta.specials.Count > 0) {
    for (int i = 0; i < meta.specials.Count; i++) {
    MetaTraitObj special = meta.specials[i];
    MetaTraitType metaTraitType = special.GetMetaTraitType();
    MetaTraitBaseObj metaTraitBase = meta_obj.FindMetaTraitBase(metaTraitType);

    specialTypeTexts[i].text = MetaDescHelper.GetMetaTraitName(metaTraitType);
    specialTypeTexts[i].color = specialColor;

    specialValueTexts[i].text = string.Format(MetaDescHelper.GetMetaTraitDesc(metaTraitType), special.factor, metaTraitBase.minFactor, metaTraitBase.maxFactor);
    specialValueTexts[i].color = specialColor;

    specialBorderImages[i].sprite = specialBorder;

    specialRoots[i].SetActive(true);
    }
    }

    // For an upgradable crystal below the maximum grade, placeholder rows marked as upgrades
    // preview the slots the next grade adds. For example, traitsNo 2 moving to 3 fills row 2 with
    // "Trait / Random". This is skipped in multi-select mode.
    if (!bulkSelecting && meta_obj.upgradable >= 1 && meta_obj.grade < AxieDatabaseHelper.GetMaxMetaGrade()) {

    MetaBaseObj next_metaBase = AxieDatabaseHelper.GetMetaBaseByTypeAndGrade(meta_obj.type, meta_obj.grade + 1);

    int increasedTraits = next_metaBase.traitsNo - meta_obj.traitsNo;

    if (increasedTraits > 0) {
    for (int i = 0; i < increasedTraits; i++) {
    int rowIndex = meta_obj.traitsNo + i;

    traitTypeTexts[rowIndex].text = "Trait";
    traitTypeTexts[rowIndex].color = baseColor;

    traitValueTexts[rowIndex].text = "Random";
    traitValueTexts[rowIndex].color = baseColor;

    traitBorderImages[rowIndex].sprite = baseBorder;

    traitRoots[rowIndex].SetActive(true);
    traitUpgradeRoots[rowIndex].SetActive(true);
    }
    }

    int increasedSpecials = next_metaBase.specialsNo - meta_obj.specialsNo;

    if (increasedSpecials > 0) {
    for (int i = 0; i < increasedSpecials; i++) {
    int rowIndex = meta_obj.specialsNo + i;

    specialTypeTexts[rowIndex].text = "Special Trait";
    specialTypeTexts[rowIndex].color = specialColor;

    specialValueTexts[rowIndex].text = "Random";
    specialValueTexts[rowIndex].color = specialColor;

    specialBorderImages[rowIndex].sprite = specialBorder;

    specialRoots[rowIndex].SetActive(true);
    specialUpgradeRoots[rowIndex].SetActive(true);
    }
    }
    }

    RefreshFavouriteButton();
    RefreshButton(meta);

    metaDetailsPanel.SetActive(true);
    // Rows were just toggled, so layout is forced now to size the details panel within this frame.
    ForceMetaLayout();
    RefreshVisibleMetaNodes();
    } else {
    RefreshVisibleMetaNodes();

    HideDetails();
    }
    }

    /// <summary>
    /// Searches only the pooled cells recorded by BindMetaCell. It returns null when no bound cell
    /// holds a crystal equal to meta.
    /// </summary>
    public MetaForgeNodeController FindNode(MetaObj meta) {
    if (metaForgeNodeControllers != null) {
    foreach (MetaForgeNodeController node in metaForgeNodeControllers) {
    if (node != null && node.metaObj != null && node.metaObj.Equals(meta)) {
    return node;
    }
    }
    }
        return null;
    }

    /// <summary>
    /// Shows a recipe. All rows are cleared, then one "Random" placeholder is filled per trait and
    /// per special slot of the recipe; specials use the base colour and border here. A null recipe
    /// only hides the details panel.
    /// </summary>
    public void SelectMeta(MetaBaseObj metaBase) {
    MetaBaseObj previousMetaBase = selectedMetaBaseRef;
    DeselectAllNodes();

    if (metaBase != null) {
    ItemBaseObj itemBaseObj = AxieDatabaseHelper.GetItemBaseByName(metaBase.name);

    metaNameText.text = metaBase.name;
    metaRankText.text = AxieDatabaseHelper.GetItemRankName(itemBaseObj.rank);

    metaImage.sprite = ResourceHelper.LoadMetaSprite(itemBaseObj.name);
    affinityImage.sprite = ResourceHelper.LoadGemSprite(metaBase.affinity);

    for (int i = 0; i < traitRoots.Count; i++) {
    traitRoots[i].SetActive(false);
    traitUpgradeRoots[i].SetActive(false);
    }

    for (int i = 0; i < specialRoots.Count; i++) {
    specialRoots[i].SetActive(false);
    specialUpgradeRoots[i].SetActive(false);
    }

    if (metaBase.traitsNo > 0) {
    for (int i = 0; i < metaBase.traitsNo; i++) {
    traitTypeTexts[i].text = "Trait";
    traitTypeTexts[i].color = baseColor;

    traitValueTexts[i].text = "Random";
    traitValueTexts[i].color = baseColor;

    traitBorderImages[i].sprite = baseBorder;

    traitRoots[i].SetActive(true);
    traitUpgradeRoots[i].SetActive(false);
    }
    }

    if (metaBase.specialsNo > 0) {
    for (int i = 0; i < metaBase.specialsNo; i++) {
    specialTypeTexts[i].text = "Special Trait";
    specialTypeTexts[i].color = baseColor;

    specialValueTexts[i].text = "Random";
    specialValueTexts[i].color = baseColor;

    specialBorderImages[i].sprite = baseBorder;

    specialRoots[i].SetActive(true);
    specialUpgradeRoots[i].SetActive(false);
    }
    }

    if (previousMetaBase != metaBase) {
    craftQuantity = 1;
    }

    selectedMetaBaseRef = metaBase;

    RefreshButton(metaBase);

    metaDetailsPanel.SetActive(true);
    ForceMetaLayout();
    RefreshVisibleMetaNodes();
    } else {
    RefreshVisibleMetaNodes();

    HideDetails();
    }
    }

    /// <summary>
    /// Refreshes the favourite control before hiding, so it disappears when the selection is gone.
    /// </summary>
    public void HideDetails() {
    RefreshFavouriteButton();
    metaDetailsPanel.SetActive(false);
    }

    /// <summary>
    /// Clamps at MAX_CRAFT_QUANTITY, so 95 plus 10 gives 99.
    /// </summary>
    public void AddQuantity(int quantity) {
    int tempCraftQuantity = craftQuantity + quantity;

    if (tempCraftQuantity < ForgeController.MAX_CRAFT_QUANTITY) {
    craftQuantity = tempCraftQuantity;
    } else {
    craftQuantity = ForgeController.MAX_CRAFT_QUANTITY;
    }

    RefreshQuantity();
    }

    /// <summary>
    /// Clamps at MIN_CRAFT_QUANTITY, so 5 minus 10 gives 1.
    /// </summary>
    public void MinusQuantity(int quantity) {
    int tempCraftQuantity = craftQuantity - quantity;

    if (tempCraftQuantity > ForgeController.MIN_CRAFT_QUANTITY) {
    craftQuantity = tempCraftQuantity;
    } else {
    craftQuantity = ForgeController.MIN_CRAFT_QUANTITY;
    }

    RefreshQuantity();
    }

    public void RefreshFilterText() {
    effectFilterText.text = AxieDatabaseHelper.GetMetaEffectFilters()[filterEffectIndex];
    typeFilterText.text = AxieDatabaseHelper.GetMetaTypeFilters()[filterTypeIndex];
    }

    /// <summary>
    /// Hides every grade marker, then shows only the one at filterGradeIndex, which must be within
    /// the array.
    /// </summary>
    public void RefreshGradeSelection() {
    for (int i = 0; i < gradeSelectedRoots.Length; i++) {
    gradeSelectedRoots[i].SetActive(false);
    }

    gradeSelectedRoots[filterGradeIndex].SetActive(true);
    }

    public void SelectGrade(int gradeIndex) {
    filterGradeIndex = gradeIndex;

    DeselectAllNodes();

    RefreshGradeSelection();
    FilterDisplayMetaList();
    }

    /// <summary>
    /// Wraps below 0 to the last filter: with five filters, stepping back from 0 gives 4.
    /// </summary>
    public void PrevEffectFilter() {
    filterEffectIndex -= 1;

    if (filterEffectIndex < 0) {
    filterEffectIndex = AxieDatabaseHelper.GetMetaEffectFilters().Length - 1;
    }

    DeselectAllNodes();

    RefreshFilterText();
    FilterDisplayMetaList();
    }

    /// <summary>
    /// Wraps past the last filter back to 0.
    /// </summary>
    public void NextEffectFilter() {
    filterEffectIndex += 1;

    if (filterEffectIndex >= AxieDatabaseHelper.GetMetaEffectFilters().Length) {
    filterEffectIndex = 0;
    }

    DeselectAllNodes();

    RefreshFilterText();
    FilterDisplayMetaList();
    }

    public void PrevTypeFilter() {
    filterTypeIndex -= 1;

    if (filterTypeIndex < 0) {
    filterTypeIndex = AxieDatabaseHelper.GetMetaTypeFilters().Length - 1;
    }

    DeselectAllNodes();

    RefreshFilterText();
    FilterDisplayMetaList();
    }

    public void NextTypeFilter() {
    filterTypeIndex += 1;

    if (filterTypeIndex >= AxieDatabaseHelper.GetMetaTypeFilters().Length) {
    filterTypeIndex = 0;
    }

    DeselectAllNodes();

    RefreshFilterText();
    FilterDisplayMetaList();
    }

    /// <summary>
    /// Each step narrows filteredMetaList in place and leaves it untouched when its filter is
    /// unset, so the list must be reloaded from the session before this runs.
    /// </summary>
    public void FilterMetaList() {
    FilterListByEffect();
    FilterListByType();
    FilterListByGrade();
    }

    public void FilterDisplayMetaList() {
    if (selectedType == 0) {
    FilterMetaInventoryList();
    } else {
    FilterCraftableMetaList();
    }
    }

    /// <summary>
    /// A None effect keeps the list as is. Otherwise a crystal stays if any of its traits or
    /// specials has the chosen trait type.
    /// </summary>
    public void FilterListByEffect() {
    List<MetaObj> tempMetaList = new List<MetaObj>();

    MetaTraitType filterMetaTraitType = AxieDatabaseHelper.GetMetaEffectFilterValue(filterEffectIndex);

    if (!filterMetaTraitType.Equals(MetaTraitType.None)) {
    foreach (MetaObj m in filteredMetaList) {
    bool addToFiltered = false;
    if (m.traits != null) {
    foreach (MetaTraitObj trait in m.traits) {

    if (filterMetaTraitType.Equals(trait.GetMetaTraitType())) {
    addToFiltered = true;
    break;
    }
    }
    }

    if (m.specials != null) {
    foreach (MetaTraitObj trait in m.specials) {

    if (filterMetaTraitType.Equals(trait.GetMetaTraitType())) {
    addToFiltered = true;
    break;
    }
    }
    }

    if (addToFiltered)
    tempMetaList.Add(m);
    }

    filteredMetaList = tempMetaList;
    }
    }


    public void FilterListByType() {
    List<MetaObj> tempMetaList = new List<MetaObj>();

    string filterType = AxieDatabaseHelper.GetMetaTypeFilterValue(filterTypeIndex);

    // Index 0 means all types, so the list is kept.
    if (filterTypeIndex > 0) {
    foreach (MetaObj m in filteredMetaList) {
    if (m.metaBaseObj.type.Equals(filterType)) {
    tempMetaList.Add(m);
    }
    }

    filteredMetaList = tempMetaList;
    }
    }

    public void FilterListByGrade() {
    List<MetaObj> tempMetaList = new List<MetaObj>();

    int filterGrade = AxieDatabaseHelper.GetMetaGradeFilterValue(filterGradeIndex);

    // Index 0 means all grades. Otherwise only crystals whose base grade equals the table value
    // stay.
    if (filterGradeIndex > 0) {
    foreach (MetaObj m in filteredMetaList) {
    if (m.metaBaseObj.grade == filterGrade) {
    tempMetaList.Add(m);
    }
    }

    filteredMetaList = tempMetaList;
    }
    }

    /// <summary>
    /// Turns the layout group off, flushes pending canvas updates, resizes the content fitter and
    /// lays the group out again before turning it back on, so the details panel has its final size
    /// at once.
    /// </summary>
    public void ForceMetaLayout() {
    metaLayoutGroup.enabled = false;
    Canvas.ForceUpdateCanvases();
    metaContentSizeFitter.SetLayoutVertical();
    metaContentSizeFitter.SetLayoutHorizontal();
    metaLayoutGroup.SetLayoutVertical();
    metaLayoutGroup.enabled = true;
    }

    /// <summary>
    /// The same forced rebuild, applied only horizontally to the list content.
    /// </summary>
    public void ForceContentCalculate() {
    layoutGroup.enabled = false;
    Canvas.ForceUpdateCanvases();
    contentSizeFitter.SetLayoutHorizontal();
    layoutGroup.SetLayoutHorizontal();
    layoutGroup.enabled = true;
    }

    public void DisplayForgeInfoImage() {
    infoPanelController.DisplayInfoPanel("MetaCrystals.png");
    }

    public void DisplayTraitInfoImage() {
    infoPanelController.DisplayInfoPanel("MetaTraits.png");
    }

    public void AttemptRemoveEquip() {
    MasterAudio.PlaySoundAndForget("ButtonClick");
    confirmationController.GetConfirmation("Unequip this from all Teams?", RemoveEquip, null);
    }

    /// <summary>
    /// Sends the unequip for the selected crystal under the shared key, with the unequip button
    /// shown as busy.
    /// </summary>
    public void RemoveEquip() {
    MasterAudio.PlaySoundAndForget("ButtonClick");

    if (selectedMetaRef == null || selectedMetaRef.accountItemObj == null) {
    return;
    }

    InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(
    unequipButton,
    "Removing...");
    if (!lobbyController.TryBeginInlineRequest(ForgeMutationRequestKey, busyTarget)) {
    return;
    }

    pendingUnequipItemRef = selectedMetaRef.accountItemObj;

    GenericItemRequest request = new GenericItemRequest();

    GenericItemRequestData removeEquipRequest = new GenericItemRequestData(
    AxieSessionHelper.GetAccountWallet().id,
    pendingUnequipItemRef.id
    );

    request.data = removeEquipRequest;

    APIHelper.RemoveEquip(request, CheckRemoveEquipResponseAndRefresh);
    }

    /// <summary>
    /// On success the response is applied without its item list and the item is marked unequipped,
    /// then the account items are fetched again. The completion callback makes the first returned
    /// item sticky, rebuilds the forge and shows the panel. The shared request is ended by the
    /// refetch handler, and on failure here.
    /// </summary>
    public void CheckRemoveEquipResponseAndRefresh() {
    if (APIHelper.instance.removeEquipResponse != null &&
    APIHelper.instance.removeEquipResponse.resultCode.Equals("0")) {
    GenericItemResponseData responseData = APIHelper.instance.removeEquipResponse.data;
    LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(responseData);
    LobbyMutationHelper.ApplyItemUnequipped(pendingUnequipItemRef);

    RefreshAccountItemsAfterMutation(
    LobbyUiScope.Header | LobbyUiScope.Team | LobbyUiScope.Items,
    () => {
        lobbyController.MarkDirty(LobbyUiScope.Forge);
        if (responseData != null && responseData.obtainedItems != null &&
        responseData.obtainedItems.Count > 0) {
        craftedAccountItemRef = responseData.obtainedItems[0];
        }
        InitializeForge();

        obtainedController.SetObtainedList(responseData);
        obtainedController.SetTitle("REMOVED FROM TEAMS");
        obtainedController.DisplayObtainedPanel();
        pendingUnequipItemRef = null;
    }
    );
    } else {
    pendingUnequipItemRef = null;
    lobbyController.EndInlineRequest(ForgeMutationRequestKey);
    lobbyController.DisplayErrorPanel(APIHelper.instance.removeEquipResponse != null ? APIHelper.instance.removeEquipResponse.resultMessage : "Could not confirm the unequip.", false);
    }
    }

    /// <summary>
    /// Refetches the account item list after a mutation and passes the scope and callback on to the
    /// response check.
    /// </summary>
    void RefreshAccountItemsAfterMutation(LobbyUiScope scope, System.Action onComplete) {
    APIHelper.GetAccountItems(AxieSessionHelper.GetAccountWallet().id,
    () => CheckRefreshAccountItemsAfterMutation(scope, onComplete));
    }

    /// <summary>
    /// Both the transport code and the inner code must be "0". A missing item list then becomes an
    /// empty list. On failure the scopes plus Forge are marked dirty and a silent account resync is
    /// started. The shared request always ends before onComplete runs.
    /// </summary>
    void CheckRefreshAccountItemsAfterMutation(LobbyUiScope scope, System.Action onComplete) {
    GetAccountItemsResponseWrapper wrapper = APIHelper.instance.getAccountItemsResponseWrapper;
    if (wrapper != null &&
    wrapper.resultCode == "0" &&
    wrapper.response != null &&
    wrapper.response.resultCode == "0") {
    AccountItemObjList accountItemObjList =
    wrapper.response.data != null ? wrapper.response.data.listAccountItems : null;
    AxieSessionHelper.SetAccountItemsList(
    accountItemObjList != null && accountItemObjList.items != null
        ? accountItemObjList.items
        : new List<AccountItemObj>());
    lobbyController.RefreshUi(scope, false);
    } else {
    lobbyController.MarkDirty(scope | LobbyUiScope.Forge);
    lobbyController.RefreshAccountAndSyncLobbySilently();
    }

    lobbyController.EndInlineRequest(ForgeMutationRequestKey);
    if (onComplete != null) {
    onComplete();
    }
    }

    /// <summary>
    /// Request body shared by the craft and salvage batch endpoints.
    /// </summary>
    [System.Serializable] class BatchEnvelope { public BatchData data; }
    /// <summary>
    /// A craft batch fills itemBaseId and quantity; a salvage batch fills accountItemIds, which
    /// SubmitMetaGroup trims as chunks are committed.
    /// </summary>
    [System.Serializable] class BatchData { public string accountWalletId, itemBaseId; public int quantity; public List<string> accountItemIds; }

    /// <summary>
    /// One grid cell: an owned crystal in Meta, a recipe in MetaBase with IsCraft set, or an empty
    /// filler cell with IsEmpty set.
    /// </summary>
    sealed class MetaForgeDisplayItem {
        public MetaObj Meta;
        public MetaBaseObj MetaBase;
        public bool IsCraft;
        public bool IsEmpty;
    }
}
