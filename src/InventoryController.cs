/*
 * Drives the lobby inventory screen. It copies the session's account items into accountItemList
 * and filters them by the selected tab into displayedAccountItemList, which is padded with empty
 * slots. A VirtualizedGridView shows that list, binding recycled node cells by index. Selecting an
 * item fills the details panel and chooses the action buttons from the item's type and category.
 * Each action claims the shared InventoryMutationRequestKey on the lobby controller, sends an
 * APIHelper request, and a callback reads the response stored on APIHelper.instance, applies it to
 * session state, refreshes lobby scopes and releases the key. Guidance getters return
 * RectTransforms for the chest tab, the first primal chest cell and the open button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using System;
using UnityEngine.Events;

public class InventoryController : MonoBehaviour
{
    /// <summary>
    /// Every inventory action uses this one key, so the lobby controller can refuse a second use,
    /// upgrade, salvage or unequip while one is still running. Every response handler releases it
    /// on both its success and failure paths.
    /// </summary>
    private const string InventoryMutationRequestKey = "inventory.mutation";
    /// <summary>
    /// This tab shows only ManaCore-type items instead of matching a database category index; see
    /// ShouldDisplayAccountItemForSelectedFilter.
    /// </summary>
    private const int ManaRuneFilterIndex = 6;

    public GameObject inventoryPanel;
    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public LabResearchController labResearchController;
    public PrimalForgeController primalForgeController;
    public TransfusionController transfusionController;
    public ForgeController forgeController;
    public ConfirmationController confirmationController;
    /// <summary>
    /// Holds node controllers collected by the bind callback. It is reset whenever the item list is
    /// rebuilt, and each controller is added only once however often its cell is rebound.
    /// </summary>
    public List<InventoryNodeController> inventoryNodeControllers;
    /// <summary>
    /// Every non-null, positive-quantity, non-MetaCrystal item from the session, unfiltered; it is
    /// null after RemoveAllNodes until InitializeAccountItemList runs again.
    /// </summary>
    public List<AccountItemObj> accountItemList;
    private VirtualizedGridView inventoryGridView;
    /// <summary>
    /// Filtered items currently fed to the grid, followed by EXTRA_QUANTITY null entries that
    /// render as empty slots; grid cell indices map straight into this list.
    /// </summary>
    private readonly List<AccountItemObj> displayedAccountItemList = new List<AccountItemObj>();
    public AccountItemObj selectedAccountItemRef;
    public ItemBaseObj selectedItemBaseRef;
    /// <summary>
    /// The selected filter tab, where 0 shows everything. RemoveAllNodes keeps it, so
    /// InitializeAccountItemList reapplies the same tab after a reload.
    /// </summary>
    public int selectedIndex;
    /// <summary>
    /// Caps how many items one Open-all request consumes: with 750 chests the button reads Open 500
    /// and the request sends 500.
    /// </summary>
    public static int MAX_OPEN_QUANTITY = 500;
    /// <summary>
    /// Number of empty placeholder cells appended after the filtered items, so even an empty tab
    /// shows 40 slots.
    /// </summary>
    public static int EXTRA_QUANTITY = 40;
    /// <summary>
    /// Caps how many core ids SalvageAllItem joins into one request.
    /// </summary>
    public static int MAX_SALVAGE_QUANTITY = 100;

    public GameObject detailsPanel;
    public GameObject inventoryListContentRoot;
    public ScrollRect scrollRect;
    public Image itemBorder;
    public Image itemImage;
    public TextMeshProUGUI itemRankNameText;
    public TextMeshProUGUI itemNameText;
    public TextMeshProUGUI itemDescText;
    public TextMeshProUGUI itemQuantityText;
    public GameObject[] statRoots;
    public TextMeshProUGUI[] statNameTexts;
    public TextMeshProUGUI[] statValueTexts;
    public Image[] statImages;
    public LayoutGroup layoutGroup;
    public ContentSizeFitter contentSizeFitter;
    public GameObject infoButtonRoot;
    public GameObject unequipButton;
    public GameObject useButton;
    public GameObject openButton;
    public GameObject openAllButton;
    public TextMeshProUGUI openAllText;
    public GameObject primalCoreButtons;
    public GameObject salvageAllButtons;
    public TextMeshProUGUI upgradeCostText;
    public GameObject upgradeButton;
    public CanvasGroup upgradeButtonGroup;
    public TextMeshProUGUI salvageGainText;
    public GameObject salvageButton;
    public CanvasGroup salvageButtonGroup;
    public TextMeshProUGUI salvageAllGainText;
    public TextMeshProUGUI salvageAllButtonText;

    public List<PrimalCoreObj> salvageAllList;
    /// <summary>
    /// Quantity sent in the latest use request. The response handler reads it to lower the session
    /// quantity and to update the primal chest counter.
    /// </summary>
    public int pendingUseQuantity;
    /// <summary>
    /// Captured when the request is sent, so the response lowers the quantity of the item that was
    /// actually used even if the selection changed meanwhile; cleared once the response is handled.
    /// </summary>
    public string pendingUseItemId;
    /// <summary>
    /// Captured when an unequip request is sent and passed to ApplyItemUnequipped on success. It is
    /// cleared after the obtained panel shows, or on failure.
    /// </summary>
    public AccountItemObj pendingUnequipItemRef;
    /// <summary>
    /// These two arrays are indexed by filter tab: the focused object shows for the selected tab
    /// and the unfocused object for all the others.
    /// </summary>
    public GameObject[] filterCategoryFocusedObjects;
    public GameObject[] filterCategoryUnfocusedObjects;
    public GameObject inventoryNodePrefab;
    
    /// <summary>
    /// If the lobby marked the Items scope dirty, it is rebuilt first so the panel opens on current
    /// data. Visible cells are then redrawn to match the current selection.
    /// </summary>
    public void DisplayInventoryPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (lobbyController.HasDirtyScope(LobbyUiScope.Items))
        {
            lobbyController.RefreshUi(LobbyUiScope.Items, true);
        }

        LobbyUiTransitionUtility.Show(inventoryPanel);
        RefreshVisibleInventoryNodes();
    }

    public void CloseInventoryPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideInventoryPanel();
    }

    public void HideInventoryPanel()
    {
        LobbyUiTransitionUtility.Hide(inventoryPanel);
    }

    /// <summary>
    /// Full rebuild: clears the grid, selection and lists, then reloads from the session and
    /// reapplies the current tab.
    /// </summary>
    public void InitializeInventory()
    {
        RemoveAllNodes();
        InitializeAccountItemList();
    }

    public void RemoveAllNodes()
    {
        // The grid is cleared before the backing lists are reset. selectedIndex is left alone, so
        // the next load reapplies the same tab.
        GetInventoryGridView().ClearItems(false);

        displayedAccountItemList.Clear();
        selectedAccountItemRef = null;
        selectedItemBaseRef = null;
        // accountItemList is left null here. FilterListBasedOnIndex checks for null, so a filter
        // run now shows only the placeholder slots.
        accountItemList = null;
        inventoryNodeControllers = new List<InventoryNodeController>();
        detailsPanel.SetActive(false);
    }

    public void InitializeAccountItemList()
    {
        var serverList = AxieSessionHelper.GetAccountItemsList();

        accountItemList = new List<AccountItemObj>();
        inventoryNodeControllers = new List<InventoryNodeController>();

        // Drops null entries, zero or negative quantities and MetaCrystal-category items, so they
        // never reach any tab. For example, from chest x3, null, essence x0 and crystal x1, only
        // the chest is kept.
        for (int i = 0; i < serverList.Count; i++)
        {
            var item = serverList[i];
            if (item == null) continue;
            if (item.quantity <= 0) continue;
            if (item.ItemBase.category == "MetaCrystal") continue;

            accountItemList.Add(item);
        }

        // Reapplying the remembered tab also clears the selection and rebuilds the grid from the
        // new list.
        SelectFilterIndex(selectedIndex);
    }

    /// <summary>
    /// Clears the selection, redraws visible cells so their highlight goes away, and hides the
    /// details panel.
    /// </summary>
    public void DeselectAllNodes()
    {
        selectedAccountItemRef = null;
        selectedItemBaseRef = null;
        RefreshVisibleInventoryNodes();
        HideDetails();
    }

    public void ForceScrollRectMax()
    {
        GetInventoryGridView().ScrollToStart();
    }

    /// <summary>
    /// Looks up the VirtualizedGridView on the content root, or adds one, and caches it. Initialize
    /// runs on every access with the same scroll rect, prefab and callbacks, so every caller gets a
    /// grid wired to BindInventoryCell and ClearInventoryCell.
    /// </summary>
    private VirtualizedGridView GetInventoryGridView()
    {
        if (inventoryGridView == null)
        {
            inventoryGridView = inventoryListContentRoot.GetComponent<VirtualizedGridView>();
            if (inventoryGridView == null)
            {
                inventoryGridView = inventoryListContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        inventoryGridView.Initialize(
            scrollRect,
            inventoryListContentRoot,
            inventoryNodePrefab,
            BindInventoryCell,
            null,
            ClearInventoryCell,
            -1);

        return inventoryGridView;
    }

    private void BindInventoryCell(GameObject cell, int index)
    {
        InventoryNodeController nodeController = cell.GetComponent<InventoryNodeController>();
        // An index outside displayedAccountItemList binds a null item, the same as a padded
        // placeholder, so the cell shows an empty slot.
        AccountItemObj accountItem = index >= 0 && index < displayedAccountItemList.Count ? displayedAccountItemList[index] : null;
        nodeController.SetItem(this, accountItem);
        // Selection is matched by item id rather than by reference, so a cell keeps its highlight
        // after the list is rebuilt with new objects of the same id.
        nodeController.SetSelected(IsSelectedItem(accountItem));

        // A recycled controller is added only on its first bind, so the list does not grow with
        // rebinding.
        if (!inventoryNodeControllers.Contains(nodeController))
        {
            inventoryNodeControllers.Add(nodeController);
        }
    }

    private void ClearInventoryCell(GameObject cell)
    {
        // A cell is unbound by giving it a null item, the same state as an empty placeholder.
        cell.GetComponent<InventoryNodeController>().SetItem(this, null);
    }

    /// <summary>
    /// Does nothing before the grid is first created. Otherwise it rebinds the cells on screen so
    /// their highlight matches the current selection fields.
    /// </summary>
    private void RefreshVisibleInventoryNodes()
    {
        if (inventoryGridView != null)
        {
            inventoryGridView.RefreshAllVisibleCells();
        }
    }

    private bool IsSelectedItem(AccountItemObj accountItem)
    {
        // If either side is null the item counts as unselected, so placeholder cells never
        // highlight.
        return accountItem != null && selectedAccountItemRef != null && accountItem.id.Equals(selectedAccountItemRef.id);
    }

    public RectTransform GetGuidanceChestTabTarget()
    {
        // Returns null when the database has no Chest category.
        int chestIndex = AxieDatabaseHelper.GetItemCategoryIndexByName(ItemCategory.Chest.ToString());
        if (chestIndex < 0)
        {
            return null;
        }

        // The entry for the state the tab is in now comes first: focused when the chest tab is
        // selected, otherwise unfocused. If that array lacks the entry, the other array is tried.
        GameObject target = GetCategoryFilterObject(chestIndex, selectedIndex == chestIndex);
        if (target == null)
        {
            target = GetCategoryFilterObject(chestIndex, selectedIndex != chestIndex);
        }

        return GetRect(target);
    }

    public bool IsGuidanceChestTabSelected()
    {
        int chestIndex = AxieDatabaseHelper.GetItemCategoryIndexByName(ItemCategory.Chest.ToString());
        return chestIndex >= 0 && selectedIndex == chestIndex;
    }

    public RectTransform GetGuidancePrimalChestItemTarget()
    {
        // Finds the first primal chest in the current tab's displayed order. No match means there
        // is no target.
        int displayIndex = -1;
        AccountItemObj targetItem = null;
        for (int i = 0; i < displayedAccountItemList.Count; i++)
        {
            AccountItemObj accountItem = displayedAccountItemList[i];
            if (!IsGuidancePrimalChest(accountItem))
            {
                continue;
            }

            displayIndex = i;
            targetItem = accountItem;
            break;
        }

        if (displayIndex < 0 || targetItem == null)
        {
            return null;
        }

        InventoryNodeController targetNode = null;
        // Scrolls first so the target cell is bound before the visible cells are walked. If the
        // cell is still not visible afterwards, the method returns null.
        GetInventoryGridView().ScrollToIndex(displayIndex);
        GetInventoryGridView().ForEachVisibleCell(delegate (GameObject cell, int visibleIndex)
        {
            // Ignores cells at other indices and stops checking once a match is found. The id
            // check guards against a cell that still holds an older binding.
            if (visibleIndex != displayIndex || targetNode != null)
            {
                return;
            }

            InventoryNodeController nodeController = cell.GetComponent<InventoryNodeController>();
            if (nodeController != null && nodeController.accountItemRef != null && nodeController.accountItemRef.id.Equals(targetItem.id))
            {
                targetNode = nodeController;
            }
        });

        if (targetNode == null)
        {
            return null;
        }

        // Points at the node's slot child when it has one, otherwise at the whole node.
        GameObject targetObject = targetNode.itemSlot != null ? targetNode.itemSlot : targetNode.gameObject;
        return GetRect(targetObject);
    }

    public RectTransform GetGuidanceOpenChestButtonTarget()
    {
        // Answers only while the selected item is a guidance primal chest.
        if (!IsGuidancePrimalChest(selectedAccountItemRef))
        {
            return null;
        }

        // Open-all comes before Open; RefreshButton shows it only for quantities above 1.
        // activeInHierarchy ensures a hidden button is never returned.
        if (openAllButton != null && openAllButton.activeInHierarchy)
        {
            return GetRect(openAllButton);
        }

        if (openButton != null && openButton.activeInHierarchy)
        {
            return GetRect(openButton);
        }

        return null;
    }

    private GameObject GetCategoryFilterObject(int index, bool focused)
    {
        GameObject[] sourceObjects = focused ? filterCategoryFocusedObjects : filterCategoryUnfocusedObjects;
        // A missing array or an out-of-range index returns null instead of throwing.
        if (sourceObjects == null || index < 0 || index >= sourceObjects.Length)
        {
            return null;
        }

        return sourceObjects[index];
    }

    private bool IsGuidancePrimalChest(AccountItemObj accountItem)
    {
        // A guidance chest must be owned, must not be on sale, and must have a base whose type
        // contains PrimalChest.
        return accountItem != null
            && accountItem.quantity > 0
            && accountItem.ItemBase != null
            && !accountItem.IsOnSale()
            && !string.IsNullOrEmpty(accountItem.ItemBase.type)
            && accountItem.ItemBase.type.Contains("PrimalChest");
    }

    private RectTransform GetRect(GameObject target)
    {
        return target == null ? null : target.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Picks the action buttons with an ordered test, and the first match wins. Openable types come
    /// first, then the Consumable category, the Material category, and then the MetaCrystal,
    /// PrimalCore and ManaCore types; so a chest in any category always gets Open. Each branch sets
    /// only the buttons it names, and any button it leaves alone keeps its state from the previous
    /// selection.
    /// </summary>
    public void RefreshButton(AccountItemObj accountItem)
    {
        string itemType = accountItem.ItemBase.type;
        string itemCategory = accountItem.ItemBase.category;

        if (IsOpenableInventoryItemType(itemType))
        {
            openButton.SetActive(true);

            // Open-all appears only when more than one item is held. Its label is capped at
            // MAX_OPEN_QUANTITY: 3 chests read Open 3 and 620 read Open 500, the same amount
            // UseAllItem sends.
            if (accountItem.quantity > 1)
            {
                if (accountItem.quantity >= MAX_OPEN_QUANTITY)
                {
                    openAllText.text = "Open " + MAX_OPEN_QUANTITY.ToString();
                }
                else
                {
                    openAllText.text = "Open " + accountItem.quantity.ToString();
                }

                openAllButton.SetActive(true);
            }
            else
            {
                openAllButton.SetActive(false);
            }

            primalCoreButtons.SetActive(false);
            salvageAllButtons.SetActive(false);
            useButton.SetActive(false);
            unequipButton.SetActive(false);

        }
        else if (itemCategory.Equals(ItemCategory.Consumable.ToString()))
        {
            useButton.SetActive(true);

            openButton.SetActive(false);
            openAllButton.SetActive(false);
            primalCoreButtons.SetActive(false);
            salvageAllButtons.SetActive(false);
            upgradeButton.SetActive(false);
            unequipButton.SetActive(false);
        }
        else if (itemCategory.Equals(ItemCategory.Material.ToString()))
        {
            // Morph scrolls get no action button here.
            if (itemType.Equals(ItemBaseType.MorphScroll.ToString()))
            {
                useButton.SetActive(false);

                openButton.SetActive(false);
                openAllButton.SetActive(false);
                primalCoreButtons.SetActive(false);
                salvageAllButtons.SetActive(false);
                upgradeButton.SetActive(false);
            }
            else if (itemType.EndsWith("Essence"))
            {
                useButton.SetActive(true);

                openButton.SetActive(false);
                openAllButton.SetActive(false);
                primalCoreButtons.SetActive(false);
                salvageAllButtons.SetActive(false);
                upgradeButton.SetActive(false);
            }
            //If Feature is Laboratory
            //Material Should be Usable
            else
            {
                // Reads selectedItemBaseRef rather than the argument, so SelectItem must set it
                // before calling here. A Laboratory Feature, or any Parts metadata, makes the
                // material usable.
                ItemBaseMetadataObj featureMetadata = selectedItemBaseRef.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Feature);
                if (featureMetadata != null && featureMetadata.value.Equals("Laboratory"))
                {
                    useButton.SetActive(true);
                }
                else
                {
                    ItemBaseMetadataObj partsMetadata = selectedItemBaseRef.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Parts);
                    if (partsMetadata != null)
                    {
                        useButton.SetActive(true);
                    }
                    else
                    {
                        //Materials not Usable
                        useButton.SetActive(false);
                    }
                }

                openButton.SetActive(false);
                openAllButton.SetActive(false);
                primalCoreButtons.SetActive(false);
                salvageAllButtons.SetActive(false);
                upgradeButton.SetActive(false);

            }
            // Unequip never shows for materials, whatever the sub-branch.
            unequipButton.SetActive(false);
        }
        else if (itemType.Equals(ItemBaseType.MetaCrystal.ToString()))
        {
            useButton.SetActive(false);

            openButton.SetActive(false);
            openAllButton.SetActive(false);
            primalCoreButtons.SetActive(false);
            salvageAllButtons.SetActive(false);

            // Unequip shows only while the session reports this crystal in use.
            bool isBeingUsed = AxieSessionHelper.IsMetaCrystalBeingUsed(accountItem.id);
            if (isBeingUsed)
            {
                unequipButton.SetActive(true);
            }
            else
            {
                unequipButton.SetActive(false);
            }
        }
        else if (itemType.Equals(ItemBaseType.PrimalCore.ToString()))
        {
            useButton.SetActive(false);

            openButton.SetActive(false);
            openAllButton.SetActive(false);
            // Both core types show the core button group with upgrade and salvage hidden, and
            // Unequip only while the session reports the core in use.
            primalCoreButtons.SetActive(true);
            upgradeButton.SetActive(false);
            salvageButton.SetActive(false);

            bool isBeingUsed = AxieSessionHelper.IsPrimalCoreBeingUsed(accountItem.id);
            if (isBeingUsed)
            {
                unequipButton.SetActive(true);
            }
            else
            {
                unequipButton.SetActive(false);
            }
        }
        else if (itemType.Equals(ItemBaseType.ManaCore.ToString()))
        {
            useButton.SetActive(false);

            openButton.SetActive(false);
            openAllButton.SetActive(false);
            primalCoreButtons.SetActive(true);
            upgradeButton.SetActive(false);
            salvageButton.SetActive(false);

            bool isBeingUsed = AxieSessionHelper.IsManaCoreBeingUsed(accountItem.id);
            if (isBeingUsed)
            {
                unequipButton.SetActive(true);
            }
            else
            {
                unequipButton.SetActive(false);
            }


        }
        else
        {
            // Any other item gets no action buttons.
            useButton.SetActive(false);
            openButton.SetActive(false);
            openAllButton.SetActive(false);
            primalCoreButtons.SetActive(false);
            salvageAllButtons.SetActive(false);
            unequipButton.SetActive(false);
        }
    }

    public void AttemptRemoveEquip()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // RemoveEquip runs only if the player confirms this prompt.
        confirmationController.GetConfirmation("Unequip this from all Teams?", RemoveEquip);
    }

    public void RemoveEquip()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        InlineBusyTarget removeBusyTarget = LobbyBusyButtonUtility.Prepare(unequipButton, "Removing...");
        // Returns without sending when another inventory request already holds the key.
        if (!lobbyController.TryBeginInlineRequest(InventoryMutationRequestKey, removeBusyTarget))
        {
            return;
        }

        // Captured before the request, so the callback updates this item even if the selection
        // changes while the request is in flight.
        pendingUnequipItemRef = selectedAccountItemRef;

        GenericItemRequest request = new GenericItemRequest();
        GenericItemRequestData requestData = new GenericItemRequestData(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id);
        request.data = requestData;

        APIHelper.RemoveEquip(request, CheckRemoveEquipResponseAndRefresh);
    }

    /// <summary>
    /// On success, applies the response without item changes, marks the captured item unequipped,
    /// and refetches account items; the obtained panel titled REMOVED FROM TEAMS shows after that.
    /// On success the refetch path releases the key, so the failure branch releases it itself.
    /// </summary>
    public void CheckRemoveEquipResponseAndRefresh()
    {
        if (APIHelper.instance.removeEquipResponse != null && APIHelper.instance.removeEquipResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(APIHelper.instance.removeEquipResponse.data);
            LobbyMutationHelper.ApplyItemUnequipped(pendingUnequipItemRef);
            RefreshAccountItemsAfterMutation(
                LobbyUiScope.Header | LobbyUiScope.Team | LobbyUiScope.Items | LobbyUiScope.Forge | LobbyUiScope.Season,
                delegate
                {
                    obtainedController.SetObtainedList(APIHelper.instance.removeEquipResponse.data);
                    obtainedController.SetTitle("REMOVED FROM TEAMS");
                    obtainedController.DisplayObtainedPanel();
                    pendingUnequipItemRef = null;
                });
        }
        else
        {
            pendingUnequipItemRef = null;
            lobbyController.EndInlineRequest(InventoryMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.removeEquipResponse != null ? APIHelper.instance.removeEquipResponse.resultMessage : "Unable to unequip the item.");
        }
    }

    public void UseItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // The busy label and button depend on the selected type: an openable item shows Opening...
        // on the Open button, anything else shows Using... on the Use button.
        InlineBusyTarget useBusyTarget = LobbyBusyButtonUtility.Prepare(GetPrimaryUseButtonRoot(), GetPrimaryUseBusyText());
        if (!lobbyController.TryBeginInlineRequest(InventoryMutationRequestKey, useBusyTarget))
        {
            return;
        }

        // A single use always consumes exactly one item.
        pendingUseQuantity = 1;
        pendingUseItemId = selectedAccountItemRef.id;
        APIHelper.UseItem(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id, pendingUseQuantity, CheckUseItemResponseAndRefresh);
    }

    /// <summary>
    /// Routes the Use button by item. Every non-material category other than EnergyPack calls
    /// UseItem for one item. Material items only open other panels here: Essence opens the forge, a
    /// Laboratory feature opens lab research, and a TransCrystal with Parts metadata opens
    /// transfusion.
    /// </summary>
    public void UseConsumableItem()
    {
        if (selectedItemBaseRef.type.Equals("EnergyPack"))
        {
            int dailyEnergyCount = AxieSessionHelper.GetAccountWallet().AccountStat.dailyEnergyCount;
            // The cast truncates the factor toward zero; every EnergyPack needs an Energy metadata
            // for this line to work.
            int energyBonus = (int) selectedItemBaseRef.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Energy).factor;

            // dailyEnergyCount at or below 0 is refused as full energy. With 20 and a pack worth
            // 30 the player is asked to confirm going over the cap; with 50 the pack is used
            // directly.
            if (dailyEnergyCount <= 0)
            {
                lobbyController.DisplayErrorPanel("You have full energy");
            }
            else if (dailyEnergyCount < energyBonus)
            {
                MasterAudio.PlaySoundAndForget("ButtonClick");
                // The confirmation callback is UseItem itself, so confirming sends a single-item
                // use.
                confirmationController.GetConfirmation("Cannot go beyond Energy Cap.<br>Are you sure?", UseItem);
            }
            else
            {
                UseItem();
            }
       
        }
        else if (selectedItemBaseRef.category.Equals(ItemCategory.Material.ToString()))
        {
            if (selectedItemBaseRef.type.EndsWith("Essence"))
            {
                forgeController.DisplayForgePanel();
                return;
            }

            ItemBaseMetadataObj featureMetadata = selectedItemBaseRef.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Feature);
            if (featureMetadata != null && featureMetadata.value.Equals("Laboratory"))
            {
                labResearchController.DisplayLabResearch();
            }

            ItemBaseMetadataObj partsMetadata = selectedItemBaseRef.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Parts);
            if (partsMetadata != null)
            {
                if (selectedItemBaseRef.type.Equals(ItemBaseType.TransCrystal.ToString()))
                {
                    transfusionController.InitiateAndDisplayTranfusion();
                    return;
                }
            }
        }
        else
        {
            UseItem();
        }
    }

    public void UseAllItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        InlineBusyTarget openAllBusyTarget = LobbyBusyButtonUtility.Prepare(openAllButton, "Opening...");
        if (!lobbyController.TryBeginInlineRequest(InventoryMutationRequestKey, openAllBusyTarget))
        {
            return;
        }

        // Opens at most MAX_OPEN_QUANTITY in one request: 120 held sends 120, and 900 held sends
        // 500.
        pendingUseQuantity = selectedAccountItemRef.quantity >= MAX_OPEN_QUANTITY ? MAX_OPEN_QUANTITY : selectedAccountItemRef.quantity;
        pendingUseItemId = selectedAccountItemRef.id;
        APIHelper.UseItem(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id, pendingUseQuantity, CheckUseItemResponseAndRefresh);
    }

    /// <summary>
    /// On success it applies the response and updates the chest counter. It then lowers the session
    /// quantity by the captured id and amount before the lobby refresh, and releases the key before
    /// showing what was obtained. Unlike upgrade, salvage and unequip, it does not refetch account
    /// items from the server.
    /// </summary>
    public void CheckUseItemResponseAndRefresh()
    {
        if (APIHelper.instance.useItemResponse != null && APIHelper.instance.useItemResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponse(APIHelper.instance.useItemResponse.data);
            // The counter check and the quantity reduction both use the captured id, so a
            // selection made while the request was in flight changes neither.
            UpdateUsedItemAccountStat(AxieSessionHelper.GetAccountItemsList().Find(item => item.id == pendingUseItemId), pendingUseQuantity);
            AxieSessionHelper.ReduceAccountItemQuantityByAccountItemId(pendingUseItemId, pendingUseQuantity);
            lobbyController.RefreshUi(
                LobbyUiScope.Header | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Profile | LobbyUiScope.Season, false);
            lobbyController.EndInlineRequest(InventoryMutationRequestKey);
            pendingUseItemId = null;

            obtainedController.SetObtainedList(APIHelper.instance.useItemResponse.data);
            obtainedController.DisplayObtainedPanel();
        }
        else
        {
            pendingUseItemId = null;
            lobbyController.EndInlineRequest(InventoryMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.useItemResponse != null ? APIHelper.instance.useItemResponse.resultMessage : "Unable to use the item.");
        }
    }

    private void UpdateUsedItemAccountStat(AccountItemObj usedItem, int usedQuantity)
    {
        // A null item, a null base or an empty type leaves the counters unchanged.
        if (usedItem == null || usedItem.ItemBase == null || string.IsNullOrEmpty(usedItem.ItemBase.type))
        {
            return;
        }

        // Only types containing PrimalChest move the opened-chest counter, by the quantity used.
        if (usedItem.ItemBase.type.Contains("PrimalChest"))
        {
            AxieSessionHelper.UpdatePrimalChestOpened(usedQuantity);
        }
    }

    public void UpgradeItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        InlineBusyTarget upgradeBusyTarget = LobbyBusyButtonUtility.Prepare(upgradeButtonGroup, "Upgrading...");
        if (!lobbyController.TryBeginInlineRequest(InventoryMutationRequestKey, upgradeBusyTarget))
        {
            return;
        }

        // An upgrade request carries only the wallet and item ids, with no quantity.
        APIHelper.UpgradeItem(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id, CheckUpgradeItemResponseAndRefresh);
    }

    /// <summary>
    /// After the refetch, lists what the upgrade produced. Cores show as equipment with their Grade
    /// value, or an empty grade when that metadata is missing; other items show with their
    /// quantity. The obtained panel opens only when the response lists at least one item.
    /// </summary>
    public void CheckUpgradeItemResponseAndRefresh()
    {
        if (APIHelper.instance.upgradeItemResponse != null && APIHelper.instance.upgradeItemResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(APIHelper.instance.upgradeItemResponse.data);
            RefreshAccountItemsAfterMutation(
                LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Forge | LobbyUiScope.Season,
                delegate
                {
                    List<AccountItemObj> upgradeObtainedItems = APIHelper.instance.upgradeItemResponse.data.obtainedItems;
                    if (upgradeObtainedItems != null && upgradeObtainedItems.Count > 0)
                    {
                        obtainedController.ResetObtainedList();

                        for (int i = 0; i < upgradeObtainedItems.Count; i++)
                        {
                            ItemBaseObj itemObj = AxieDatabaseHelper.GetItemBaseById(upgradeObtainedItems[i].GetItemBaseId());

                            if (itemObj.type.Equals(ItemBaseType.PrimalCore.ToString()) || itemObj.type.Equals(ItemBaseType.ManaCore.ToString()))
                            {
                                AccountItemMetadataObj gradeMetadata = upgradeObtainedItems[i].ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
                                if (gradeMetadata != null)
                                {
                                    obtainedController.SetEquipObtained(itemObj, gradeMetadata.value);
                                }
                                else
                                {
                                    obtainedController.SetEquipObtained(itemObj, "");
                                }
                            }
                            else
                            {
                                obtainedController.SetItemsObtained(itemObj, upgradeObtainedItems[i].quantity);
                            }
                        }

                        obtainedController.DisplayObtainedPanel();
                    }
                });
        }
        else
        {
            lobbyController.EndInlineRequest(InventoryMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.upgradeItemResponse != null ? APIHelper.instance.upgradeItemResponse.resultMessage : "Unable to upgrade the item.");
        }
    }

    public void InitiateSalvageItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Both salvage paths go through the shared confirmation dialog before any request is sent.
        confirmationController.GetConfirmation(SalvageItem);
    }

    public void InitiateSalvageAllItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        confirmationController.GetConfirmation(SalvageAllItem);
    }

    public void SalvageItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        InlineBusyTarget salvageBusyTarget = LobbyBusyButtonUtility.Prepare(salvageButtonGroup, "Salvaging...");
        if (!lobbyController.TryBeginInlineRequest(InventoryMutationRequestKey, salvageBusyTarget))
        {
            return;
        }

        APIHelper.SalvageItem(AxieSessionHelper.GetAccountWallet().id, selectedAccountItemRef.id, CheckSalvageItemResponseAndRefresh);
    }

    /// <summary>
    /// Salvages every core of the selected item's rank in one request. A ManaCore selection gathers
    /// from GetRawManaCoresByRarity, any other from GetRawPrimalCoresByRarity. The first
    /// MAX_SALVAGE_QUANTITY ids are joined with commas and sent where SalvageItem sends a single
    /// id.
    /// </summary>
    public void SalvageAllItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        InlineBusyTarget salvageAllBusyTarget = LobbyBusyButtonUtility.Prepare(salvageAllButtons, "Salvaging...", salvageAllButtonText);
        if (!lobbyController.TryBeginInlineRequest(InventoryMutationRequestKey, salvageAllBusyTarget))
        {
            return;
        }

        // If the rank has no cores listed, this stays empty and the request is still sent with it.
        string coreIds = "";

        //Get the list of rank mcs / pcs
        //If mc, then get all with params select account item ids
        //If pc, then get all with params select account item ids
        //Limit to 100
        if (selectedAccountItemRef.ItemBase.type.Equals(ItemBaseType.ManaCore.ToString()))
        {
            List<ManaCoreObj> mcList = AxieSessionHelper.GetRawManaCoresByRarity(selectedAccountItemRef.ItemBase.rank);

            for (int i = 0; i < mcList.Count; i++)
            {
                // Stops after 100 ids even when more cores of that rank exist.
                if (i >= MAX_SALVAGE_QUANTITY)
                {
                    break;
                }

                // A comma goes before every id but the first, so three cores give a,b,c with no
                // leading or trailing separator.
                if (i > 0)
                {
                    coreIds += ",";
                }

                coreIds = coreIds + mcList[i].accountItemObj.id;
            }
        }
        else
        {
            List<PrimalCoreObj> pcList = AxieSessionHelper.GetRawPrimalCoresByRarity(selectedAccountItemRef.ItemBase.rank);

            for (int i = 0; i < pcList.Count; i++)
            {
                if (i >= MAX_SALVAGE_QUANTITY)
                {
                    break;
                }

                if (i > 0)
                {
                    coreIds += ",";
                }

                coreIds = coreIds + pcList[i].accountItemObj.id;
            }
        }

        APIHelper.SalvageItem(AxieSessionHelper.GetAccountWallet().id, coreIds, CheckSalvageItemResponseAndRefresh);
    }

    /// <summary>
    /// Handles both single and bulk salvage. Cores in the result show without a grade, and other
    /// items with their quantity. Nothing opens when the response lists no obtained items.
    /// </summary>
    public void CheckSalvageItemResponseAndRefresh()
    {
        if (APIHelper.instance.salvageItemResponse != null && APIHelper.instance.salvageItemResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(APIHelper.instance.salvageItemResponse.data);
            RefreshAccountItemsAfterMutation(
                LobbyUiScope.Header | LobbyUiScope.Items | LobbyUiScope.Forge | LobbyUiScope.Season,
                delegate
                {
                    List<AccountItemObj> salvageObtainedItems = APIHelper.instance.salvageItemResponse.data.obtainedItems;
                    if (salvageObtainedItems != null && salvageObtainedItems.Count > 0)
                    {
                        obtainedController.ResetObtainedList();

                        for (int j = 0; j < salvageObtainedItems.Count; j++)
                        {
                            ItemBaseObj itemObj = AxieDatabaseHelper.GetItemBaseById(salvageObtainedItems[j].GetItemBaseId());

                            if (itemObj.type.Equals(ItemBaseType.PrimalCore.ToString()) || itemObj.type.Equals(ItemBaseType.ManaCore.ToString()))
                            {
                                obtainedController.SetEquipObtained(itemObj, "");
                            }
                            else
                            {
                                obtainedController.SetItemsObtained(itemObj, salvageObtainedItems[j].quantity);
                            }
                        }

                        obtainedController.DisplayObtainedPanel();
                    }
                });
        }
        else
        {
            lobbyController.EndInlineRequest(InventoryMutationRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.salvageItemResponse != null ? APIHelper.instance.salvageItemResponse.resultMessage : "Unable to salvage the item.");
        }
    }

    /// <summary>
    /// After a mutation, refetches the full account item list; the callback then decides between a
    /// direct refresh and a deferred resync.
    /// </summary>
    private void RefreshAccountItemsAfterMutation(LobbyUiScope scope, Action onComplete)
    {
        APIHelper.GetAccountItems(AxieSessionHelper.GetAccountWallet().id, delegate
        {
            CheckRefreshAccountItemsAfterMutation(scope, onComplete);
        });
    }

    private string GetPrimaryUseBusyText()
    {
        return IsPrimaryUseOpenAction() ? "Opening..." : "Using...";
    }

    private GameObject GetPrimaryUseButtonRoot()
    {
        return IsPrimaryUseOpenAction() ? openButton : useButton;
    }

    private bool IsPrimaryUseOpenAction()
    {
        // Returns false with no selection or an empty type, which sends the busy state to the Use
        // button.
        if (selectedItemBaseRef == null || string.IsNullOrEmpty(selectedItemBaseRef.type))
        {
            return false;
        }

        return IsOpenableInventoryItemType(selectedItemBaseRef.type);
    }

    private bool IsOpenableInventoryItemType(string type)
    {
        // The test is a substring match, so any type containing PrimalChest, MetaChest, ManaChest
        // or LootBox counts as openable.
        return !string.IsNullOrEmpty(type) && (type.Contains("PrimalChest") || type.Contains("MetaChest") || type.Contains("ManaChest") || type.Contains("LootBox"));
    }

    private void CheckRefreshAccountItemsAfterMutation(LobbyUiScope scope, Action onComplete)
    {
        GetAccountItemsResponseWrapper accountItemsResponseWrapper = APIHelper.instance.getAccountItemsResponseWrapper;
        // Both the wrapper and the inner response must report 0. A missing data or item list then
        // replaces the session items with an empty list.
        if (accountItemsResponseWrapper != null && accountItemsResponseWrapper.resultCode == "0" &&
            accountItemsResponseWrapper.response != null && accountItemsResponseWrapper.response.resultCode == "0")
        {
            AccountItemObjList accountItemObjList = accountItemsResponseWrapper.response.data != null
                ? accountItemsResponseWrapper.response.data.listAccountItems
                : null;
            AxieSessionHelper.SetAccountItemsList(accountItemObjList != null && accountItemObjList.items != null
                ? accountItemObjList.items
                : new List<AccountItemObj>());
            lobbyController.RefreshUi(scope, false);
        }
        else
        {
            // On failure, the scopes are marked dirty and a silent account resync is started
            // instead of refreshing now.
            lobbyController.MarkDirty(scope);
            lobbyController.RefreshAccountAndSyncLobbySilently();
        }

        // The key is released on every path before onComplete, so the obtained panel opens after
        // the busy state has cleared.
        lobbyController.EndInlineRequest(InventoryMutationRequestKey);
        if (onComplete != null)
        {
            onComplete();
        }
    }

    public void DisplaySelectedItemInfo()
    {
        // Does nothing without an info URL, the same case in which RefreshInfoButton hides the
        // button.
        if (selectedItemBaseRef != null && !string.IsNullOrEmpty(selectedItemBaseRef.infoUrl) && lobbyController != null && lobbyController.infoPanelController != null)
        {
            lobbyController.infoPanelController.DisplayInfoPanel(selectedItemBaseRef.infoUrl);
        }
    }

    /// <summary>
    /// Clears any earlier selection first. It then fills the details panel: border, quantity or
    /// grade, art and name (an auction catalog icon may override them), description and stat rows,
    /// followed by the action buttons. A null item or base leaves nothing selected and the panel
    /// hidden.
    /// </summary>
    public void SelectItem(AccountItemObj accountItem, ItemBaseObj itemBase)
    {
        DeselectAllNodes();
        if (accountItem != null && itemBase != null)
        {
            //Select and get all item details
            selectedAccountItemRef = accountItem;
            selectedItemBaseRef = itemBase;

            itemBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);

            if (itemBase.type.Equals(ItemBaseType.PrimalCore.ToString()) || itemBase.type.Equals(ItemBaseType.ManaCore.ToString()))
            {
                AccountItemMetadataObj gradeMetadata = accountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
                // A core shows its Grade value in the quantity slot when the grade factor is
                // positive, and nothing otherwise or when it has no Grade metadata.
                if (gradeMetadata != null && gradeMetadata.factor > 0)
                {
                    itemQuantityText.text = gradeMetadata.value;
                }
                else
                {
                    itemQuantityText.text = "";
                }
            }
            else
            {
                itemQuantityText.text = accountItem.quantity.ToString();
            }

            ProfileIconBaseObj auctionCatalogIcon = MarketplaceHelper.GetAuctionProfileIcon(accountItem);
            MarketplaceHelper.SetAuctionItemArt(itemBorder, itemImage, itemBase, auctionCatalogIcon);

            // When the marketplace returns a catalog icon, its rank and name replace the base
            // item's. A null icon name falls back to the base name through ??.
            itemRankNameText.text = AxieDatabaseHelper.GetItemRankName(auctionCatalogIcon != null ? auctionCatalogIcon.rank : itemBase.rank);
            itemNameText.text = (auctionCatalogIcon != null ? auctionCatalogIcon.name : null) ?? selectedItemBaseRef.name;
            itemDescText.text = selectedItemBaseRef.desc;
            RefreshInfoButton();

            // Every stat row is hidden first, so rows left from an item with more stats do not
            // stay on screen.
            for (int i = 0; i < statRoots.Length; i++)
            {
                statRoots[i].SetActive(false);
            }

            // index counts the rows used by effects, so the enchant row goes in the next free row:
            // with two effects it lands in row 2.
            int index = 0;

            if (itemBase.type.Equals(ItemBaseType.PrimalCore.ToString()))
            {
                PrimalCoreObj pcoreObj = new PrimalCoreObj();
                pcoreObj.ConvertFromAccountItem(accountItem);

                List<PrimalEffectBaseObj> primalEffectBasesList = pcoreObj.GetPrimalEffectBases();
                for (int i = 0; i < primalEffectBasesList.Count; i++)
                {
                    index++;

                    PrimalEffectBaseObj primalEffectBase = primalEffectBasesList[i];
                    PrimalEffectType primalEffectType = primalEffectBase.GetEffectType();

                    statNameTexts[i].text = PrimalCoreDescHelper.GetPrimalCoreDesc(primalEffectBase.GetEffectType());
                    statImages[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                    statValueTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBase.factor);
                    statRoots[i].SetActive(true);
                }

                if (pcoreObj.primalEnchantBase != null && StringUtil.IsNotBlank(pcoreObj.primalEnchantBase.id))
                {
                    PrimalEnchantBaseObj enchantObj = pcoreObj.primalEnchantBase;
                    // Enum.Parse throws unless enchantObj.type is an exact PrimalEnchantType name.
                    PrimalEnchantType enchantType = (PrimalEnchantType)Enum.Parse(typeof(PrimalEnchantType), enchantObj.type);

                    statNameTexts[index].text = SkillDescHelper.GetEnchantTypeName(enchantType);
                    statImages[index].sprite = ResourceHelper.LoadEnchantSprite(enchantObj.type.ToString());
                    statValueTexts[index].text = string.Format("{0}", enchantObj.factor);
                    statRoots[index].SetActive(true);
                }
            }
            else if (itemBase.type.Equals(ItemBaseType.ManaCore.ToString()))
            {
                ManaCoreObj mcoreObj = new ManaCoreObj();
                mcoreObj.ConvertFromAccountItem(accountItem);

                List<ManaCoreEffectBaseObj> manaEffectBasesList = mcoreObj.GetManaCoreEffectBases();
                // Mana core rows stop at statRoots.Length, so effects beyond the available rows
                // are not shown.
                for (int i = 0; i < manaEffectBasesList.Count && i < statRoots.Length; i++)
                {
                    ManaCoreEffectBaseObj manaEffectBase = manaEffectBasesList[i];
                    ManaCoreEffectType manaEffectType = manaEffectBase.GetEffectType();

                    statNameTexts[i].text = manaEffectType.ToString();
                    statImages[i].sprite = ResourceHelper.LoadEffectSprite(manaEffectType.ToString());
                    statValueTexts[i].text = ManaCoreDescHelper.FormatTier(manaEffectBase);
                    statRoots[i].SetActive(true);
                }
            }
            else if (itemBase.type.Equals(ItemBaseType.MorphScroll.ToString()))
            {
                for (int i = 0; i < itemBase.metadatas.items.Length; i++)
                {
                    ItemBaseMetadataObj meta = itemBase.metadatas.items[i];

                    // For the Part entry, the base value and icon are shown first and then replaced
                    // by the part's name and image when the account item has its own Part metadata.
                    if (meta.name.Equals(ItemMetadataName.Part.ToString()))
                    {
                        AccountItemMetadataObj accountMeta = accountItem.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
                        statImages[i].sprite = ResourceHelper.LoadStatSprite(meta.imageUrl);
                        statNameTexts[i].text = meta.name;
                        statValueTexts[i].text = meta.value;

                        if (accountMeta != null)
                        {
                            PartBase pbase = AxieDatabaseHelper.GetPartBase(accountMeta.value);
                            statValueTexts[i].text = pbase.partName;
                            statImages[i].sprite = pbase.image;
                        }
                    }
                    else
                    {
                        statImages[i].sprite = ResourceHelper.LoadStatSprite(meta.imageUrl);
                        statNameTexts[i].text = meta.name;
                        statValueTexts[i].text = meta.value;
                    }

                    statRoots[i].SetActive(true);
                }
            }
            else
            {
                // Other items get one row per base metadata entry, in order, with row i filled
                // from entry i.
                for (int i = 0; i < itemBase.metadatas.items.Length; i++)
                {
                    ItemBaseMetadataObj meta = itemBase.metadatas.items[i];
                    statImages[i].sprite = ResourceHelper.LoadStatSprite(meta.imageUrl);
                    statNameTexts[i].text = meta.name;
                    statValueTexts[i].text = meta.value;

                    statRoots[i].SetActive(true);
                }
            }
            // Runs after selectedItemBaseRef is set, since the material branch of RefreshButton
            // reads it.
            RefreshButton(accountItem);

            detailsPanel.SetActive(true);
            // Recomputes the layout right after the texts change, so the panel has the right size
            // in this frame.
            ForceContentCalculate();
            RefreshVisibleInventoryNodes();
        }
        else
        {
            RefreshVisibleInventoryNodes();
            HideDetails();
        }
    }

    public void HideDetails()
    {
        if (infoButtonRoot != null)
        {
            infoButtonRoot.SetActive(false);
        }
        detailsPanel.SetActive(false);
    }

    public void RefreshInfoButton()
    {
        if (infoButtonRoot != null)
        {
            bool showInfo = selectedItemBaseRef != null && !string.IsNullOrEmpty(selectedItemBaseRef.infoUrl);
            infoButtonRoot.SetActive(showInfo);
        }
    }

    /// <summary>
    /// Disables the layout group and forces a canvas update and horizontal layout on the fitter and
    /// the group. It then enables the group again so it lays out using the new sizes.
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
    /// Sets the tab before filtering, because the filter reads selectedIndex. Both filter arrays
    /// must have the same length; an index outside them leaves every tab unfocused.
    /// </summary>
    public void SelectFilterIndex(int index)
    {
        selectedIndex = index;
        DeselectAllNodes();

        FilterListBasedOnIndex();

        for (int i = 0; i < filterCategoryFocusedObjects.Length; i++)
        {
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

    public void DisplayForgeItem()
    {
        // Passes the selected item to the primal forge panel.
        primalForgeController.DisplayDirectPrimal(selectedAccountItemRef);
    }

    /// <summary>
    /// Rebuilds the displayed list from accountItemList for the current tab, appends EXTRA_QUANTITY
    /// nulls, clears the selection and gives the grid the new count. With 5 matching items the grid
    /// gets 45 entries.
    /// </summary>
    public void FilterListBasedOnIndex()
    {
        displayedAccountItemList.Clear();

        if (accountItemList != null)
        {
            for (int i = 0; i < accountItemList.Count; i++)
            {
                AccountItemObj accountItem = accountItemList[i];
                if (ShouldDisplayAccountItemForSelectedFilter(accountItem))
                {
                    displayedAccountItemList.Add(accountItem);
                }
            }
        }

        for (int i = 0; i < EXTRA_QUANTITY; i++)
        {
            displayedAccountItemList.Add(null);
        }

        selectedAccountItemRef = null;
        selectedItemBaseRef = null;
        GetInventoryGridView().SetItemCount(displayedAccountItemList.Count, true);
    }

    /// <summary>
    /// Tab 0 shows every item and the mana rune tab shows only ManaCore types. Other tabs match the
    /// database index of the item's category. ManaCore items are also kept out of the PrimalCore
    /// tab even when their category matches it.
    /// </summary>
    private bool ShouldDisplayAccountItemForSelectedFilter(AccountItemObj accountItem)
    {
        if (accountItem == null || accountItem.ItemBase == null)
        {
            return false;
        }

        if (selectedIndex == 0)
        {
            return true;
        }

        if (selectedIndex == ManaRuneFilterIndex)
        {
            return IsManaRuneItem(accountItem);
        }

        int accountItemCategoryIndex = AxieDatabaseHelper.GetItemCategoryIndexByName(accountItem.ItemBase.category);
        if (accountItemCategoryIndex != selectedIndex)
        {
            return false;
        }

        int primalCoreCategoryIndex = AxieDatabaseHelper.GetItemCategoryIndexByName(ItemCategory.PrimalCore.ToString());
        if (selectedIndex == primalCoreCategoryIndex && IsManaRuneItem(accountItem))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Requires an exact match on the ManaCore type name, unlike the substring test used for
    /// chests.
    /// </summary>
    private bool IsManaRuneItem(AccountItemObj accountItem)
    {
        return accountItem != null &&
            accountItem.ItemBase != null &&
            !string.IsNullOrEmpty(accountItem.ItemBase.type) &&
            accountItem.ItemBase.type.Equals(ItemBaseType.ManaCore.ToString());
    }
}
