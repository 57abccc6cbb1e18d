/*
 * Runs the mana rune forge screen: a virtualized grid of the player's runes filtered by effect,
 * colour and grade, the selected rune's details and tier rows, and upgrade, reset, salvage and
 * unequip actions sent to the server. Display and filter changes go through RefreshManaList, which
 * rebuilds the shown list and reselects a rune. SelectManaCore then redraws the details, and
 * RefreshButton recomputes costs, returns and button states from selectedManaCoreRef and
 * upgradeQuantity. Scene references are found by child name once, before drawing. Upgrade, reset
 * and salvage share one request key and pendingMutationType, and on success refetch account items
 * before the busy state ends.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio; // this is the Master Audio namespace.
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using TMPro;

public class ManaForgeController : MonoBehaviour
{
    /// <summary>
    /// Inline-request key shared by upgrade, reset and salvage and also handed to the salvage
    /// toolbar, so all these mutations start and end through TryBeginInlineRequest and
    /// EndInlineRequest under the same name.
    /// </summary>
    private const string ManaForgeMutationRequestKey = "mana-forge.mutation";

    private const string DestructiveConfirmationMessage = "Are you sure? It cannot be undone.";

    /// <summary>
    /// Number of null placeholder entries appended after the visible runes in
    /// displayedManaCoreList; the grid is given the padded count, so the list it draws is never
    /// empty.
    /// </summary>
    private const int EXTRA_QUANTITY = 40;

    public GameObject forgePanel;
    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public ConfirmationController confirmationController;
    public InfoPanelController infoPanelController;
    public CoreSalvageToolbar salvageToolbar;
    public GameObject manaCoreContentRoot;
    public ScrollRect scrollRect;
    public GameObject manaCoreNodePrefab;
    public GameObject manaCoreDetailsRoot;
    public GameObject manaTierPanelRoot;
    public Image rankBorderImage;
    public Image manaCoreImage;
    public TextMeshProUGUI manaCoreNameText;
    public GameObject manaCoreGradeRoot;
    public TextMeshProUGUI manaCoreGradeText;
    public TextMeshProUGUI manaChargeTierBadgeText;
    public TextMeshProUGUI manaActiveTierBadgeText;
    public TextMeshProUGUI manaColorBadgeText;
    public Image manaColorIconImage;
    public List<GameObject> manaColorIconRoots;
    public List<GameObject> effectRoots;
    public List<Image> effectTypeImages;
    public List<TextMeshProUGUI> effectChargeTexts;
    public List<TextMeshProUGUI> effectThresholdTexts;
    public List<TextMeshProUGUI> effectTexts;
    public TextMeshProUGUI effectFilterText;
    public TextMeshProUGUI colorFilterText;
    public TextMeshProUGUI gradeFilterText;
    public GameObject manageButtonRoot;
    public GameObject upgradeButtonRoot;
    public GameObject resetButtons;
    public GameObject salvageButtons;
    public GameObject unequipButton;
    public TextMeshProUGUI upgradeCostText;
    public TextMeshProUGUI resetReturnText;
    public TextMeshProUGUI salvageReturnText;
    public GameObject quantityCountRoot;
    public TextMeshProUGUI upgradeQuantityText;
    public CanvasGroup addQuantityButtonGroup;
    public CanvasGroup minusQuantityButtonGroup;
    public CanvasGroup upgradeButtonGroup;
    public CanvasGroup resetButtonGroup;
    public CanvasGroup salvageButtonGroup;
    public GameObject favouriteButtonRoot;
    public GameObject starOnRoot;
    public GameObject starOffRoot;

    /// <summary>
    /// Indices into the filter option arrays from AxieDatabaseHelper; NormalizeFilterIndex wraps
    /// them into range before each use, so any integer stored here is read safely.
    /// </summary>
    public int filterEffectIndex;
    public int filterColorIndex;
    public int filterGradeIndex;
    /// <summary>
    /// Number of grades to add in the next upgrade on top of the selected rune's current grade. It
    /// is zeroed on every selection and clamped by ClampUpgradeQuantity, so current grade plus
    /// quantity never passes the max grade.
    /// </summary>
    public int upgradeQuantity;
    /// <summary>
    /// Written by RefreshButton; UpgradeItem compares the owned mana dust with
    /// totalManaDustRequired, so RefreshButton must run before that check for the cost to match
    /// upgradeQuantity.
    /// </summary>
    public int totalManaDustRequired;
    public int resetManaDustReturn;
    public int salvageManaDustReturn;

    /// <summary>
    /// selectedManaCoreRef is null when nothing is selected; the detail and action methods all read
    /// it, and most check it for null first.
    /// </summary>
    public List<ManaCoreObj> manaCoreList;
    public ManaCoreObj selectedManaCoreRef;

    private VirtualizedGridView manaGridView;
    /// <summary>
    /// Item captured when the unequip prompt opens, so the request targets that item even if the
    /// selection changes while the prompt is shown; it is cleared on both success and failure.
    /// </summary>
    private AccountItemObj pendingUnequipItemRef;
    /// <summary>
    /// Set to "upgrade", "reset" or "salvage" just before a request is sent;
    /// CheckMutationResponseAndRefresh uses it to pick the matching response field on
    /// APIHelper.instance and clears it when the request ends.
    /// </summary>
    private string pendingMutationType;
    /// <summary>
    /// Set once BindRuntimeControls has searched the scene; later calls return at once, so buttons
    /// are bound a single time.
    /// </summary>
    private bool runtimeControlsBound;
    private GameObject manaGroupRightRoot;
    /// <summary>
    /// Sprite, size and scale the mana colour icon had when it was bound;
    /// hasManaColorIconSceneLayout says whether size and scale were captured.
    /// </summary>
    private Sprite manaColorIconSceneSprite;
    private bool hasManaColorIconSceneLayout;
    private Vector2 manaColorIconSceneSizeDelta;
    private Vector3 manaColorIconSceneLocalScale;
    private Button upgradeActionButton;
    private Button resetActionButton;
    private Button salvageActionButton;
    private Button unequipActionButton;
    private Button addQuantityButton;
    private Button minusQuantityButton;
    private TextMeshProUGUI upgradeActionText;
    /// <summary>
    /// Runes that pass the current filters or review set, followed by EXTRA_QUANTITY null entries;
    /// grid cell indices index into this list.
    /// </summary>
    private readonly List<ManaCoreObj> displayedManaCoreList = new List<ManaCoreObj>();
    /// <summary>
    /// Font-size caps captured from the scene text on first use; -1 means not captured yet, and
    /// ResetRightPanelReferences puts them back to -1 so newly found text objects are measured
    /// again.
    /// </summary>
    private float manaCoreNameAutoSizeMax = -1f;
    private float manaCoreGradeAutoSizeMax = -1f;
    /// <summary>
    /// Original colours of each tier row's texts, kept parallel to the effect text lists by row
    /// index; Color.white is stored where a row lacks that text object, so indices stay aligned.
    /// </summary>
    private List<Color> effectChargeDefaultColors = new List<Color>();
    private List<Color> effectThresholdDefaultColors = new List<Color>();
    private List<Color> effectDefaultColors = new List<Color>();

    //add quantity
    public void AddQuantity(int quantity)
    {
        // Raises upgradeQuantity by the given step for the selected rune; with no selection
        // nothing happens and the buttons are not redrawn.
        if (selectedManaCoreRef == null)
        {
            return;
        }

        int currentGrade = selectedManaCoreRef.grade;
        int nextQuantity = upgradeQuantity + quantity;
        // The step applies only while the resulting grade stays within the max: at grade 8 with
        // quantity 1 and a max of 10, adding 1 gives target 10 and is accepted, while a further
        // add would give 11 and leaves upgradeQuantity unchanged. The buttons are redrawn either
        // way.
        int targetGrade = currentGrade + nextQuantity;
        int maxGrade = AxieDatabaseHelper.GetMaxManaCoreGrade();

        if (targetGrade <= maxGrade)
        {
            upgradeQuantity = nextQuantity;
        }
        RefreshButton();
    }

    //minus quantity
    public void MinusQuantity(int quantity)
    {
        if (selectedManaCoreRef == null)
        {
            return;
        }

        // Lowers upgradeQuantity but never below 0, so 1 minus 3 gives 0. No upper bound is needed
        // here, and RefreshButton clamps the value anyway.
        int targetQuantity = upgradeQuantity - quantity;
        upgradeQuantity = Mathf.Max(0, targetQuantity);
        RefreshButton();
    }

    /// <summary>
    /// True only while the salvage toolbar exists and reports selection mode; this switches
    /// tapping, list filtering, the action panels and the favourite button into bulk-salvage
    /// behaviour.
    /// </summary>
    public bool IsMultiSelecting => salvageToolbar != null && salvageToolbar.Selecting;

    private void BindSalvageToolbar()
    {
        // Gives the toolbar its eligible-entry source, a list refresh callback, a deselect
        // callback, display labels and the shared request key; called every time the panel opens.
        salvageToolbar?.Configure(
            filtered => EligibleSalvageEntries(filtered),
            () => RefreshManaList(),
            () => SelectManaCore(null),
            "Mana runes",
            "Mana Dust",
            ManaForgeMutationRequestKey,
            lobbyController,
            confirmationController,
            obtainedController);
    }

    /// <summary>
    /// A rune may join bulk salvage only when it has an id, a quantity of exactly 1, a base record
    /// and grade 0, and is not on sale, not favourited and not equipped in any team. A missing core
    /// or item makes it ineligible rather than throwing.
    /// </summary>
    public bool CanMultiSalvage(ManaCoreObj core)
    {
        var item  = core?.accountItemObj;
        return !string.IsNullOrEmpty(item?.id) && item.quantity == 1 && core.manaCoreBase != null && core.grade == 0 && !item.IsOnSale() && !ManaCoreFavouriteHelper.IsFavourite(item.id) && !AxieSessionHelper.IsManaCoreBeingUsed(item.id);
    }

    private IEnumerable<CoreSalvageToolbar.Entry> EligibleSalvageEntries(bool filtered)
    {
        var manaCores  = AxieSessionHelper.GetManaCoreList();
        var effect = AxieDatabaseHelper.GetManaEffectFilterValue(filterEffectIndex);
        var color  = AxieDatabaseHelper.GetManaColorFilterValue(filterColorIndex);
        var grade  = AxieDatabaseHelper.GetManaGradeFilterValue(filterGradeIndex);
        foreach (var core in manaCores)
        {
            // Skips ineligible runes; when filtered is true it also skips those hidden by the
            // current filters, otherwise every eligible rune is offered. The sequence is lazy, so
            // the filter values are read when enumeration starts, not when the toolbar was
            // configured.
            if (!CanMultiSalvage(core) || filtered && !ShouldShowManaCore(core, effect, color, grade))
            {
                continue;
            }
            var baseObj = core.manaCoreBase;
            // Dust per entry falls back to 5 when the base's salvageDustQuantity is zero or
            // negative; the bonus item name and quantity are passed through as they are.
            yield return new CoreSalvageToolbar.Entry
            {
                id  = core.accountItemObj.id,
                dust  = baseObj.salvageDustQuantity > 0 ? baseObj.salvageDustQuantity : 5,
                bonus = baseObj.salvageItemName,
                bonusQuantity = baseObj.salvageItemQuantity,
            };
        }
    }

    /// <summary>
    /// In bulk mode the first tap on a rune only selects it; a second tap on the already selected
    /// rune toggles it in the toolbar preview, passing whether it is eligible. Selection then
    /// happens in every case.
    /// </summary>
    public void TapMana(ManaCoreObj core)
    {
        if (IsMultiSelecting && core?.accountItemObj != null)
        {
            if (selectedManaCoreRef?.accountItemObj?.id == core.accountItemObj.id)
            {
                salvageToolbar.TogglePreviewed(core.accountItemObj.id, CanMultiSalvage(core));
            }
        }
        SelectManaCore(core);
    }

    public void DisplayForgePanel()
    {
        // Rebinding the toolbar and zeroing filters and quantity on every open means the screen
        // always starts unfiltered; BindRuntimeControls must run before RefreshFilterText so the
        // filter text fields have been found.
        BindSalvageToolbar();
        //play sound
        MasterAudio.PlaySoundAndForget("ButtonClick");

        BindRuntimeControls();
        filterEffectIndex = 0;
        filterColorIndex = 0;
        filterGradeIndex = 0;
        upgradeQuantity = 0;

        RefreshFilterText();
        RefreshManaList();
        LobbyUiTransitionUtility.Show(forgePanel);
    }

    public void HideForgePanel()
    {
        // Leaving the screen resets the toolbar mode so bulk selection never carries over to the
        // next open.
        salvageToolbar?.ResetMode();
        LobbyUiTransitionUtility.Hide(forgePanel);
    }

    public void RefreshManaList()
    {
        // Wraps filter indices first, because the filter value lookups below take them as array
        // positions.
        NormalizeFilterIndices();

        // The selected id is read before the list is replaced, so the same rune can be found again
        // in the rebuilt list by id rather than by reference.
        string selectedManaCoreId = GetSelectedManaCoreId();
        manaCoreList = ManaCoreFavouriteHelper.SortForUi(AxieSessionHelper.GetManaCoreList());
        displayedManaCoreList.Clear();

        ManaCoreEffectType effect = AxieDatabaseHelper.GetManaEffectFilterValue(filterEffectIndex);
        string color = AxieDatabaseHelper.GetManaColorFilterValue(filterColorIndex);
        int grade = AxieDatabaseHelper.GetManaGradeFilterValue(filterGradeIndex);

        foreach (ManaCoreObj core in manaCoreList)
        {
            // While the toolbar is reviewing its chosen runes, only those ids are shown and the
            // filters are ignored; otherwise the effect, colour and grade filters decide.
            bool visible = IsMultiSelecting && salvageToolbar.Reviewing
                ? salvageToolbar.Contains(core.accountItemObj.id)
                : ShouldShowManaCore(core, effect, color, grade);
            if (visible)
            {
                displayedManaCoreList.Add(core);
            }
        }

        for (int i = 0; i < EXTRA_QUANTITY; i++)
        {
            displayedManaCoreList.Add(null);
        }

        GetManaGridView().SetItemCount(displayedManaCoreList.Count, true);

        // The previous selection is kept if it is still shown. Otherwise, outside bulk mode, the
        // first entry is taken; since padding keeps the list non-empty, when no rune passes the
        // filters that entry is null and the selection is cleared. In bulk mode a hidden selection
        // simply becomes null.
        ManaCoreObj manaCoreToSelect = FindDisplayedManaCore(selectedManaCoreId);
        if (!IsMultiSelecting && manaCoreToSelect == null && displayedManaCoreList.Count > 0)
        {
            manaCoreToSelect = displayedManaCoreList[0];
        }

        SelectManaCore(manaCoreToSelect);
    }

    /// <summary>
    /// Reuses the grid component on the content root, adding one if absent, and passes it the
    /// scroll rect, cell prefab and the bind and clear callbacks on every call.
    /// </summary>
    private VirtualizedGridView GetManaGridView()
    {
        if (manaGridView == null)
        {
            manaGridView = manaCoreContentRoot.GetComponent<VirtualizedGridView>();
        }
        if (manaGridView == null)
        {
            manaGridView = manaCoreContentRoot.AddComponent<VirtualizedGridView>();
        }

        manaGridView.Initialize(
            scrollRect,
            manaCoreContentRoot,
            manaCoreNodePrefab,
            BindManaCell,
            null,
            ClearManaCell,
            -1);
        return manaGridView;
    }

    private void BindManaCell(GameObject cell, int index)
    {
        ManaForgeNodeController node = cell.GetComponent<ManaForgeNodeController>();
        // Indices outside the padded list bind as empty, and padding entries are null too, so the
        // node receives no rune. A cell is marked selected when its rune has the same account item
        // id as the selection.
        ManaCoreObj manaCore = index >= 0 && index < displayedManaCoreList.Count
            ? displayedManaCoreList[index]
            : null;
        node.SetManaCore(this, manaCore, index);
        node.SetSelected(selectedManaCoreRef != null && manaCore != null && selectedManaCoreRef.accountItemObj.id.Equals(manaCore.accountItemObj.id));
    }

    private void ClearManaCell(GameObject cell)
    {
        // Clears a cell's rune and index when the grid releases it.
        cell.GetComponent<ManaForgeNodeController>().SetManaCore(this, null, -1);
    }

    public void SelectManaCore(ManaCoreObj manaCore)
    {
        // The quantity is zeroed on every selection, including reselecting the same rune, so an
        // upgrade amount chosen for one rune never applies to another.
        upgradeQuantity = 0;

        selectedManaCoreRef = manaCore;
        RefreshSelectedManaCore();
        // Visible cells are redrawn only if the grid has been created, so selection highlights
        // follow the new selection; before the first RefreshManaList there is nothing to redraw.
        if (manaGridView != null)
        {
            manaGridView.RefreshAllVisibleCells();
        }
    }

    private void RefreshSelectedManaCore()
    {
        // Binding is ensured here too because this can run through SelectManaCore before the panel
        // has been shown.
        BindRuntimeControls();

        if (effectRoots != null)
        {
            // All tier rows are hidden and emptied first; RefreshButton later fills only as many
            // rows as the previewed grade has effects.
            for (int i = 0; i < effectRoots.Count; i++)
            {
                if (effectRoots[i] != null)
                {
                    effectRoots[i].SetActive(false);
                }
            }
        }
        ClearManaEffectRowTexts();

        // A rune counts as selected only with both its account item and its base record; without
        // them the details are blanked, and the favourite and action buttons are still redrawn for
        // the empty state.
        bool hasSelection = selectedManaCoreRef != null && selectedManaCoreRef.accountItemObj != null && selectedManaCoreRef.manaCoreBase != null;
        if (manageButtonRoot != null)
        {
            manageButtonRoot.SetActive(hasSelection);
        }

        SetSelectedManaCoreVisualsActive(hasSelection);
        if (!hasSelection)
        {
            ClearSelectedManaCoreVisuals();
            RefreshFavouriteButton();
            RefreshButton();
            return;
        }

        ItemBaseObj itemBase = selectedManaCoreRef.accountItemObj.ItemBase;
        if (rankBorderImage != null && itemBase != null)
        {
            rankBorderImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
        }
        if (manaCoreImage != null)
        {
            manaCoreImage.sprite = ResourceHelper.LoadItemSprite(itemBase);
        }
        if (manaCoreNameText != null)
        {
            // The auto-size cap is applied before the text is set, so a long name can only shrink
            // within the scene font size.
            CapTextAutoSizeAtSceneSize(manaCoreNameText, ref manaCoreNameAutoSizeMax);
            manaCoreNameText.text = selectedManaCoreRef.manaCoreBase.name;
        }
        if (manaCoreGradeText != null)
        {
            CapTextAutoSizeAtSceneSize(manaCoreGradeText, ref manaCoreGradeAutoSizeMax);
            // Grade 0 shows no text and hides the grade holder; grade 3 shows "+3".
            manaCoreGradeText.text = selectedManaCoreRef.grade > 0 ? "+" + selectedManaCoreRef.grade.ToString() : "";
        }
        SetManaCoreGradeRootActive(selectedManaCoreRef.grade > 0);

        RefreshManaTypeIcons();
        RefreshFavouriteButton();
        RefreshButton();
    }

    /// <summary>
    /// Only auto-sizing text is touched. The first call stores the cap in the ref field from the
    /// current font size, or from fontSizeMax when that is 0; each call then lowers fontSizeMax and
    /// fontSize to the cap. Example: scene fontSize 36 and fontSizeMax 72 give a cap of 36, so
    /// fontSizeMax becomes 36.
    /// </summary>
    private void CapTextAutoSizeAtSceneSize(TextMeshProUGUI text, ref float sceneMaxFontSize)
    {
        if (text == null || !text.enableAutoSizing)
        {
            return;
        }

        if (sceneMaxFontSize <= 0f)
        {
            sceneMaxFontSize = text.fontSize > 0f ? text.fontSize : text.fontSizeMax;
        }

        if (sceneMaxFontSize <= 0f)
        {
            return;
        }

        text.fontSizeMax = Mathf.Min(text.fontSizeMax, sceneMaxFontSize);
        if (text.fontSize > sceneMaxFontSize)
        {
            text.fontSize = sceneMaxFontSize;
        }
    }

    private void ClearManaEffectRowTexts()
    {
        ClearTextList(effectChargeTexts);
        ClearTextList(effectThresholdTexts);
        ClearTextList(effectTexts);
    }

    private void ClearTextList(List<TextMeshProUGUI> textList)
    {
        if (textList == null)
        {
            return;
        }

        for (int i = 0; i < textList.Count; i++)
        {
            if (textList[i] != null)
            {
                textList[i].text = "";
            }
        }
    }

    /// <summary>
    /// Draws one tier row from an effect record; a null record leaves the row hidden as
    /// PrepareManaEffectRows left it.
    /// </summary>
    private void RefreshManaEffectRow(int index, ManaCoreEffectBaseObj effectBase)
    {
        if (effectBase == null)
        {
            return;
        }

        ResetManaEffectRowStyle(index);

        // A row with its own threshold text uses the split form, where the main text holds only
        // the factor; a row without it gets a combined line built from the 1-based tier number and
        // the effect.
        bool hasSplitTierRow = HasTextAt(effectThresholdTexts, index);
        if (HasImageAt(effectTypeImages, index))
        {
            ManaCoreEffectType effectType = effectBase.GetEffectType();
            Sprite effectIconSprite = GetManaEffectIconSprite(effectType, hasSplitTierRow);
            if (effectIconSprite != null)
            {
                effectTypeImages[index].sprite = effectIconSprite;
            }
            // The icon shows only for charged tiers with a sprite. Threshold 0 marks a start
            // effect with "Start" and an empty threshold; threshold 5 gives "Charge" and "5".
            effectTypeImages[index].gameObject.SetActive(effectBase.threshold != 0 && effectIconSprite != null);
        }

        if (HasTextAt(effectChargeTexts, index))
        {
            effectChargeTexts[index].text = effectBase.threshold == 0 ? "Start" : "Charge";
        }
        if (HasTextAt(effectThresholdTexts, index))
        {
            effectThresholdTexts[index].text = effectBase.threshold == 0 ? "" : effectBase.threshold.ToString();
        }
        if (HasTextAt(effectTexts, index))
        {
            effectTexts[index].text = hasSplitTierRow
                ? ManaCoreDescHelper.FormatFactor(effectBase)
                : ManaCoreDescHelper.FormatTierRow(index + 1, effectBase);
        }

        // Callers pass only indices below the effectRoots count, so this lookup stays in range.
        if (effectRoots[index] != null)
        {
            effectRoots[index].SetActive(true);
        }
    }

    /// <summary>
    /// The four gain effects always use their gem sprites; other effects use their named effect
    /// sprite in the combined layout and the selected rune's mana type icon in the split layout.
    /// </summary>
    private Sprite GetManaEffectIconSprite(ManaCoreEffectType effectType, bool hasSplitTierRow)
    {
        if (effectType == ManaCoreEffectType.GainMoon)
        {
            return ResourceHelper.LoadGemSprite("Moon");
        }
        if (effectType == ManaCoreEffectType.GainStar)
        {
            return ResourceHelper.LoadGemSprite("Star");
        }
        if (effectType == ManaCoreEffectType.GainSun)
        {
            return ResourceHelper.LoadGemSprite("Sun");
        }
        if (effectType == ManaCoreEffectType.GainRandom)
        {
            return ResourceHelper.LoadGemSprite("Rainbow");
        }
        if (!hasSplitTierRow)
        {
            return ResourceHelper.LoadEffectSprite(effectType.ToString());
        }

        return GetSelectedManaTypeIconSprite();
    }

    /// <summary>
    /// Previews the effects at the target grade when an upgrade is chosen, else at the current
    /// grade, drawing at most as many rows as the scene has: five effects with four rows show the
    /// first four.
    /// </summary>
    private void RefreshUpgradeEffectPreview(int currentGrade, int targetGrade, bool hasUpgradeTarget)
    {
        PrepareManaEffectRows();

        int previewGrade = hasUpgradeTarget ? targetGrade : currentGrade;
        List<ManaCoreEffectBaseObj> effects = GetSelectedManaEffectsByGrade(previewGrade);
        int maxRows = Mathf.Min(effects.Count, GetEffectRootCount());
        for (int i = 0; i < maxRows; i++)
        {
            RefreshManaEffectRow(i, effects[i]);
        }
    }

    /// <summary>
    /// Hides every row, restores its text colours and clears all row texts, so rows from a previous
    /// rune never remain.
    /// </summary>
    private void PrepareManaEffectRows()
    {
        if (effectRoots != null)
        {
            for (int i = 0; i < effectRoots.Count; i++)
            {
                if (effectRoots[i] != null)
                {
                    effectRoots[i].SetActive(false);
                }
                ResetManaEffectRowStyle(i);
            }
        }

        ClearManaEffectRowTexts();
    }

    private int GetEffectRootCount()
    {
        return effectRoots == null ? 0 : effectRoots.Count;
    }

    /// <summary>
    /// Returns an empty list with no selection or base record, so callers can iterate without null
    /// checks.
    /// </summary>
    private List<ManaCoreEffectBaseObj> GetSelectedManaEffectsByGrade(int grade)
    {
        if (selectedManaCoreRef == null || selectedManaCoreRef.manaCoreBase == null)
        {
            return new List<ManaCoreEffectBaseObj>();
        }

        return selectedManaCoreRef.manaCoreBase.RetrieveManaEffectByGrade(grade);
    }

    private void ResetManaEffectRowStyle(int index)
    {
        RestoreTextColor(effectChargeTexts, effectChargeDefaultColors, index);
        RestoreTextColor(effectThresholdTexts, effectThresholdDefaultColors, index);
        RestoreTextColor(effectTexts, effectDefaultColors, index);
    }

    /// <summary>
    /// Skips when either list is missing, the index is outside either list, or the text is null;
    /// the colour lists are built alongside the text lists so the same index refers to the same
    /// row.
    /// </summary>
    private void RestoreTextColor(List<TextMeshProUGUI> texts, List<Color> colors, int index)
    {
        if (texts == null || colors == null || index < 0 || index >= texts.Count || index >= colors.Count || texts[index] == null)
        {
            return;
        }

        texts[index].color = colors[index];
    }

    private bool HasImageAt(List<Image> imageList, int index)
    {
        return imageList != null && index >= 0 && index < imageList.Count && imageList[index] != null;
    }

    private bool HasTextAt(List<TextMeshProUGUI> textList, int index)
    {
        return textList != null && index >= 0 && index < textList.Count && textList[index] != null;
    }

    /// <summary>
    /// Never returns null: no selection and a null list from the rune both yield an empty list.
    /// </summary>
    private List<ManaCoreEffectBaseObj> GetActiveSelectedManaCoreEffectBases()
    {
        if (selectedManaCoreRef == null)
        {
            return new List<ManaCoreEffectBaseObj>();
        }

        List<ManaCoreEffectBaseObj> effectBases = selectedManaCoreRef.GetManaCoreEffectBases();
        return effectBases == null ? new List<ManaCoreEffectBaseObj>() : effectBases;
    }

    private void RefreshDetailBadges(int activeTierCount)
    {
        if (manaChargeTierBadgeText != null)
        {
            SetTextParentActive(manaChargeTierBadgeText, true);
            manaChargeTierBadgeText.text = "Charge Tiers";
        }
        if (manaActiveTierBadgeText != null)
        {
            SetTextParentActive(manaActiveTierBadgeText, true);
            // One active tier reads "1 Active Tier"; zero or two read "0 Active Tiers" or "2
            // Active Tiers".
            manaActiveTierBadgeText.text = activeTierCount.ToString() + " Active Tier" + (activeTierCount == 1 ? "" : "s");
        }
        if (manaColorBadgeText != null)
        {
            string color = GetSelectedManaColorText();
            manaColorBadgeText.text = color;
            // The colour badge's parent is hidden when the rune has no mana colour.
            SetTextParentActive(manaColorBadgeText, !string.IsNullOrEmpty(color));
        }
    }

    /// <summary>
    /// The single icon image receives the type sprite and is hidden when none is found; its
    /// recorded size and scale are then put back.
    /// </summary>
    private void RefreshManaTypeIcons()
    {
        Sprite selectedSprite = GetSelectedManaTypeIconSprite();

        if (manaColorIconImage != null)
        {
            manaColorIconImage.sprite = selectedSprite;
            manaColorIconImage.gameObject.SetActive(selectedSprite != null);
            RestoreManaColorIconSceneLayout();
        }

        RefreshDetailBadges(GetActiveSelectedManaCoreEffectBases().Count);
        if ((manaColorIconRoots == null || manaColorIconRoots.Count <= 0) && manaColorIconImage == null)
        {
            return;
        }

        string selectedType = GetSelectedManaTypeIconKey();
        if (manaColorIconRoots == null)
        {
            return;
        }

        for (int i = 0; i < manaColorIconRoots.Count; i++)
        {
            if (manaColorIconRoots[i] == null)
            {
                continue;
            }
            // Holders are matched to the type key by GameObject name ignoring case, so only the
            // holder named like the key is shown and all others hidden; an empty key hides them
            // all.
            bool active = !string.IsNullOrEmpty(selectedType) && manaColorIconRoots[i].name.Equals(selectedType, StringComparison.OrdinalIgnoreCase);
            manaColorIconRoots[i].SetActive(active);
        }
    }

    /// <summary>
    /// Sprite lookup order: the sprite the scene icon started with, if its name fits the type; then
    /// the image under a matching named holder; then a gem sprite loaded by type.
    /// </summary>
    private Sprite GetSelectedManaTypeIconSprite()
    {
        string selectedType = GetSelectedManaTypeIconKey();
        if (string.IsNullOrEmpty(selectedType))
        {
            return null;
        }

        Sprite sceneSprite = GetSceneManaTypeIconSprite(selectedType);
        if (sceneSprite != null)
        {
            return sceneSprite;
        }

        return LoadManaTypeIconSprite(selectedType);
    }

    private Sprite GetSceneManaTypeIconSprite(string selectedType)
    {
        if (IsManaTypeSpriteMatch(selectedType, manaColorIconSceneSprite))
        {
            return manaColorIconSceneSprite;
        }

        if (manaColorIconRoots != null)
        {
            for (int i = 0; i < manaColorIconRoots.Count; i++)
            {
                GameObject iconRoot = manaColorIconRoots[i];
                if (iconRoot == null || !iconRoot.name.Equals(selectedType, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                Image iconImage = iconRoot.GetComponent<Image>();
                if (iconImage == null)
                {
                    iconImage = iconRoot.GetComponentInChildren<Image>(true);
                }
                // The first holder with a matching name decides; if it has no image, null is
                // returned and the caller falls through to loading a gem sprite.
                return iconImage != null ? iconImage.sprite : null;
            }
        }

        return null;
    }

    private bool IsManaTypeSpriteMatch(string selectedType, Sprite sprite)
    {
        if (string.IsNullOrEmpty(selectedType) || sprite == null || string.IsNullOrEmpty(sprite.name))
        {
            return false;
        }

        // A sprite whose name contains the type key, ignoring case, matches; "Prism", "All" and
        // "Rainbow" also match any sprite name containing "Rainbow".
        if (sprite.name.IndexOf(selectedType, StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return true;
        }

        return (selectedType.Equals("Prism", StringComparison.OrdinalIgnoreCase) ||
            selectedType.Equals("All", StringComparison.OrdinalIgnoreCase) ||
            selectedType.Equals("Rainbow", StringComparison.OrdinalIgnoreCase)) &&
            sprite.name.IndexOf("Rainbow", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Prism, All and Rainbow share the Rainbow gem; any other unknown type returns null.
    /// </summary>
    private Sprite LoadManaTypeIconSprite(string selectedType)
    {
        if (selectedType.Equals("Prism", StringComparison.OrdinalIgnoreCase) ||
            selectedType.Equals("All", StringComparison.OrdinalIgnoreCase) ||
            selectedType.Equals("Rainbow", StringComparison.OrdinalIgnoreCase))
        {
            return ResourceHelper.LoadGemSprite("Rainbow");
        }
        if (selectedType.Equals("Star", StringComparison.OrdinalIgnoreCase))
        {
            return ResourceHelper.LoadGemSprite("Star");
        }
        if (selectedType.Equals("Sun", StringComparison.OrdinalIgnoreCase))
        {
            return ResourceHelper.LoadGemSprite("Sun");
        }
        if (selectedType.Equals("Moon", StringComparison.OrdinalIgnoreCase))
        {
            return ResourceHelper.LoadGemSprite("Moon");
        }

        return null;
    }

    private string GetSelectedManaTypeIconKey()
    {
        if (selectedManaCoreRef == null || selectedManaCoreRef.manaCoreBase == null)
        {
            return "";
        }

        // The base's mana colour wins when set, with "All" shown as "Prism"; otherwise the key is
        // the first of Prism, Star, Sun or Moon found in the rune name, checked in that order, and
        // an empty string means no type.
        string manaColor = selectedManaCoreRef.manaCoreBase.manaColor;
        if (!string.IsNullOrEmpty(manaColor))
        {
            if (manaColor.Equals("All", StringComparison.OrdinalIgnoreCase))
            {
                return "Prism";
            }
            return manaColor;
        }

        string manaCoreName = selectedManaCoreRef.manaCoreBase.name;
        if (!string.IsNullOrEmpty(manaCoreName))
        {
            if (manaCoreName.IndexOf("Prism", StringComparison.OrdinalIgnoreCase) >= 0) return "Prism";
            if (manaCoreName.IndexOf("Star", StringComparison.OrdinalIgnoreCase) >= 0) return "Star";
            if (manaCoreName.IndexOf("Sun", StringComparison.OrdinalIgnoreCase) >= 0) return "Sun";
            if (manaCoreName.IndexOf("Moon", StringComparison.OrdinalIgnoreCase) >= 0) return "Moon";
        }
        return "";
    }

    private string GetSelectedManaColorText()
    {
        if (selectedManaCoreRef == null ||
            selectedManaCoreRef.manaCoreBase == null ||
            string.IsNullOrEmpty(selectedManaCoreRef.manaCoreBase.manaColor))
        {
            return "";
        }
        return selectedManaCoreRef.manaCoreBase.manaColor;
    }

    /// <summary>
    /// Toggles the text's parent so the whole badge appears or disappears, not just its label; a
    /// text with no parent is toggled itself.
    /// </summary>
    private void SetTextParentActive(TextMeshProUGUI text, bool active)
    {
        if (text == null)
        {
            return;
        }
        if (text.transform.parent != null)
        {
            text.transform.parent.gameObject.SetActive(active);
            return;
        }
        text.gameObject.SetActive(active);
    }

    private void SetSelectedManaCoreVisualsActive(bool active)
    {
        if (manaCoreDetailsRoot != null)
        {
            manaCoreDetailsRoot.SetActive(active);
        }
        if (manaTierPanelRoot != null)
        {
            manaTierPanelRoot.SetActive(active);
        }
        if (rankBorderImage != null)
        {
            rankBorderImage.gameObject.SetActive(active);
        }
        if (manaCoreImage != null)
        {
            manaCoreImage.gameObject.SetActive(active);
        }
        if (manaCoreNameText != null)
        {
            manaCoreNameText.gameObject.SetActive(active);
        }
        // With a grade holder present, turning visuals on leaves it alone because
        // RefreshSelectedManaCore shows it only for grade above 0; without a holder the grade text
        // is shown here and hidden again later when the grade is 0.
        if (manaCoreGradeText != null)
        {
            if (!active)
            {
                SetManaCoreGradeRootActive(false);
            }
            else if (manaCoreGradeRoot == null)
            {
                manaCoreGradeText.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Toggles the grade holder when one exists, else the grade text object.
    /// </summary>
    private void SetManaCoreGradeRootActive(bool active)
    {
        if (manaCoreGradeRoot != null)
        {
            manaCoreGradeRoot.SetActive(active);
        }
        else if (manaCoreGradeText != null)
        {
            manaCoreGradeText.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Blanks every detail field and hides the icon holders and colour badge, so nothing of the
    /// last rune shows when the selection is empty.
    /// </summary>
    private void ClearSelectedManaCoreVisuals()
    {
        if (rankBorderImage != null)
        {
            rankBorderImage.sprite = null;
        }
        if (manaCoreImage != null)
        {
            manaCoreImage.sprite = null;
        }
        if (manaCoreNameText != null)
        {
            manaCoreNameText.text = "";
        }
        if (manaCoreGradeText != null)
        {
            manaCoreGradeText.text = "";
        }
        SetManaCoreGradeRootActive(false);
        if (manaChargeTierBadgeText != null)
        {
            manaChargeTierBadgeText.text = "";
        }
        if (manaActiveTierBadgeText != null)
        {
            manaActiveTierBadgeText.text = "";
        }
        if (manaColorBadgeText != null)
        {
            manaColorBadgeText.text = "";
            SetTextParentActive(manaColorBadgeText, false);
        }
        if (manaColorIconRoots != null)
        {
            for (int i = 0; i < manaColorIconRoots.Count; i++)
            {
                if (manaColorIconRoots[i] != null)
                {
                    manaColorIconRoots[i].SetActive(false);
                }
            }
        }
        if (manaColorIconImage != null)
        {
            manaColorIconImage.sprite = null;
            manaColorIconImage.gameObject.SetActive(false);
            RestoreManaColorIconSceneLayout();
        }
    }

    private string GetSelectedManaCoreId()
    {
        if (selectedManaCoreRef == null || selectedManaCoreRef.accountItemObj == null)
        {
            return "";
        }
        return selectedManaCoreRef.accountItemObj.id;
    }

    /// <summary>
    /// Searches only the shown list, skipping null padding, and matches by account item id; an
    /// empty id never matches.
    /// </summary>
    private ManaCoreObj FindDisplayedManaCore(string manaCoreId)
    {
        if (string.IsNullOrEmpty(manaCoreId))
        {
            return null;
        }

        for (int i = 0; i < displayedManaCoreList.Count; i++)
        {
            ManaCoreObj manaCore = displayedManaCoreList[i];
            if (manaCore != null && manaCore.accountItemObj != null && manaCore.accountItemObj.id.Equals(manaCoreId))
            {
                return manaCore;
            }
        }
        return null;
    }

    public void RefreshButton()
    {
        // In bulk mode the single-rune actions are hidden and the tier rows preview the current
        // grade only; quantity and costs are left untouched.
        if (IsMultiSelecting)
        {
            if (manageButtonRoot != null)
            {
                manageButtonRoot.SetActive(false);
            }
            if (upgradeButtonRoot != null)
            {
                upgradeButtonRoot.SetActive(false);
            }
            if (selectedManaCoreRef != null)
            {
                RefreshUpgradeEffectPreview(selectedManaCoreRef.grade, selectedManaCoreRef.grade, false);
            }
            return;
        }

        // With no usable selection every action is disabled and all counters blanked; the upgrade
        // label returns to "Upgrade" and the tier rows are cleared.
        if (selectedManaCoreRef == null || selectedManaCoreRef.accountItemObj == null || selectedManaCoreRef.manaCoreBase == null)
        {
            SetActionGroup(upgradeButtonGroup, upgradeActionButton, false);
            SetActionGroup(resetButtonGroup, resetActionButton, false);
            SetActionGroup(salvageButtonGroup, salvageActionButton, false);
            if (quantityCountRoot != null)
            {
                quantityCountRoot.SetActive(false);
            }
            if (unequipButton != null)
            {
                unequipButton.SetActive(false);
            }
            if (resetButtons != null)
            {
                resetButtons.SetActive(false);
            }
            if (salvageButtons != null)
            {
                salvageButtons.SetActive(false);
            }
            if (upgradeCostText != null)
            {
                upgradeCostText.text = "";
            }
            if (resetReturnText != null)
            {
                resetReturnText.text = "";
            }
            if (salvageReturnText != null)
            {
                salvageReturnText.text = "";
            }
            if (upgradeQuantityText != null)
            {
                upgradeQuantityText.text = "";
            }
            SetUpgradeActionText("Upgrade");
            PrepareManaEffectRows();
            return;
        }

        AccountItemObj accountItemObj = selectedManaCoreRef.accountItemObj;
        int selectedGrade = selectedManaCoreRef.grade;
        int maxGrade = AxieDatabaseHelper.GetMaxManaCoreGrade();
        // Clamping comes first so every value below is computed from a quantity that fits the max
        // grade.
        ClampUpgradeQuantity(selectedGrade, maxGrade);
        int manaDustCount = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.ManaDust);
        bool isManaCoreUsed = AxieSessionHelper.IsManaCoreBeingUsed(accountItemObj.id);
        bool isFavourite = IsSelectedManaFavourite();

        // Example with a max of 10: grade 7 and quantity 2 give target 9 and the cost
        // GetManaUpgradeTotalDustRequired(7, 2), and add stays enabled because 9 is under 10. At
        // grade 10 the quantity clamps to 0, there is no target, the cost is 0 and the label reads
        // "Max Grade".
        bool canUpgradeToTargetQuantity = selectedGrade < maxGrade;
        bool hasUpgradeTarget = canUpgradeToTargetQuantity && upgradeQuantity > 0;
        int upgradeTargetGrade = selectedGrade + upgradeQuantity;
        totalManaDustRequired = hasUpgradeTarget
            ? AxieDatabaseHelper.GetManaUpgradeTotalDustRequired(selectedGrade, upgradeQuantity)
            : 0;
        resetManaDustReturn = AxieDatabaseHelper.GetManaResetDustObtained(selectedGrade);
        salvageManaDustReturn = selectedManaCoreRef.manaCoreBase.salvageDustQuantity;

        if (upgradeCostText != null)
        {
            // Shows owned dust over required dust, for example "120/300"; with no upgrade chosen
            // the right side is 0.
            upgradeCostText.text = manaDustCount.ToString() + "/" + totalManaDustRequired.ToString();
        }
        if (resetReturnText != null)
        {
            resetReturnText.text = "+" + resetManaDustReturn.ToString();
        }
        if (salvageReturnText != null)
        {
            salvageReturnText.text = "+" + salvageManaDustReturn.ToString();
        }
        if (upgradeQuantityText != null)
        {
            upgradeQuantityText.text = FormatGrade(upgradeTargetGrade);
        }
        if (quantityCountRoot != null)
        {
            quantityCountRoot.SetActive(true);
        }

        // Upgrade needs a chosen quantity and enough dust. The label reads "Upgrade" both when
        // affordable and when no quantity is chosen yet, and "Need Mana Dust" only when a chosen
        // upgrade costs more than is owned.
        bool canUpgrade = hasUpgradeTarget && manaDustCount >= totalManaDustRequired;
        SetUpgradeActionText(
            !canUpgradeToTargetQuantity
                ? "Max Grade"
                : !hasUpgradeTarget || canUpgrade
                    ? "Upgrade"
                    : "Need Mana Dust");
        SetActionGroup(upgradeButtonGroup, upgradeActionButton, canUpgrade);
        SetActionGroup(addQuantityButtonGroup, addQuantityButton, canUpgradeToTargetQuantity && upgradeTargetGrade < maxGrade);
        SetActionGroup(minusQuantityButtonGroup, minusQuantityButton, upgradeQuantity > 0);
        // Reset needs a grade above 0; salvage needs grade 0 and no favourite; both need the rune
        // to be unequipped. An equipped rune shows the unequip button instead.
        SetActionGroup(resetButtonGroup, resetActionButton, selectedGrade > 0 && !isManaCoreUsed);
        SetActionGroup(salvageButtonGroup, salvageActionButton, selectedGrade <= 0 && !isManaCoreUsed && !isFavourite);

        if (resetButtons != null)
        {
            resetButtons.SetActive(selectedGrade > 0 && !isManaCoreUsed);
        }
        if (salvageButtons != null)
        {
            // The salvage button stays visible for any unequipped rune, faded and not clickable
            // when upgraded or favourited, while the reset button is hidden outright when not
            // allowed.
            salvageButtons.SetActive(!isManaCoreUsed);
        }
        if (unequipButton != null)
        {
            unequipButton.SetActive(isManaCoreUsed);
        }
        if (upgradeButtonRoot != null)
        {
            upgradeButtonRoot.SetActive(true);
        }
        if (manageButtonRoot != null)
        {
            manageButtonRoot.SetActive(true);
        }

        // Tier rows are drawn last, from the target grade when an upgrade is chosen.
        RefreshUpgradeEffectPreview(selectedGrade, upgradeTargetGrade, hasUpgradeTarget);
    }

    /// <summary>
    /// Grade 0 or less shows "0"; grade 4 shows "+4".
    /// </summary>
    private string FormatGrade(int grade)
    {
        return grade <= 0 ? "0" : "+" + grade.ToString();
    }

    private void SetUpgradeActionText(string value)
    {
        if (upgradeActionText != null)
        {
            upgradeActionText.text = value;
        }
    }

    /// <summary>
    /// Keeps current grade plus quantity within the max: grade 7 with a max of 10 allows 0 to 3, so
    /// 5 becomes 3; at or over the max the quantity is forced to 0.
    /// </summary>
    private void ClampUpgradeQuantity(int currentGrade, int maxGrade)
    {
        int maxQuantity = maxGrade - currentGrade;
        if (maxQuantity <= 0)
        {
            upgradeQuantity = 0;
            return;
        }
        upgradeQuantity = Mathf.Clamp(upgradeQuantity, 0, maxQuantity);
    }

    /// <summary>
    /// Disabled actions are drawn at half opacity and stop taking clicks through both the group and
    /// the button; either may be missing.
    /// </summary>
    private void SetActionGroup(CanvasGroup canvasGroup, Button button, bool interactable)
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = interactable ? 1.0f : 0.5f;
            canvasGroup.interactable = interactable;
            canvasGroup.blocksRaycasts = interactable;
        }
        if (button != null)
        {
            button.interactable = interactable;
        }
    }

    /// <summary>
    /// The favourite button is hidden in bulk mode or without a selected id; the star shows the
    /// stored favourite state, and the off star when nothing is selected.
    /// </summary>
    public void RefreshFavouriteButton()
    {
        bool hasSelection = selectedManaCoreRef != null
            && selectedManaCoreRef.accountItemObj != null
            && !string.IsNullOrEmpty(selectedManaCoreRef.accountItemObj.id);
        if (favouriteButtonRoot != null)
        {
            favouriteButtonRoot.SetActive(hasSelection && !IsMultiSelecting);
        }

        bool isFavourite = hasSelection && ManaCoreFavouriteHelper.IsFavourite(selectedManaCoreRef.accountItemObj.id);
        if (starOnRoot != null)
        {
            starOnRoot.SetActive(isFavourite);
        }
        if (starOffRoot != null)
        {
            starOffRoot.SetActive(!isFavourite);
        }
    }

    private bool IsSelectedManaFavourite()
    {
        return selectedManaCoreRef != null
            && selectedManaCoreRef.accountItemObj != null
            && ManaCoreFavouriteHelper.IsFavourite(selectedManaCoreRef.accountItemObj.id);
    }

    /// <summary>
    /// An empty colour means any colour, otherwise the base colour must equal it exactly, case
    /// included; a negative grade means any grade; effect None means any effect, otherwise at least
    /// one of the rune's effects must be that type. Runes without a base record are never shown.
    /// </summary>
    private bool ShouldShowManaCore(ManaCoreObj manaCore, ManaCoreEffectType effectValue, string colorValue, int gradeValue)
    {
        if (manaCore == null || manaCore.manaCoreBase == null)
        {
            return false;
        }
        if (!string.IsNullOrEmpty(colorValue) && !manaCore.manaCoreBase.manaColor.Equals(colorValue))
        {
            return false;
        }
        if (gradeValue >= 0 && !IsGradeInFilter(manaCore.grade, gradeValue))
        {
            return false;
        }
        if (effectValue.Equals(ManaCoreEffectType.None))
        {
            return true;
        }

        foreach (ManaCoreEffectBaseObj effectBase in manaCore.GetManaCoreEffectBases())
        {
            if (effectBase != null && effectValue.Equals(effectBase.GetEffectType()))
            {
                return true;
            }
        }

        return false;
    }

    private bool IsGradeInFilter(int grade, int gradeValue)
    {
        return gradeValue < 0 || grade == gradeValue;
    }

    public void RefreshFilterText()
    {
        // Changing filters ends the toolbar's review so the list goes back to filtering.
        salvageToolbar?.LeaveReview();

        string[] effectFilters = AxieDatabaseHelper.GetManaEffectFilters();
        string[] colorFilters = AxieDatabaseHelper.GetManaColorFilters();
        string[] gradeFilters = AxieDatabaseHelper.GetManaGradeFilters();
        // Indices are wrapped against the current option counts before the name arrays are
        // indexed.
        filterEffectIndex = NormalizeFilterIndex(filterEffectIndex, effectFilters.Length);
        filterColorIndex = NormalizeFilterIndex(filterColorIndex, colorFilters.Length);
        filterGradeIndex = NormalizeFilterIndex(filterGradeIndex, gradeFilters.Length);

        if (effectFilterText != null)
        {
            effectFilterText.text = effectFilters[filterEffectIndex];
        }
        if (colorFilterText != null)
        {
            colorFilterText.text = colorFilters[filterColorIndex];
        }
        if (gradeFilterText != null)
        {
            gradeFilterText.text = gradeFilters[filterGradeIndex];
        }
    }

    private void NormalizeFilterIndices()
    {
        filterEffectIndex = NormalizeFilterIndex(filterEffectIndex, AxieDatabaseHelper.GetManaEffectFilters().Length);
        filterColorIndex = NormalizeFilterIndex(filterColorIndex, AxieDatabaseHelper.GetManaColorFilters().Length);
        filterGradeIndex = NormalizeFilterIndex(filterGradeIndex, AxieDatabaseHelper.GetManaGradeFilters().Length);
    }

    /// <summary>
    /// Wraps any index into 0 to count minus 1, counting negatives back from the end: -1 with 5
    /// options gives ((-1 % 5) + 5) % 5 = 4, and 5 gives 0. With no options it returns 0.
    /// </summary>
    private int NormalizeFilterIndex(int index, int optionCount)
    {
        if (optionCount <= 0)
        {
            return 0;
        }

        return ((index % optionCount) + optionCount) % optionCount;
    }

    /// <summary>
    /// Each arrow steps its filter by one with wrap-around, then redraws the label and rebuilds the
    /// list.
    /// </summary>
    public void PrevEffectFilter()
    {
        filterEffectIndex = NormalizeFilterIndex(filterEffectIndex - 1, AxieDatabaseHelper.GetManaEffectFilters().Length);
        RefreshFilterText();
        RefreshManaList();
    }

    public void NextEffectFilter()
    {
        filterEffectIndex = NormalizeFilterIndex(filterEffectIndex + 1, AxieDatabaseHelper.GetManaEffectFilters().Length);
        RefreshFilterText();
        RefreshManaList();
    }

    public void PrevColorFilter()
    {
        filterColorIndex = NormalizeFilterIndex(filterColorIndex - 1, AxieDatabaseHelper.GetManaColorFilters().Length);
        RefreshFilterText();
        RefreshManaList();
    }

    public void NextColorFilter()
    {
        filterColorIndex = NormalizeFilterIndex(filterColorIndex + 1, AxieDatabaseHelper.GetManaColorFilters().Length);
        RefreshFilterText();
        RefreshManaList();
    }

    public void PrevGradeFilter()
    {
        filterGradeIndex = NormalizeFilterIndex(filterGradeIndex - 1, AxieDatabaseHelper.GetManaGradeFilters().Length);
        RefreshFilterText();
        RefreshManaList();
    }

    public void NextGradeFilter()
    {
        filterGradeIndex = NormalizeFilterIndex(filterGradeIndex + 1, AxieDatabaseHelper.GetManaGradeFilters().Length);
        RefreshFilterText();
        RefreshManaList();
    }

    /// <summary>
    /// Toggles the selected rune's favourite flag, passing the full rune list so the helper can
    /// apply its limit.
    /// </summary>
    public void ToggleFavouriteSelectedMana()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (selectedManaCoreRef == null
            || selectedManaCoreRef.accountItemObj == null
            || string.IsNullOrEmpty(selectedManaCoreRef.accountItemObj.id))
        {
            return;
        }

        string manaCoreId = selectedManaCoreRef.accountItemObj.id;
        bool setFavourite = !ManaCoreFavouriteHelper.IsFavourite(manaCoreId);
        // A refused change is reported as the favourite limit, and the star is redrawn so it keeps
        // showing the unchanged state.
        if (!ManaCoreFavouriteHelper.TrySetFavourite(manaCoreId, setFavourite, AxieSessionHelper.GetManaCoreList()))
        {
            DisplayFavouriteLimitReachedMessage();
            RefreshFavouriteButton();
            return;
        }

        // On success the actions are redrawn, since favourites cannot be salvaged, and the list is
        // rebuilt through SortForUi.
        RefreshFavouriteButton();
        RefreshButton();
        RefreshManaList();
    }

    private void DisplayFavouriteLimitReachedMessage()
    {
        lobbyController.DisplayMessagePanel("Unavailable", "You can only favourite up to " + ManaCoreFavouriteHelper.GetMaxFavouriteCount().ToString() + " mana runes.");
    }

    private void DisplayFavouriteSalvageBlockedMessage()
    {
        lobbyController.DisplayMessagePanel("Unavailable", "Favourited mana runes cannot be salvaged.");
    }

    public void DisplayForgeInfoImage()
    {
        // Falls back to the lobby's info panel when none was assigned.
        if (infoPanelController == null && lobbyController != null)
        {
            infoPanelController = lobbyController.infoPanelController;
        }
        if (infoPanelController != null)
        {
            infoPanelController.DisplayInfoPanel("ManaCores.png");
        }
    }

    /// <summary>
    /// RefreshButton runs first so the quantity is clamped and totalManaDustRequired matches it;
    /// the guard then repeats the upgrade rules against the current dust count, and nothing is sent
    /// if any fails.
    /// </summary>
    public void UpgradeItem()
    {
        if (selectedManaCoreRef == null)
        {
            return;
        }
        RefreshButton();

        int maxGrade = AxieDatabaseHelper.GetMaxManaCoreGrade();
        if (selectedManaCoreRef.grade >= maxGrade || upgradeQuantity <= 0 || selectedManaCoreRef.grade + upgradeQuantity > maxGrade || AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.ManaDust) < totalManaDustRequired)
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");

        // The upgrade button is prepared with a busy label; if the shared request cannot begin,
        // nothing is sent.
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(upgradeButtonRoot, "Upgrading...");
        if (!lobbyController.TryBeginInlineRequest(ManaForgeMutationRequestKey, busyTarget))
        {
            return;
        }

        // The type is recorded before sending so the shared callback reads the upgrade response.
        pendingMutationType = "upgrade";
        APIHelper.UpgradeItem(AxieSessionHelper.GetAccountWallet().id, selectedManaCoreRef.accountItemObj.id, upgradeQuantity, CheckMutationResponseAndRefresh);
    }

    public void ResetItem()
    {
        // Checked before asking and again once confirmed, since the selection, its grade or its
        // equip state may change while the prompt is open and the request uses the selection at
        // confirm time.
        if (!CanResetSelectedManaCore())
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        confirmationController.GetConfirmation(DestructiveConfirmationMessage, ResetItemConfirmed);
    }

    private void ResetItemConfirmed()
    {
        if (!CanResetSelectedManaCore())
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");

        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(resetButtons, "Resetting...");
        if (!lobbyController.TryBeginInlineRequest(ManaForgeMutationRequestKey, busyTarget))
        {
            return;
        }

        pendingMutationType = "reset";
        APIHelper.ResetItem(
            AxieSessionHelper.GetAccountWallet().id,
            selectedManaCoreRef.accountItemObj.id,
            CheckMutationResponseAndRefresh);
    }

    public void SalvageItem()
    {
        if (selectedManaCoreRef == null)
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        // A favourited rune gets the blocked message here instead of the confirmation.
        if (!CanSalvageSelectedManaCore(true))
        {
            return;
        }

        confirmationController.GetConfirmation(DestructiveConfirmationMessage, SalvageItemConfirmed);
    }

    private void SalvageItemConfirmed()
    {
        // Re-checked after confirmation for the same reason as reset; the message can show again
        // if the rune became a favourite meanwhile.
        if (!CanSalvageSelectedManaCore(true))
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");

        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(salvageButtons, "Salvaging...");
        if (!lobbyController.TryBeginInlineRequest(ManaForgeMutationRequestKey, busyTarget))
        {
            return;
        }

        pendingMutationType = "salvage";
        APIHelper.SalvageItem(
            AxieSessionHelper.GetAccountWallet().id,
            selectedManaCoreRef.accountItemObj.id,
            CheckMutationResponseAndRefresh);
    }

    /// <summary>
    /// RefreshButton runs first so the buttons match the state being checked; reset needs a grade
    /// above 0 and the rune unequipped.
    /// </summary>
    private bool CanResetSelectedManaCore()
    {
        if (selectedManaCoreRef == null || selectedManaCoreRef.accountItemObj == null)
        {
            return false;
        }

        RefreshButton();
        return selectedManaCoreRef.grade > 0 && !AxieSessionHelper.IsManaCoreBeingUsed(selectedManaCoreRef.accountItemObj.id);
    }

    /// <summary>
    /// Favourite is checked before grade and equip state, and shows the blocked message only when
    /// asked to.
    /// </summary>
    private bool CanSalvageSelectedManaCore(bool displayBlockedMessage)
    {
        if (selectedManaCoreRef == null || selectedManaCoreRef.accountItemObj == null)
        {
            return false;
        }

        RefreshButton();
        if (IsSelectedManaFavourite())
        {
            if (displayBlockedMessage)
            {
                DisplayFavouriteSalvageBlockedMessage();
            }
            return false;
        }
        return selectedManaCoreRef.grade <= 0 && !AxieSessionHelper.IsManaCoreBeingUsed(selectedManaCoreRef.accountItemObj.id);
    }

    public void AttemptRemoveEquip()
    {
        if (selectedManaCoreRef == null)
        {
            return;
        }

        // Unequipping is confirmed first; RemoveEquip then sends the request for the item captured
        // here.
        pendingUnequipItemRef = selectedManaCoreRef.accountItemObj;
        confirmationController.GetConfirmation("Unequip this from all Teams?", RemoveEquip);
    }

    void RemoveEquip()
    {
        if (pendingUnequipItemRef == null)
        {
            return;
        }

        // Builds the request from the wallet id and the captured item id.
        GenericItemRequest request = new GenericItemRequest();
        request.data = new GenericItemRequestData(
            AxieSessionHelper.GetAccountWallet().id,
            pendingUnequipItemRef.id
        );
        APIHelper.RemoveEquip(request, CheckRemoveEquipResponseAndRefresh);
    }

    void CheckRemoveEquipResponseAndRefresh()
    {
        // A result code of "0" is success: the reply data is applied, the item is marked
        // unequipped through LobbyMutationHelper, and the team, items and forge views are redrawn
        // before the list is rebuilt.
        if (APIHelper.instance.removeEquipResponse != null && APIHelper.instance.removeEquipResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(APIHelper.instance.removeEquipResponse.data);
            LobbyMutationHelper.ApplyItemUnequipped(pendingUnequipItemRef);
            pendingUnequipItemRef = null;
            lobbyController.RefreshUi(LobbyUiScope.Team | LobbyUiScope.Items | LobbyUiScope.Forge);
            RefreshManaList();
        }
        else
        {
            pendingUnequipItemRef = null;
            lobbyController.DisplayErrorPanel(APIHelper.instance.removeEquipResponse != null ? APIHelper.instance.removeEquipResponse.resultMessage : "Mana Forge request failed");
        }
    }

    /// <summary>
    /// Picks the response field matching pendingMutationType; an unknown or cleared type leaves it
    /// null and ends in the generic error message.
    /// </summary>
    private void CheckMutationResponseAndRefresh()
    {
        GenericItemResponse genericItemResponse = null;
        if (pendingMutationType != null && pendingMutationType.Equals("upgrade"))
        {
            genericItemResponse = APIHelper.instance.upgradeItemResponse;
        }
        else if (pendingMutationType != null && pendingMutationType.Equals("reset"))
        {
            genericItemResponse = APIHelper.instance.resetItemResponse;
        }
        else if (pendingMutationType != null && pendingMutationType.Equals("salvage"))
        {
            genericItemResponse = APIHelper.instance.salvageItemResponse;
        }

        // On success the busy state is kept: the reply data is applied without its items, then the
        // full item list is fetched and CheckAccountItemsAfterMutation ends the request.
        if (genericItemResponse != null && genericItemResponse.resultCode.Equals("0"))
        {
            LobbyMutationHelper.ApplyGenericItemResponseWithoutItems(genericItemResponse.data);
            APIHelper.GetAccountItems(AxieSessionHelper.GetAccountWallet().id, CheckAccountItemsAfterMutation);
            return;
        }

        // On failure the pending type is cleared and the shared request ended before the error
        // shows, so later actions can start.
        string errorMessage = genericItemResponse != null ? genericItemResponse.resultMessage : "Mana Forge request failed";
        pendingMutationType = null;
        lobbyController.EndInlineRequest(ManaForgeMutationRequestKey);
        lobbyController.DisplayErrorPanel(errorMessage);
    }

    private void CheckAccountItemsAfterMutation()
    {
        // A missing response at any level replaces the session item list with an empty one rather
        // than keeping the old list.
        GetAccountItemsResponseWrapper response = APIHelper.instance.getAccountItemsResponseWrapper;
        AccountItemObjList accountItemObjList = response != null && response.response != null && response.response.data != null
            ? response.response.data.listAccountItems
            : null;
        AxieSessionHelper.SetAccountItemsList(accountItemObjList != null && accountItemObjList.items != null ? accountItemObjList.items : new List<AccountItemObj>());

        // The mutation is finished only here; the header is redrawn along with the team, items and
        // forge views.
        pendingMutationType = null;
        lobbyController.EndInlineRequest(ManaForgeMutationRequestKey);
        lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Team | LobbyUiScope.Items | LobbyUiScope.Forge);
        RefreshManaList();
    }

    /// <summary>
    /// Searches the scene once; the flag is set only after all binding steps have run.
    /// </summary>
    private void BindRuntimeControls()
    {
        if (runtimeControlsBound)
        {
            return;
        }

        if (infoPanelController == null && lobbyController != null)
        {
            infoPanelController = lobbyController.infoPanelController;
        }

        BindFilterControls();
        BindRightPanelControls();

        // The quantity holder is searched under the upgrade button, then the manage group, then
        // the whole panel; its label and the minus and plus buttons are bound only if one is
        // found.
        if (quantityCountRoot == null)
        {
            quantityCountRoot = FindChildByName(upgradeButtonRoot, "QuantityCount");
        }
        if (quantityCountRoot == null)
        {
            quantityCountRoot = FindChildByName(manageButtonRoot, "QuantityCount");
        }
        if (quantityCountRoot == null)
        {
            quantityCountRoot = FindChildByName(forgePanel, "QuantityCount");
        }
        if (quantityCountRoot != null)
        {
            if (upgradeQuantityText == null)
            {
                // Prefers a child named "Text_SlotCount", else the first text under the holder,
                // inactive ones included.
                GameObject quantityLabelObject = FindChildByName(quantityCountRoot, "Text_SlotCount");
                upgradeQuantityText = quantityLabelObject != null ? quantityLabelObject.GetComponent<TextMeshProUGUI>() : quantityCountRoot.GetComponentInChildren<TextMeshProUGUI>(true);
            }
            BindQuantityButtons();
        }

        if (favouriteButtonRoot == null)
        {
            favouriteButtonRoot = FindChildByName(forgePanel, "FavouriteButton");
        }
        if (favouriteButtonRoot != null)
        {
            if (starOnRoot == null)
            {
                starOnRoot = FindChildByName(favouriteButtonRoot, "StarOn");
            }
            if (starOffRoot == null)
            {
                starOffRoot = FindChildByName(favouriteButtonRoot, "StarOff");
            }
            // Favourite and info buttons are found by name under the panel and bound through
            // BindButton, so an existing Inspector listener for the same method is not doubled.
            BindButton(GetPrimaryButton(favouriteButtonRoot), ToggleFavouriteSelectedMana, "ToggleFavouriteSelectedMana");
        }

        GameObject infoButtonRoot = FindChildByName(forgePanel, "Button_Info");
        if (infoButtonRoot != null)
        {
            BindButton(GetPrimaryButton(infoButtonRoot), DisplayForgeInfoImage, "DisplayForgeInfoImage");
        }

        runtimeControlsBound = true;
    }

    /// <summary>
    /// Finds the filter rows by name; without the group nothing is bound and the Inspector
    /// references stay. The tier filter row is always hidden.
    /// </summary>
    private void BindFilterControls()
    {
        GameObject filterGroupRoot = FindChildByName(forgePanel, "ManaFilterGroup");
        if (filterGroupRoot == null)
        {
            return;
        }

        GameObject effectFilterRoot = FindChildByName(filterGroupRoot, "ManaEffectFilter");
        GameObject colorFilterRoot = FindChildByName(filterGroupRoot, "ManaFilter");
        GameObject tierFilterRoot = FindChildByName(filterGroupRoot, "TierFilter");
        GameObject gradeFilterRoot = FindChildByName(filterGroupRoot, "GradeFilter");

        if (tierFilterRoot != null)
        {
            tierFilterRoot.SetActive(false);
        }

        // Scene text replaces the Inspector reference only when found.
        effectFilterText = FindFilterText(effectFilterRoot, "EffectText", effectFilterText);
        colorFilterText = FindFilterText(colorFilterRoot, "ManaTypeText", colorFilterText);
        gradeFilterText = FindFilterText(gradeFilterRoot, "GradeText", gradeFilterText);

        BindFilterRow(effectFilterRoot, PrevEffectFilter, "PrevEffectFilter", NextEffectFilter, "NextEffectFilter");
        BindFilterRow(colorFilterRoot, PrevColorFilter, "PrevColorFilter", NextColorFilter, "NextColorFilter");
        BindFilterRow(gradeFilterRoot, PrevGradeFilter, "PrevGradeFilter", NextGradeFilter, "NextGradeFilter");
    }

    private TextMeshProUGUI FindFilterText(GameObject filterRoot, string textObjectName, TextMeshProUGUI fallback)
    {
        GameObject textObject = FindChildByName(filterRoot, textObjectName);
        TextMeshProUGUI text = textObject != null ? textObject.GetComponent<TextMeshProUGUI>() : null;
        return text != null ? text : fallback;
    }

    private void BindFilterRow(GameObject filterRoot, UnityAction previousAction, string previousMethodName, UnityAction nextAction, string nextMethodName)
    {
        if (filterRoot == null)
        {
            return;
        }

        // The left arrow steps back and the right arrow steps forward.
        GameObject previousButtonRoot = FindChildByName(filterRoot, "Button_Stage_Arrow_L");
        GameObject nextButtonRoot = FindChildByName(filterRoot, "Button_Stage_Arrow_R");
        BindButton(GetPrimaryButton(previousButtonRoot), previousAction, previousMethodName);
        BindButton(GetPrimaryButton(nextButtonRoot), nextAction, nextMethodName);
    }

    /// <summary>
    /// Prefers the new right panel, hiding the legacy one when both exist. With a right panel,
    /// every right-side reference is cleared and found again under it, replacing Inspector values;
    /// without one, details are bound under the whole panel and existing references are kept.
    /// </summary>
    private void BindRightPanelControls()
    {
        GameObject newRightPanelRoot = FindChildByName(forgePanel, "ManaGroupRight_New");
        GameObject legacyRightPanelRoot = FindChildByName(forgePanel, "ManaGroupRight");
        manaGroupRightRoot = newRightPanelRoot != null ? newRightPanelRoot : legacyRightPanelRoot;
        if (manaGroupRightRoot == null)
        {
            BindDetailControls();
            return;
        }

        if (newRightPanelRoot != null && legacyRightPanelRoot != null && !ReferenceEquals(newRightPanelRoot, legacyRightPanelRoot))
        {
            legacyRightPanelRoot.SetActive(false);
        }

        manaGroupRightRoot.SetActive(true);
        ResetRightPanelReferences();
        manaCoreDetailsRoot = FindChildByName(manaGroupRightRoot, "ManaCoreNode");
        manaTierPanelRoot = FindChildByName(manaGroupRightRoot, "ManaTierPanel");
        manageButtonRoot = FindChildByName(manaGroupRightRoot, "ManageButtonGroup");

        BindDetailControls();
        BindEffectRowControls();
        BindActionControls();
    }

    /// <summary>
    /// Nulls every right-side reference and gives fresh empty lists, so only objects found under
    /// the chosen panel are used.
    /// </summary>
    private void ResetRightPanelReferences()
    {
        manaCoreDetailsRoot = null;
        manaTierPanelRoot = null;
        rankBorderImage = null;
        manaCoreImage = null;
        manaCoreNameText = null;
        manaCoreGradeRoot = null;
        manaCoreGradeText = null;
        manaCoreNameAutoSizeMax = -1f;
        manaCoreGradeAutoSizeMax = -1f;
        manaChargeTierBadgeText = null;
        manaActiveTierBadgeText = null;
        manaColorBadgeText = null;
        manaColorIconImage = null;
        manaColorIconSceneSprite = null;
        hasManaColorIconSceneLayout = false;
        manaColorIconRoots = new List<GameObject>();
        effectRoots = new List<GameObject>();
        effectTypeImages = new List<Image>();
        effectChargeTexts = new List<TextMeshProUGUI>();
        effectThresholdTexts = new List<TextMeshProUGUI>();
        effectTexts = new List<TextMeshProUGUI>();
        manageButtonRoot = null;
        upgradeButtonRoot = null;
        resetButtons = null;
        salvageButtons = null;
        unequipButton = null;
        upgradeCostText = null;
        resetReturnText = null;
        salvageReturnText = null;
        quantityCountRoot = null;
        upgradeQuantityText = null;
        addQuantityButtonGroup = null;
        minusQuantityButtonGroup = null;
        upgradeButtonGroup = null;
        resetButtonGroup = null;
        salvageButtonGroup = null;
        favouriteButtonRoot = null;
        starOnRoot = null;
        starOffRoot = null;
        upgradeActionButton = null;
        resetActionButton = null;
        salvageActionButton = null;
        unequipActionButton = null;
        addQuantityButton = null;
        minusQuantityButton = null;
    }

    /// <summary>
    /// Each reference is looked up only while still null, under the right panel or else the whole
    /// forge panel; without a details holder the rest is skipped.
    /// </summary>
    private void BindDetailControls()
    {
        if (manaCoreDetailsRoot == null)
        {
            GameObject detailRootParent = manaGroupRightRoot != null ? manaGroupRightRoot : forgePanel;
            manaCoreDetailsRoot = FindChildByName(detailRootParent, "ManaCoreNode");
        }
        if (manaTierPanelRoot == null)
        {
            GameObject detailRootParent = manaGroupRightRoot != null ? manaGroupRightRoot : forgePanel;
            manaTierPanelRoot = FindChildByName(detailRootParent, "ManaTierPanel");
        }
        if (manaCoreDetailsRoot == null)
        {
            return;
        }

        if (rankBorderImage == null)
        {
            GameObject frameObject = FindChildByName(manaCoreDetailsRoot, "Frame");
            rankBorderImage = frameObject != null ? frameObject.GetComponent<Image>() : null;
        }
        if (manaCoreImage == null)
        {
            // The image is "ManaCore", or "PrimalCore" when that is absent.
            GameObject imageObject = FindChildByName(manaCoreDetailsRoot, "ManaCore");
            if (imageObject == null)
            {
                imageObject = FindChildByName(manaCoreDetailsRoot, "PrimalCore");
            }
            manaCoreImage = imageObject != null ? imageObject.GetComponent<Image>() : null;
        }
        if (manaCoreNameText == null)
        {
            GameObject textObject = FindChildByName(manaCoreDetailsRoot, "Name");
            manaCoreNameText = textObject != null ? textObject.GetComponent<TextMeshProUGUI>() : null;
        }
        if (manaCoreGradeRoot == null)
        {
            manaCoreGradeRoot = FindChildByName(manaCoreDetailsRoot, "Grade");
        }
        if (manaCoreGradeText == null)
        {
            GameObject gradeRootObject = manaCoreGradeRoot != null ? manaCoreGradeRoot : manaCoreDetailsRoot;
            GameObject textObject = FindChildByName(gradeRootObject, "TextGrade");
            manaCoreGradeText = textObject != null ? textObject.GetComponent<TextMeshProUGUI>() : null;
        }
        // Font caps are captured at bind time, before any rune text is written, so they record the
        // scene sizes.
        CaptureSelectedManaCoreTextSceneSizes();
        if (manaChargeTierBadgeText == null)
        {
            GameObject textObject = FindChildByName(manaCoreDetailsRoot, "Text_ChargeTiers");
            manaChargeTierBadgeText = textObject != null ? textObject.GetComponent<TextMeshProUGUI>() : null;
        }
        if (manaActiveTierBadgeText == null)
        {
            GameObject textObject = FindChildByName(manaCoreDetailsRoot, "Text_ActiveTiers");
            manaActiveTierBadgeText = textObject != null ? textObject.GetComponent<TextMeshProUGUI>() : null;
        }
        if (manaColorBadgeText == null)
        {
            GameObject textObject = FindChildByName(manaCoreDetailsRoot, "Text_ManaColor");
            manaColorBadgeText = textObject != null ? textObject.GetComponent<TextMeshProUGUI>() : null;
        }
        // The colour badge supplies both the single icon image and the named type holders; its
        // sprite and layout are recorded before anything replaces them.
        GameObject manaColorIconRoot = FindChildByName(manaCoreDetailsRoot, "Badge_ManaColor");
        if (manaColorIconRoot != null)
        {
            GameObject manaColorIconObject = FindChildByName(manaColorIconRoot, "Mana");
            manaColorIconImage = manaColorIconObject != null ? manaColorIconObject.GetComponent<Image>() : null;
            CaptureManaColorIconSceneVisual();
            AddManaTypeIconRoot(manaColorIconRoot, "Prism");
            AddManaTypeIconRoot(manaColorIconRoot, "Star");
            AddManaTypeIconRoot(manaColorIconRoot, "Sun");
            AddManaTypeIconRoot(manaColorIconRoot, "Moon");
        }

        if (favouriteButtonRoot == null)
        {
            favouriteButtonRoot = FindChildByName(manaCoreDetailsRoot, "FavouriteButton");
        }
    }

    private void CaptureSelectedManaCoreTextSceneSizes()
    {
        CapTextAutoSizeAtSceneSize(manaCoreNameText, ref manaCoreNameAutoSizeMax);
        CapTextAutoSizeAtSceneSize(manaCoreGradeText, ref manaCoreGradeAutoSizeMax);
    }

    /// <summary>
    /// Records the icon's starting sprite, size and scale; without a rect transform only the sprite
    /// is kept and layout restore stays off.
    /// </summary>
    private void CaptureManaColorIconSceneVisual()
    {
        if (manaColorIconImage == null)
        {
            return;
        }

        manaColorIconSceneSprite = manaColorIconImage.sprite;
        RectTransform rectTransform = manaColorIconImage.rectTransform;
        if (rectTransform == null)
        {
            hasManaColorIconSceneLayout = false;
            return;
        }

        manaColorIconSceneSizeDelta = rectTransform.sizeDelta;
        manaColorIconSceneLocalScale = rectTransform.localScale;
        hasManaColorIconSceneLayout = true;
    }

    /// <summary>
    /// Puts the recorded size and scale back each time the sprite changes; does nothing if they
    /// were never recorded.
    /// </summary>
    private void RestoreManaColorIconSceneLayout()
    {
        if (!hasManaColorIconSceneLayout || manaColorIconImage == null)
        {
            return;
        }

        RectTransform rectTransform = manaColorIconImage.rectTransform;
        if (rectTransform == null)
        {
            return;
        }

        rectTransform.sizeDelta = manaColorIconSceneSizeDelta;
        rectTransform.localScale = manaColorIconSceneLocalScale;
    }

    /// <summary>
    /// Adds a named holder only once; a duplicate is ignored.
    /// </summary>
    private void AddManaTypeIconRoot(GameObject colorIconRoot, string iconName)
    {
        if (colorIconRoot == null || manaColorIconRoots == null)
        {
            return;
        }

        GameObject iconObject = FindChildByName(colorIconRoot, iconName);
        if (iconObject != null && !manaColorIconRoots.Contains(iconObject))
        {
            manaColorIconRoots.Add(iconObject);
        }
    }

    /// <summary>
    /// Rows named "Mana Tier 1" to "Mana Tier 4" are collected in order, skipping missing ones, so
    /// row index n is the nth row found. Each found row adds exactly one entry to every list, null
    /// or white where a part is missing, keeping all lists the same length.
    /// </summary>
    private void BindEffectRowControls()
    {
        if (manaTierPanelRoot == null)
        {
            return;
        }

        effectRoots = new List<GameObject>();
        effectTypeImages = new List<Image>();
        effectChargeTexts = new List<TextMeshProUGUI>();
        effectThresholdTexts = new List<TextMeshProUGUI>();
        effectTexts = new List<TextMeshProUGUI>();
        effectChargeDefaultColors = new List<Color>();
        effectThresholdDefaultColors = new List<Color>();
        effectDefaultColors = new List<Color>();

        for (int i = 1; i <= 4; i++)
        {
            GameObject rootObject = FindChildByName(manaTierPanelRoot, "Mana Tier " + i.ToString());
            if (rootObject == null)
            {
                continue;
            }

            effectRoots.Add(rootObject);
            GameObject typeObject = FindChildByName(rootObject, "Mana");
            // The icon is "Mana", or "EffectIcon" when that is absent.
            if (typeObject == null)
            {
                typeObject = FindChildByName(rootObject, "EffectIcon");
            }
            effectTypeImages.Add(typeObject != null ? typeObject.GetComponent<Image>() : null);

            GameObject chargeObject = FindChildByName(rootObject, "ChargeText");
            TextMeshProUGUI chargeText = chargeObject != null ? chargeObject.GetComponent<TextMeshProUGUI>() : null;
            effectChargeTexts.Add(chargeText);
            effectChargeDefaultColors.Add(chargeText != null ? chargeText.color : Color.white);

            GameObject thresholdObject = FindChildByName(rootObject, "ThresholdMin");
            TextMeshProUGUI thresholdText = thresholdObject != null ? thresholdObject.GetComponent<TextMeshProUGUI>() : null;
            effectThresholdTexts.Add(thresholdText);
            effectThresholdDefaultColors.Add(thresholdText != null ? thresholdText.color : Color.white);

            GameObject factorObject = FindChildByName(rootObject, "BaseFactor");
            TextMeshProUGUI factorText = factorObject != null ? factorObject.GetComponent<TextMeshProUGUI>() : null;
            effectTexts.Add(factorText);
            effectDefaultColors.Add(factorText != null ? factorText.color : Color.white);
        }
    }

    /// <summary>
    /// Finds the action buttons, their texts and canvas groups under the manage group and binds the
    /// four actions; without the group nothing is bound.
    /// </summary>
    private void BindActionControls()
    {
        if (manageButtonRoot == null)
        {
            return;
        }

        upgradeButtonRoot = FindChildByName(manageButtonRoot, "Button_Upgrade");
        resetButtons = FindChildByName(manageButtonRoot, "Button_Reset");
        salvageButtons = FindChildByName(manageButtonRoot, "Button_Salvage");
        unequipButton = FindChildByName(manageButtonRoot, "Button_Unequip");
        quantityCountRoot = FindChildByName(manageButtonRoot, "QuantityCount");
        GameObject upgradeCostObject = FindChildByName(manageButtonRoot, "Text_SlotCount");
        upgradeCostText = upgradeCostObject != null ? upgradeCostObject.GetComponent<TextMeshProUGUI>() : null;

        GameObject resetReturnObject = resetButtons != null ? FindChildByName(resetButtons, "ResetGain") : null;
        resetReturnText = resetReturnObject != null ? resetReturnObject.GetComponent<TextMeshProUGUI>() : null;

        GameObject salvageReturnObject = salvageButtons != null ? FindChildByName(salvageButtons, "SalvageGain") : null;
        salvageReturnText = salvageReturnObject != null ? salvageReturnObject.GetComponent<TextMeshProUGUI>() : null;

        GameObject quantityTextObject = quantityCountRoot != null ? FindChildByName(quantityCountRoot, "Text_Qty") : null;
        upgradeQuantityText = quantityTextObject != null ? quantityTextObject.GetComponent<TextMeshProUGUI>() : null;

        GameObject upgradeTextObject = upgradeButtonRoot != null ? FindChildByName(upgradeButtonRoot, "Text_Upgrade") : null;
        // The upgrade label is "Text_Upgrade", else the first text under the button.
        upgradeActionText = upgradeTextObject != null ? upgradeTextObject.GetComponent<TextMeshProUGUI>() : upgradeButtonRoot != null ? upgradeButtonRoot.GetComponentInChildren<TextMeshProUGUI>(true) : null;
        upgradeButtonGroup = upgradeButtonRoot != null ? upgradeButtonRoot.GetComponent<CanvasGroup>() : null;
        resetButtonGroup = resetButtons != null ? resetButtons.GetComponent<CanvasGroup>() : null;
        salvageButtonGroup = salvageButtons != null ? salvageButtons.GetComponent<CanvasGroup>() : null;

        upgradeActionButton = GetPrimaryButton(upgradeButtonRoot);
        resetActionButton = GetPrimaryButton(resetButtons);
        salvageActionButton = GetPrimaryButton(salvageButtons);
        unequipActionButton = GetPrimaryButton(unequipButton);

        BindButton(upgradeActionButton, UpgradeItem, "UpgradeItem");
        BindButton(resetActionButton, ResetItem, "ResetItem");
        BindButton(salvageActionButton, SalvageItem, "SalvageItem");
        BindButton(unequipActionButton, AttemptRemoveEquip, "AttemptRemoveEquip");
    }

    /// <summary>
    /// Assigns the quantity buttons by position: the leftmost by anchored x becomes minus and the
    /// rightmost plus. Without a rect transform the array index is used as x. With one button it
    /// becomes minus only and plus stays null.
    /// </summary>
    private void BindQuantityButtons()
    {
        Button[] buttons = quantityCountRoot.GetComponentsInChildren<Button>(true);
        if (buttons == null || buttons.Length == 0)
        {
            return;
        }

        Button leftButton = null;
        Button rightButton = null;
        float leftX = float.MaxValue;
        float rightX = float.MinValue;

        for (int i = 0; i < buttons.Length; i++)
        {
            RectTransform buttonRectTransform = buttons[i].GetComponent<RectTransform>();
            float buttonX = buttonRectTransform != null ? buttonRectTransform.anchoredPosition.x : i;
            if (buttonX < leftX)
            {
                leftX = buttonX;
                leftButton = buttons[i];
            }
            if (buttonX > rightX)
            {
                rightX = buttonX;
                rightButton = buttons[i];
            }
        }

        minusQuantityButton = leftButton;
        addQuantityButton = rightButton != leftButton ? rightButton : null;

        if (minusQuantityButton != null && minusQuantityButtonGroup == null)
        {
            minusQuantityButtonGroup = minusQuantityButton.GetComponent<CanvasGroup>();
        }
        if (addQuantityButton != null && addQuantityButtonGroup == null)
        {
            addQuantityButtonGroup = addQuantityButton.GetComponent<CanvasGroup>();
        }

        // Each click steps the quantity by one.
        BindButton(minusQuantityButton, delegate { MinusQuantity(1); }, "MinusQuantity");
        BindButton(addQuantityButton, delegate { AddQuantity(1); }, "AddQuantity");
    }

    /// <summary>
    /// Uses a button on the object itself, else the first one below it, inactive ones included.
    /// </summary>
    private Button GetPrimaryButton(GameObject rootObject)
    {
        if (rootObject == null)
        {
            return null;
        }

        Button button = rootObject.GetComponent<Button>();
        return button != null ? button : rootObject.GetComponentInChildren<Button>(true);
    }

    /// <summary>
    /// If the button already calls this method on this component from the Inspector, that listener
    /// is kept and no code listener is added, so a click never runs the action twice. Every other
    /// Inspector listener is switched off and all code listeners removed, so repeated binding
    /// replaces rather than stacks.
    /// </summary>
    private void BindButton(Button button, UnityAction action, string methodName)
    {
        if (button == null || action == null)
        {
            return;
        }

        bool hasExpectedPersistentListener = HasPersistentButtonListener(button, this, methodName);
        DisableUnexpectedPersistentButtonListeners(button, this, methodName);
        button.onClick.RemoveAllListeners();
        if (!hasExpectedPersistentListener)
        {
            button.onClick.AddListener(action);
        }
    }

    /// <summary>
    /// Looks for an Inspector listener with the same target object and the same method name.
    /// </summary>
    private bool HasPersistentButtonListener(Button button, UnityEngine.Object target, string methodName)
    {
        if (button == null)
        {
            return false;
        }

        int persistentListenerCount = button.onClick.GetPersistentEventCount();
        for (int i = 0; i < persistentListenerCount; i++)
        {
            if (button.onClick.GetPersistentTarget(i) == target
                && string.Equals(button.onClick.GetPersistentMethodName(i), methodName))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Switches off every Inspector listener except the matching one; they stay registered but are
    /// no longer called.
    /// </summary>
    private void DisableUnexpectedPersistentButtonListeners(Button button, UnityEngine.Object target, string methodName)
    {
        if (button == null)
        {
            return;
        }

        int persistentListenerCount = button.onClick.GetPersistentEventCount();
        for (int i = 0; i < persistentListenerCount; i++)
        {
            if (button.onClick.GetPersistentTarget(i) == target
                && string.Equals(button.onClick.GetPersistentMethodName(i), methodName))
            {
                continue;
            }

            button.onClick.SetPersistentListenerState(i, UnityEventCallState.Off);
        }
    }

    /// <summary>
    /// Walks the root and all its descendants, inactive ones included, and returns the first whose
    /// name equals the given name exactly, case included; returns null for a missing root, an empty
    /// name or no match.
    /// </summary>
    private GameObject FindChildByName(GameObject rootObject, string objectName)
    {
        if (rootObject == null || string.IsNullOrEmpty(objectName))
        {
            return null;
        }

        Transform[] transforms = rootObject.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < transforms.Length; i++)
        {
            if (transforms[i].name.Equals(objectName))
            {
                return transforms[i].gameObject;
            }
        }
        return null;
    }
}
