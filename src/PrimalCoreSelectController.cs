/*
 * Drives the primal core picker overlay for one team slot. RefreshPrimalCoreSelection pulls the
 * session's core list, sorts it for display, keeps the list positions that pass the current effect
 * filter, and hands that count to a VirtualizedGridView. The grid calls BindPrimalCoreCell and
 * ClearPrimalCoreCell as it reuses cell objects while scrolling. Each bound cell gets its button
 * state from ApplySelectionStatus, which compares the core with the edit team's chosen core ids in
 * the session. Node clicks come back into SelectPrimalCore or DeselectSlot, which write the
 * session and then redraw the visible cells and the team screens.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PrimalCoreSelectController : MonoBehaviour
{
    public GameObject primalCoreSelectRoot;
    public ScrollRect scrollRect;
    public GameObject primalCoreContentRoot;
    public GameObject primalCoreSelectPrefab;
    public TextMeshProUGUI effectFilterText;

    /// <summary>
    /// Position in AxieDatabaseHelper's primal effect filter list. The filter label and the effect
    /// value used for filtering are both read at this position, and the prev and next handlers keep
    /// it in range by wrapping.
    /// </summary>
    public int filterEffectIndex = 0;

    /// <summary>
    /// Controllers of the cells bound since the last refresh. A reused cell is added only once, and
    /// the list is replaced with an empty one on each refresh or clear.
    /// </summary>
    public List<PrimalCoreSelectNodeController> primalCoreSelectNodeControllers;
    public List<PrimalCoreObj> primalCoreList;
    /// <summary>
    /// Positions into primalCoreList that pass the filter, in display order, so a grid cell's
    /// visible index is a position in this list. With five cores where only the second and fifth
    /// match, this holds 1 and 4, and visible index 1 maps to core 4.
    /// </summary>
    private readonly List<int> displayedPrimalCoreIndexes = new List<int>();
    private VirtualizedGridView primalCoreGridView;
    public EditTeamController editTeamController;
    public AxieEquipmentController axieEquipmentController;
    public int slotIndex;

    public void InitializePrimalCoreSelection(int slotIndex)
    {
        // Opening always starts on the first filter, so a filter picked on an earlier visit does
        // not carry over.
        this.filterEffectIndex = 0;
        this.RefreshFilterText();
        this.RefreshPrimalCoreSelection(slotIndex);
    }

    public void RefreshPrimalCoreSelection(int slotIndex)
    {
        this.slotIndex = slotIndex;

        //clean
        this.RemoveAllNodes();

        // Positions stored below and in each cell refer to this sorted list, not to the session's
        // own order.
        this.primalCoreList = PrimalCoreFavouriteHelper.SortForUi(AxieSessionHelper.GetPrimalCoreList());

        //reset
        this.primalCoreSelectNodeControllers = new();

        // fetch rules
        var effectValue = AxieDatabaseHelper.GetPrimalEffectFilterValue(this.filterEffectIndex);

        // filter
        this.displayedPrimalCoreIndexes.Clear();
        for (var index = 0; index < this.primalCoreList.Count; index++)
        {
            var curPrimalCore = this.primalCoreList[index];
            // Null entries are never shown, so later lookups through the displayed positions only
            // reach real cores.
            if (curPrimalCore == null ||
                !this.ShouldShowPrimalCore(curPrimalCore, effectValue))
            {
                continue;
            }

            this.displayedPrimalCoreIndexes.Add(index);
        }

        // The grid only learns how many cells exist. Each cell's content is filled later, when
        // BindPrimalCoreCell is called for it.
        this.GetPrimalCoreGridView().SetItemCount(this.displayedPrimalCoreIndexes.Count, true);

        // Show
        this.DisplayPrimalCoreSelect();
    }

    /// <summary>
    /// Re-applies button states to the cells now on screen. Cells scrolled out of view get their
    /// state when the grid next binds them.
    /// </summary>
    public void RefreshSelectionStatus()
    {
        var sessionSelectedPrimalCoreIds = AxieSessionHelper.GetCurrentEditTeamPrimalCoreIds();
        var currentSlotPrimalCoreId = sessionSelectedPrimalCoreIds[this.slotIndex];
        if (this.primalCoreGridView == null)
        {
            return;
        }

        this.primalCoreGridView.ForEachVisibleCell((cell, visibleIndex) =>
        {
            var controller = cell.GetComponent<PrimalCoreSelectNodeController>();
            this.ApplySelectionStatus(controller, visibleIndex, sessionSelectedPrimalCoreIds, currentSlotPrimalCoreId);
        });
    }

    public void ForceScrollRectMin()
    {
        this.GetPrimalCoreGridView().ScrollToStart();
    }

    public void RemoveAllNodes()
    {
        this.GetPrimalCoreGridView().ClearItems(false);
        this.displayedPrimalCoreIndexes.Clear();

        //reset
        this.primalCoreSelectNodeControllers = new();
    }

    /// <summary>
    /// Finds the grid component on the content root and adds one if it is absent. It hands over the
    /// scroll rect, prefab and the bind and clear callbacks on every access, so any public entry
    /// point can run first without a separate setup step.
    /// </summary>
    private VirtualizedGridView GetPrimalCoreGridView()
    {
        if (this.primalCoreGridView == null)
        {
            this.primalCoreGridView = this.primalCoreContentRoot.GetComponent<VirtualizedGridView>();
            if (this.primalCoreGridView == null)
            {
                this.primalCoreGridView = this.primalCoreContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        this.primalCoreGridView.Initialize(
            this.scrollRect,
            this.primalCoreContentRoot,
            this.primalCoreSelectPrefab,
            this.BindPrimalCoreCell,
            null,
            this.ClearPrimalCoreCell);
        return this.primalCoreGridView;
    }

    /// <summary>
    /// Called by the grid for each cell it shows. A visible index outside the displayed positions
    /// maps to list index -1 and a null core, which leaves the node blank. The node keeps the list
    /// index, so its equip action later selects by position in primalCoreList.
    /// </summary>
    private void BindPrimalCoreCell(GameObject cell, int visibleIndex)
    {
        var controller = cell.GetComponent<PrimalCoreSelectNodeController>();
        var listIndex = visibleIndex >= 0 && visibleIndex < this.displayedPrimalCoreIndexes.Count
            ? this.displayedPrimalCoreIndexes[visibleIndex]
            : -1;
        var primalCore = listIndex >= 0 && listIndex < this.primalCoreList.Count
            ? this.primalCoreList[listIndex]
            : null;
        controller.SetPrimalCore(this, primalCore, listIndex);

        var sessionSelectedPrimalCoreIds = AxieSessionHelper.GetCurrentEditTeamPrimalCoreIds();
        var currentSlotPrimalCoreId = sessionSelectedPrimalCoreIds[this.slotIndex];
        this.ApplySelectionStatus(controller, visibleIndex, sessionSelectedPrimalCoreIds, currentSlotPrimalCoreId);
        if (!this.primalCoreSelectNodeControllers.Contains(controller))
        {
            this.primalCoreSelectNodeControllers.Add(controller);
        }
    }

    /// <summary>
    /// Called by the grid when a cell leaves use. Passing a null core blanks the node and hides all
    /// its buttons.
    /// </summary>
    private void ClearPrimalCoreCell(GameObject cell)
    {
        cell.GetComponent<PrimalCoreSelectNodeController>().SetPrimalCore(this, null, -1);
    }

    /// <summary>
    /// Picks one state per cell in priority order. The core already in this slot shows selected
    /// with remove; a core on sale shows only the on-sale marker; a core chosen in another slot
    /// shows in use; anything else shows equip. Every branch sets all five flags, because a reused
    /// cell may still show the previous core's state.
    /// </summary>
    private void ApplySelectionStatus(
        PrimalCoreSelectNodeController controller,
        int visibleIndex,
        List<string> sessionSelectedPrimalCoreIds,
        string currentSlotPrimalCoreId)
    {
        var listIndex = visibleIndex >= 0 && visibleIndex < this.displayedPrimalCoreIndexes.Count
            ? this.displayedPrimalCoreIndexes[visibleIndex]
            : -1;
        if (listIndex < 0 || listIndex >= this.primalCoreList.Count)
        {
            controller.SetSelected(false);
            controller.SetRemove(false);
            controller.SetInUse(false);
            controller.SetEquip(false);
            controller.SetOnSale(false);
            return;
        }

        var curPrimalCore = this.primalCoreList[listIndex];
        var curPrimalCoreId = curPrimalCore.accountItemObj.id;
        if (curPrimalCoreId.Equals(currentSlotPrimalCoreId))
        {
            controller.SetSelected(true);
            controller.SetRemove(true);
            controller.SetEquip(false);
            controller.SetInUse(false);
            controller.SetOnSale(false);
            return;
        }

        if (curPrimalCore.accountItemObj.IsOnSale())
        {
            controller.SetOnSale(true);
            controller.SetSelected(false);
            controller.SetRemove(false);
            controller.SetInUse(false);
            controller.SetEquip(false);
            return;
        }

        var isUsed = sessionSelectedPrimalCoreIds.Contains(curPrimalCoreId);
        controller.SetSelected(false);
        controller.SetRemove(false);
        controller.SetInUse(isUsed);
        controller.SetEquip(!isUsed);
        controller.SetOnSale(false);
    }

    /// <summary>
    /// The None filter value shows every core. Otherwise a core is shown when any of its effects
    /// has the chosen type, and a core with no effect list never passes.
    /// </summary>
    private bool ShouldShowPrimalCore(PrimalCoreObj primalCore, PrimalEffectType effectValue)
    {
        if (effectValue.Equals(PrimalEffectType.None))
        {
            return true;
        }

        if (primalCore.primalEffectBases == null)
        {
            return false;
        }

        foreach (var effectBase in primalCore.primalEffectBases)
        {
            if (effectValue.Equals(effectBase.GetEffectType()))
            {
                return true;
            }
        }

        return false;
    }

    // Select a live in-overlay target for guidance centering: the first
    // displayed primal core that can be equipped, scrolled into view.
    public RectTransform GetGuidanceFirstEquippablePrimalTarget()
    {
        if (this.displayedPrimalCoreIndexes.Count <= 0 || this.primalCoreList == null)
        {
            return null;
        }

        var selectedPrimalCoreIds = AxieSessionHelper.GetCurrentEditTeamPrimalCoreIds();
        var currentSlotIndex = this.slotIndex >= 0 && this.slotIndex < selectedPrimalCoreIds.Count
            ? this.slotIndex
            : -1;
        var currentSlotPrimalCoreId = currentSlotIndex >= 0 ? selectedPrimalCoreIds[currentSlotIndex] : null;
        var visibleTargetIndex = -1;
        PrimalCoreObj targetPrimalCore = null;
        for (var index = 0; index < this.displayedPrimalCoreIndexes.Count; index++)
        {
            // The virtualized cell stores a stable account-list index, not a
            // display index. Equip may only target an unused, not-on-sale
            // primal core.
            var listIndex = this.displayedPrimalCoreIndexes[index];
            if (listIndex < 0 || listIndex >= this.primalCoreList.Count)
            {
                continue;
            }

            var primalCore = this.primalCoreList[listIndex];
            if (primalCore == null || primalCore.accountItemObj == null)
            {
                continue;
            }

            var primalCoreId = primalCore.accountItemObj.id;
            if (primalCore.accountItemObj.IsOnSale() ||
                string.Equals(primalCoreId, currentSlotPrimalCoreId) ||
                selectedPrimalCoreIds.Contains(primalCoreId))
            {
                continue;
            }

            visibleTargetIndex = index;
            targetPrimalCore = primalCore;
            break;
        }

        if (visibleTargetIndex < 0 || targetPrimalCore == null)
        {
            return null;
        }

        // Scrolling first gives the target row a live cell before the visible cells are searched.
        this.GetPrimalCoreGridView().ScrollToIndex(visibleTargetIndex);

        // VirtualizedGridView reuses GameObjects while scrolling, so never
        // cache a component from the requested row after a refresh. Re-read the
        // live visible cell back by account id before returning its Equip button.
        PrimalCoreSelectNodeController targetNode = null;
        this.GetPrimalCoreGridView().ForEachVisibleCell((cell, visibleIndex) =>
        {
            if (visibleIndex != visibleTargetIndex || targetNode != null)
            {
                return;
            }

            var controller = cell.GetComponent<PrimalCoreSelectNodeController>();
            if (controller != null &&
                controller.primalCoreRef != null &&
                controller.primalCoreRef.accountItemObj != null &&
                controller.primalCoreRef.accountItemObj.id.Equals(targetPrimalCore.accountItemObj.id))
            {
                targetNode = controller;
            }
        });

        // Returns nothing unless the found cell's equip button is active, so guidance never points
        // at a hidden button.
        if (targetNode == null || targetNode.equipButton == null || !targetNode.equipButton.activeInHierarchy)
        {
            return null;
        }

        return targetNode.equipButton.GetComponent<RectTransform>();
    }

    // Locate the Primal Cores overlay's visible close affordance without
    // guessing a child object path.
    public RectTransform GetGuidanceCloseTarget()
    {
        var closeButton = this.FindButtonWithPersistentMethod(this.primalCoreSelectRoot, "ClosePrimalCoreSelect");
        return closeButton != null ? closeButton.GetComponent<RectTransform>() : null;
    }

    /// <summary>
    /// Searches every child button, inactive ones included, but only accepts buttons that are
    /// active in the hierarchy and whose onClick has a persistent listener with the given method
    /// name. A match whose listener targets this controller wins at once. Otherwise the first
    /// matching button is returned, or null if none matches.
    /// </summary>
    private Button FindButtonWithPersistentMethod(GameObject root, string methodName)
    {
        if (root == null || string.IsNullOrEmpty(methodName))
        {
            return null;
        }

        var buttons = root.GetComponentsInChildren<Button>(true);
        Button firstTargetedButton = null;
        for (var index = 0; index < buttons.Length; index++)
        {
            var button = buttons[index];
            if (button == null || button.onClick == null || !button.gameObject.activeInHierarchy)
            {
                continue;
            }

            var persistentCount = button.onClick.GetPersistentEventCount();
            for (var listenerIndex = 0; listenerIndex < persistentCount; listenerIndex++)
            {
                if (!string.Equals(button.onClick.GetPersistentMethodName(listenerIndex), methodName))
                {
                    continue;
                }

                if (button.onClick.GetPersistentTarget(listenerIndex) == this)
                {
                    return button;
                }

                if (firstTargetedButton == null)
                {
                    firstTargetedButton = button;
                }
            }
        }

        return firstTargetedButton;
    }

    public void RefreshFilterText()
    {
        this.effectFilterText.text = AxieDatabaseHelper.GetPrimalEffectFilters()[this.filterEffectIndex];
    }

    /// <summary>
    /// Steps back through the filters and wraps from the first to the last, so with four filters 0
    /// becomes 3. The list is then rebuilt under the new filter for the same slot.
    /// </summary>
    public void PrevEffectFilter()
    {
        this.filterEffectIndex--;
        if (this.filterEffectIndex < 0)
        {
            this.filterEffectIndex = AxieDatabaseHelper.GetPrimalEffectFilters().Length - 1;
        }
        this.RefreshFilterText();
        this.RefreshPrimalCoreSelection(this.slotIndex);
    }

    /// <summary>
    /// Steps forward and wraps from the last filter back to 0, then rebuilds the list for the same
    /// slot.
    /// </summary>
    public void NextEffectFilter()
    {
        this.filterEffectIndex++;
        if (this.filterEffectIndex >= AxieDatabaseHelper.GetPrimalEffectFilters().Length)
        {
            this.filterEffectIndex = 0;
        }

        this.RefreshFilterText();
        this.RefreshPrimalCoreSelection(this.slotIndex);
    }

    /// <summary>
    /// The index is a position in primalCoreList as stored by the node, not a visible grid index.
    /// After the session is written, the visible cells are redrawn, then the equipment view and the
    /// team's effects are reloaded to match the new choice.
    /// </summary>
    public void SelectPrimalCore(int primalCoreIndex)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        AxieSessionHelper.SetCurrentEditTeamPrimalCore(this.slotIndex, this.primalCoreList[primalCoreIndex].accountItemObj.id);

        this.RefreshSelectionStatus();

        axieEquipmentController.RefreshPrimalCore();
        editTeamController.ReloadPrimalCoreEffects();
    }

    public void DeselectSlot()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        // The text value "null" is written as this slot's core id, followed by the same redraw
        // steps as SelectPrimalCore.
        AxieSessionHelper.SetCurrentEditTeamPrimalCore(this.slotIndex, "null");

        this.RefreshSelectionStatus();

        axieEquipmentController.RefreshPrimalCore();
        editTeamController.ReloadPrimalCoreEffects();
    }

    /// <summary>
    /// Plays the click sound on every call, including each rebuild after a filter change. Visible
    /// cells are redrawn only if the grid already exists.
    /// </summary>
    public void DisplayPrimalCoreSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        this.primalCoreSelectRoot.SetActive(true);
        if (this.primalCoreGridView != null)
        {
            this.primalCoreGridView.RefreshVisibleCells();
        }
    }

    public void ClosePrimalCoreSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        this.HidePrimalCoreSelect();
    }

    public void HidePrimalCoreSelect()
    {
        this.primalCoreSelectRoot.SetActive(false);
    }
}
