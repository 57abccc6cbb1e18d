/*
 * Shows the crystal picker for one slot of a creature in the team being edited, where the player
 * can equip a crystal or clear the slot. RefreshMetaSelection reloads the owned crystals in
 * favourite-aware order and keeps only those matching the creature's affinity and the current
 * effect filter. Their positions are stored in displayedMetaIndexes. The virtualized grid asks
 * BindMetaCell to fill only the cells in view, mapping each visible position back to a list
 * position, and ApplySelectionStatus picks each cell's button by comparing the crystal with the
 * team ids held in the session. Equipping or clearing writes to the session, then refreshes the
 * cells, the equipment view and the team's effects.
 */
using DarkTonic.MasterAudio;
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetaSelectController : MonoBehaviour
{
    public GameObject metaSelectRoot;

    public ScrollRect scrollRect;
    public GameObject metaContentRoot;
    public GameObject metaSelectPrefab;

    public TextMeshProUGUI effectFilterText;
    /// <summary>
    /// Position in the helper's effect filter list. It is set to zero on every opening, and the
    /// arrows wrap it round at both ends.
    /// </summary>
    public int filterEffectIndex;

    /// <summary>
    /// Cells that have been bound at least once. Grid cells are reused, so each appears here once
    /// however many crystals it has shown.
    /// </summary>
    public List<MetaSelectNodeController> metaSelectNodeControllers;
    public List<MetaObj> metaList;
    /// <summary>
    /// Maps a visible grid position to a position in metaList. If only crystals 0, 3 and 4 pass the
    /// filter, this holds [0, 3, 4] and visible cell 1 shows metaList[3].
    /// </summary>
    private readonly List<int> displayedMetaIndexes = new List<int>();
    private VirtualizedGridView metaGridView;

    //edit team controller
    public EditTeamController editTeamController;
    public AxieEquipmentController axieEquipmentController;

    public int slotIndex;
    public Axie axieRef;

    public void InitializeMetaSelection(int slotIndex, Axie axieRef)
    {
        // Every opening starts at the first filter, whatever was chosen last time.
        filterEffectIndex = 0;
        RefreshFilterText();
        RefreshMetaSelection(slotIndex, axieRef);
    }

    public void RefreshMetaSelection(int slotIndex, Axie axieRef)
    {
        this.axieRef = axieRef;
        this.slotIndex = slotIndex;

        // The grid and the index map are emptied before metaList is replaced. The item count is
        // set only after the new map is built.
        RemoveAllNodes();

        metaList = MetaCrystalFavouriteHelper.SortForUi(AxieSessionHelper.GetMetaList());
        metaSelectNodeControllers = new List<MetaSelectNodeController>();

        // The filter index becomes an effect type; None lets every crystal of the right affinity
        // through.
        MetaTraitType effectValue = AxieDatabaseHelper.GetMetaEffectFilterValue(filterEffectIndex);
        displayedMetaIndexes.Clear();

        for (int metaIndex = 0; metaIndex < metaList.Count; metaIndex++)
        {
            MetaObj meta = metaList[metaIndex];

            if (meta == null || !ShouldShowMeta(meta, effectValue))
            {
                continue;
            }

            displayedMetaIndexes.Add(metaIndex);
        }

        // The grid learns only how many cells exist; their contents are pulled later through
        // BindMetaCell.
        GetMetaGridView().SetItemCount(displayedMetaIndexes.Count);
        DisplayMetaSelect();
    }

    public void RefreshSelectionStatus()
    {
        // The session list is indexed by slot, so slotIndex has to be within it here.
        List<string> sessionSelectedMetaIds = AxieSessionHelper.GetCurrentEditTeamMetaIds();
        string currentSlotMetaId = sessionSelectedMetaIds[slotIndex];

        if (metaGridView == null)
        {
            return;
        }

        // Only cells now in view are updated; cells that scroll in later get their status from
        // BindMetaCell.
        metaGridView.ForEachVisibleCell((cell, visibleIndex) =>
        {
            MetaSelectNodeController controller = cell.GetComponent<MetaSelectNodeController>();
            ApplySelectionStatus(controller, visibleIndex, sessionSelectedMetaIds, currentSlotMetaId);
        });
    }

    #region Scroll / Filter

    public void ForceScrollRectMin()
    {
        GetMetaGridView().ScrollToStart();
    }

    public void RemoveAllNodes()
    {
        GetMetaGridView().ClearItems();
        displayedMetaIndexes.Clear();
        metaSelectNodeControllers = new List<MetaSelectNodeController>();
    }

    private VirtualizedGridView GetMetaGridView()
    {
        if (metaGridView == null)
        {
            metaGridView = metaContentRoot.GetComponent<VirtualizedGridView>();
            if (metaGridView == null)
            {
                metaGridView = metaContentRoot.AddComponent<VirtualizedGridView>();
            }
        }

        // Initialize runs on every access, not only on creation, each time with the same scroll
        // rect, content root, prefab, and bind and clear callbacks.
        metaGridView.Initialize(
            scrollRect,
            metaContentRoot,
            metaSelectPrefab,
            BindMetaCell,
            null,
            ClearMetaCell);

        return metaGridView;
    }

    private void BindMetaCell(GameObject cell, int visibleIndex)
    {
        MetaSelectNodeController metaSelectNodeController = cell.GetComponent<MetaSelectNodeController>();
        // A visible position outside the map becomes -1, and a source position outside metaList
        // becomes a null crystal, so SetMeta draws the cell blank.
        int sourceIndex = visibleIndex >= 0 && visibleIndex < displayedMetaIndexes.Count ? displayedMetaIndexes[visibleIndex] : -1;
        MetaObj meta = sourceIndex >= 0 && sourceIndex < metaList.Count ? metaList[sourceIndex] : null;

        metaSelectNodeController.SetMeta(this, meta, sourceIndex);

        List<string> sessionSelectedMetaIds = AxieSessionHelper.GetCurrentEditTeamMetaIds();
        string currentSlotMetaId = sessionSelectedMetaIds[slotIndex];
        // Status is applied after SetMeta because SetMeta's reset switches all four buttons off.
        ApplySelectionStatus(metaSelectNodeController, visibleIndex, sessionSelectedMetaIds, currentSlotMetaId);

        // The Contains check keeps a reused cell from being listed twice.
        if (!metaSelectNodeControllers.Contains(metaSelectNodeController))
        {
            metaSelectNodeControllers.Add(metaSelectNodeController);
        }
    }

    private void ClearMetaCell(GameObject cell)
    {
        MetaSelectNodeController metaSelectNodeController = cell.GetComponent<MetaSelectNodeController>();
        // An unbound cell gets a null crystal and index -1, which leaves it blank with no buttons.
        metaSelectNodeController.SetMeta(this, null, -1);
    }

    private void ApplySelectionStatus(
        MetaSelectNodeController controller,
        int visibleIndex,
        List<string> sessionSelectedMetaIds,
        string currentSlotMetaId)
    {
        // Out-of-range cells show no button at all.
        int sourceIndex = visibleIndex >= 0 && visibleIndex < displayedMetaIndexes.Count ? displayedMetaIndexes[visibleIndex] : -1;
        if (sourceIndex < 0 || sourceIndex >= metaList.Count)
        {
            controller.SetSelected(false);
            controller.SetRemove(false);
            controller.SetInUse(false);
            controller.SetEquip(false);
            controller.SetOnSale(false);
            return;
        }

        MetaObj meta = metaList[sourceIndex];
        string cellMetaId = meta.accountItemObj.id;

        // The rules are checked in order. The crystal already in this slot shows Remove, even if
        // it is listed. Otherwise a listed crystal shows On Sale. Otherwise a crystal held by any
        // slot of the team shows In Use, and the rest show Equip. So a crystal equipped in another
        // slot of this team shows In Use.
        if (cellMetaId.Equals(currentSlotMetaId))
        {
            controller.SetSelected(true);
            controller.SetRemove(true);
            controller.SetEquip(false);
            controller.SetInUse(false);
            controller.SetOnSale(false);
        }
        else if (meta.accountItemObj.IsOnSale())
        {
            controller.SetSelected(false);
            controller.SetRemove(false);
            controller.SetInUse(false);
            controller.SetEquip(false);
            controller.SetOnSale(true);
        }
        else
        {
            bool isAlreadyUsed = sessionSelectedMetaIds.Contains(cellMetaId);
            controller.SetSelected(false);
            controller.SetRemove(false);
            controller.SetInUse(isAlreadyUsed);
            controller.SetEquip(!isAlreadyUsed);
            controller.SetOnSale(false);
        }
    }

    private bool ShouldShowMeta(MetaObj meta, MetaTraitType effectValue)
    {
        MetaBaseObj metaBaseRef = meta.metaBaseObj;

        // A crystal is hidden unless its affinity name parses to the same gem type as the
        // creature's base affinity.
        AxieGemType axieAffinity = axieRef.axieBase.baseAffinity;
        AxieGemType metaAffinity = (AxieGemType)System.Enum.Parse(typeof(AxieGemType), metaBaseRef.affinity);

        if (!axieAffinity.Equals(metaAffinity))
        {
            return false;
        }

        if (effectValue.Equals(MetaTraitType.None))
        {
            return true;
        }

        // Both the regular traits and the specials are searched, and one match in either list is
        // enough.
        if (meta.traits != null)
        {
            foreach (MetaTraitObj trait in meta.traits)
            {
                if (effectValue.Equals(trait.GetMetaTraitType()))
                {
                    return true;
                }
            }
        }

        if (meta.specials != null)
        {
            foreach (MetaTraitObj special in meta.specials)
            {
                if (effectValue.Equals(special.GetMetaTraitType()))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Scrolls the grid so the first crystal the player could equip is in view, then returns its
    /// Equip button's rect. Returns null when there is no such crystal or its button is not shown.
    /// </summary>
    public RectTransform GetGuidanceFirstEquippableMetaTarget()
    {
        if (displayedMetaIndexes.Count <= 0 || metaList == null)
        {
            return null;
        }

        // This reader checks slotIndex against the session list and treats an out-of-range slot as
        // empty.
        List<string> sessionSelectedMetaIds = AxieSessionHelper.GetCurrentEditTeamMetaIds();
        string currentSlotMetaId = slotIndex >= 0 && slotIndex < sessionSelectedMetaIds.Count
            ? sessionSelectedMetaIds[slotIndex]
            : null;

        int visibleTargetIndex = -1;
        int sourceTargetIndex = -1;

        for (int displayIndex = 0; displayIndex < displayedMetaIndexes.Count; displayIndex++)
        {
            int sourceIndex = displayedMetaIndexes[displayIndex];
            if (sourceIndex < 0 || sourceIndex >= metaList.Count)
            {
                continue;
            }

            MetaObj meta = metaList[sourceIndex];
            if (meta == null || meta.accountItemObj == null)
            {
                continue;
            }

            if (!MetaHelper.IsMetaCompatibleWithAxie(meta, axieRef))
            {
                continue;
            }

            string metaId = meta.accountItemObj.id;
            // Crystals that are listed, already in this slot, or used anywhere on the team are
            // skipped; these are the ones whose cell shows no Equip button.
            if (meta.accountItemObj.IsOnSale()
                || string.Equals(metaId, currentSlotMetaId)
                || sessionSelectedMetaIds.Contains(metaId))
            {
                continue;
            }

            visibleTargetIndex = displayIndex;
            sourceTargetIndex = sourceIndex;
            break;
        }

        if (visibleTargetIndex < 0 || sourceTargetIndex < 0)
        {
            return null;
        }

        // Scrolling first gets the target cell bound, so the search below can find it among the
        // visible cells.
        GetMetaGridView().ScrollToIndex(visibleTargetIndex);

        MetaSelectNodeController targetNode = null;
        GetMetaGridView().ForEachVisibleCell((cell, visibleIndex) =>
        {
            if (visibleIndex != visibleTargetIndex || targetNode != null)
            {
                return;
            }

            MetaSelectNodeController controller = cell.GetComponent<MetaSelectNodeController>();
            // The cell's stored index is also compared with the source position, so a reused cell
            // still showing another crystal is not taken.
            if (controller != null && controller.index == sourceTargetIndex)
            {
                targetNode = controller;
            }
        });

        if (targetNode == null || targetNode.equipButton == null || !targetNode.equipButton.activeInHierarchy)
        {
            return null;
        }

        return targetNode.equipButton.GetComponent<RectTransform>();
    }

    public RectTransform GetGuidanceCloseTarget()
    {
        Button closeButton = FindButtonWithPersistentMethod(metaSelectRoot, nameof(CloseMetaSelect));
        if (closeButton == null)
        {
            return null;
        }

        return closeButton.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Finds an active button whose inspector-wired click list calls methodName. A button wired to
    /// this very component wins; otherwise the first button wired to that method name on any target
    /// is returned. Returns null if no button matches.
    /// </summary>
    private Button FindButtonWithPersistentMethod(GameObject root, string methodName)
    {
        if (root == null || string.IsNullOrEmpty(methodName))
        {
            return null;
        }

        Button[] buttons = root.GetComponentsInChildren<Button>(true);
        Button fallbackButton = null;
        for (int i = 0; i < buttons.Length; i++)
        {
            Button button = buttons[i];
            if (button == null || button.onClick == null || !button.gameObject.activeInHierarchy)
            {
                continue;
            }

            int persistentCount = button.onClick.GetPersistentEventCount();
            for (int eventIndex = 0; eventIndex < persistentCount; eventIndex++)
            {
                if (!string.Equals(button.onClick.GetPersistentMethodName(eventIndex), methodName))
                {
                    continue;
                }

                if (button.onClick.GetPersistentTarget(eventIndex) == this)
                {
                    return button;
                }

                if (fallbackButton == null)
                {
                    fallbackButton = button;
                }
            }
        }

        return fallbackButton;
    }

    /// <summary>
    /// The filter index has to lie within the helper's filter list; the arrow handlers keep it
    /// there.
    /// </summary>
    public void RefreshFilterText()
    {
        effectFilterText.text = AxieDatabaseHelper.GetMetaEffectFilters()[filterEffectIndex];
    }

    /// <summary>
    /// Stepping back from the first filter wraps to the last, then the list is rebuilt for the same
    /// slot and creature.
    /// </summary>
    public void PrevEffectFilter()
    {
        filterEffectIndex--;

        if (filterEffectIndex < 0)
        {
            filterEffectIndex = AxieDatabaseHelper.GetMetaEffectFilters().Length - 1;
        }

        RefreshFilterText();
        RefreshMetaSelection(slotIndex, axieRef);
    }

    public void NextEffectFilter()
    {
        filterEffectIndex++;

        if (filterEffectIndex >= AxieDatabaseHelper.GetMetaEffectFilters().Length)
        {
            filterEffectIndex = 0;
        }

        RefreshFilterText();
        RefreshMetaSelection(slotIndex, axieRef);
    }
    #endregion

    #region Listeners
    public void SelectMeta(int metaIndex)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        // metaIndex is a position in metaList as stored by the cell, not a visible grid position.
        AxieSessionHelper.SetCurrentEditTeamMeta(slotIndex, metaList[metaIndex].accountItemObj.id);

        // The session is written first, then this panel, the equipment view and the team effects
        // are refreshed, so each refresh reads the new choice.
        RefreshSelectionStatus();
        axieEquipmentController.RefreshMeta();

        editTeamController.ReloadMetaEffects();
    }

    public void DeselectSlot()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        // The slot is cleared by storing the text "null" as its crystal id.
        AxieSessionHelper.SetCurrentEditTeamMeta(slotIndex, "null");

        RefreshSelectionStatus();
        axieEquipmentController.RefreshMeta();

        editTeamController.ReloadMetaEffects();
    }

    public void DisplayMetaSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        metaSelectRoot.SetActive(true);

        // The grid may not exist yet on the first opening; when it does, refreshing rebinds the
        // visible cells with current status.
        if (metaGridView != null)
        {
            metaGridView.RefreshVisibleCells();
        }
    }

    public void CloseMetaSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        HideMetaSelect();
    }

    /// <summary>
    /// Unlike CloseMetaSelect, this plays no sound.
    /// </summary>
    public void HideMetaSelect()
    {
        metaSelectRoot.SetActive(false);
    }
    #endregion
}
