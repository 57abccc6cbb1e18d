/*
 * Runs a lobby panel where the player picks a creature, one of its six parts and an owned scroll,
 * previews the skill that scroll's part would give, and sends a morph request. Three indexes
 * (axieIndex, partIndex, scrollIndex) select into axieList, the parts of the selected entry, and
 * scrollList. The refresh chain is RefreshAxieDisplay, which calls RefreshPartDisplay, then
 * InitializeScrollList, then RefreshScrollDisplay. That order matters because the scroll list is
 * filtered by the selected part's type and its rebuild resets scrollIndex. A morph goes from
 * InitiateMorphPart through a confirmation to MorphPart, which saves the selection in the pending
 * fields, and then to CheckMorphPartResponseAndRefresh, which applies the result to the session
 * and redraws.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class SpiritMorphController : MonoBehaviour
{

    /// <summary>
    /// Optional panel that is refreshed whenever the scroll display refreshes or the panel opens; a
    /// null value is skipped.
    /// </summary>
    public MorphExtractionController extractionController;
    /// <summary>
    /// The same key opens the lobby's inline request in MorphPart and closes it in both response
    /// branches, so the start and end of one request are paired.
    /// </summary>
    private const string SpiritMorphRequestKey = "spirit-morph.mutation";

    public GameObject spiritMorphPanel;
    public AxieLobbyController lobbyController;
    public ConfirmationController confirmationController;
    public ObtainedController obtainedController;
    public GameObject axieMorphEffect;

    public Image scrollImage;

    /// <summary>
    /// These three arrays are indexed by part slot, and RefreshPartDisplay writes slots 0 to 5, so
    /// each needs at least six entries.
    /// </summary>
    public Image[] partImages;
    public TextMeshProUGUI[] partLevelTexts;
    public GameObject[] partSelectedRoots;

    public Image axieCharacterImage;
    public AxieMixerController axieMixer;
    public TextMeshProUGUI axieLevelText;
    public TextMeshProUGUI axieNameText;

    public GameObject skillScrollRoot;
    public TextMeshProUGUI skillLevelText;
    public TextMeshProUGUI skillNameText;
    public Image skillImage;
    public Image skillResourceRequirementImage;
    public TextMeshProUGUI skillResourceRequirementText;
    public GameObject skillRoot;
    public GameObject skillActiveRoot;
    public GameObject skillPassiveRoot;
    public GameObject skillTriggerRoot;
    public TextMeshProUGUI skillActiveDescText;
    public TextMeshProUGUI skillPassiveDescText;
    public TextMeshProUGUI skillTriggerDescText;

    public Image axieClassImage;
    public TextMeshProUGUI spiritGradeText;
    public Image axieBaseAffinityImage;
    public TextMeshProUGUI morphPartCountText;

    public Sprite moonSprite;
    public Sprite sunSprite;
    public Sprite starSprite;

    /// <summary>
    /// One gem image per part slot for each evolution stage; RefreshPartDisplay fills stage 1 to 3
    /// from these lists at slot index i.
    /// </summary>
    public List<Image> partStage1GemImages;
    public List<Image> partStage2GemImages;
    public List<Image> partStage3GemImages;

    /// <summary>
    /// Per-slot roots toggled by whether that part has a morphPartId; the off roots are always
    /// hidden.
    /// </summary>
    public List<GameObject> scrollOnRoots;
    public List<GameObject> scrollOffRoots;
    public List<GameObject> morphEffectRoots;

    public GameObject manageMorphRoot;
    public GameObject scrollSelectionRoot;
    public GameObject noScrollRoot;
    public GameObject partStatRoot;

    public Image partImage;
    public TextMeshProUGUI partNameText;

    public TextMeshProUGUI scrollCountText;

    public Button morphButton;
    public CanvasGroup morphButtonGroup;
    public TextMeshProUGUI morphButtonText;

    /// <summary>
    /// Filled from the session, with or without starter entries depending on the session setting;
    /// scrollList holds only scrolls whose part type matches the selected part.
    /// </summary>
    public List<Axie> axieList;
    public List<AccountItemObj> scrollList;

    public int axieIndex;
    public int partIndex;
    public int scrollIndex;
    /// <summary>
    /// Snapshot taken when the request is sent, so the response is applied to the creature, scroll
    /// and part chosen at that moment even if the player browses meanwhile; -1 means no morph is
    /// pending.
    /// </summary>
    private Axie pendingMorphAxie;
    private AccountItemObj pendingMorphScroll;
    private int pendingMorphPartIndex = -1;

    /// <summary>
    /// Prepares the shared busy target for the morph button with a "..." busy label and 0.6 busy
    /// alpha; callers must allow a null result.
    /// </summary>
    private InlineBusyTarget EnsureMorphBusyTarget()
    {
        var target = LobbyBusyButtonUtility.Prepare(morphButtonGroup, "...", morphButtonText);
        if (target != null)
        {
            target.busyAlpha = 0.6f;
        }

        return target;
    }

    /// <summary>
    /// While a request is busy, the new label and interactivity are stored as the idle state to
    /// restore later rather than overwriting the busy visuals. Otherwise they are applied at once
    /// and captured as the idle state. blocksRaycasts follows interactable so a disabled button
    /// also ignores clicks.
    /// </summary>
    private void ApplyMorphButtonState(string label, bool interactable, float alpha)
    {
        var busyTarget = EnsureMorphBusyTarget();
        if (busyTarget != null && busyTarget.isBusy)
        {
            busyTarget.SetIdleState(alpha, interactable, interactable, label, interactable);
            return;
        }

        if (morphButtonText != null)
        {
            morphButtonText.text = label;
        }

        if (morphButtonGroup != null)
        {
            morphButtonGroup.interactable = interactable;
            morphButtonGroup.alpha = alpha;
            morphButtonGroup.blocksRaycasts = interactable;
        }

        if (busyTarget != null)
        {
            busyTarget.CaptureCurrentIdleState();
        }
    }

    /// <summary>
    /// Not serialized, so it is set only from code; it is treated as a one-shot callback and
    /// cleared when the panel closes.
    /// </summary>
    [System.NonSerialized]
    public System.Action onReturnToTransfusion;

    /// <summary>
    /// Rebuilds the list and starts from the first creature and its first part, then runs the full
    /// refresh chain in order.
    /// </summary>
    public void InitializeSpiritMorphAxies()
    {
        if (AxieSessionHelper.GetShowStarterAxies())
        {
            axieList = AxieSessionHelper.GetAxieList();
        }
        else
        {
            axieList = AxieSessionHelper.GetAxieListWithoutStarterAxies();
        }
        axieIndex = 0;
        partIndex = 0;
        
        RefreshAxieDisplay();
        InitializeScrollList();
        RefreshScrollDisplay();
    }

    /// <summary>
    /// Remembers the selected creature id and part id before the list is replaced, then finds them
    /// again by id so the selection survives reordering.
    /// </summary>
    public void ReloadAxieFromSession()
    {
        var selectedAxie = axieList != null && axieIndex >= 0 && axieIndex < axieList.Count ? axieList[axieIndex] : null;
        string selectedPartId = selectedAxie != null && selectedAxie.parts != null && partIndex >= 0 && partIndex < selectedAxie.parts.Length
            ? selectedAxie.parts[partIndex].id
            : null;

        if (AxieSessionHelper.GetShowStarterAxies())
        {
            axieList = AxieSessionHelper.GetAxieList();
        }
        else
        {
            axieList = AxieSessionHelper.GetAxieListWithoutStarterAxies();
        }

        // On an empty list it returns before any index is touched, leaving the indexes and display
        // unchanged.
        if (axieList == null || axieList.Count == 0)
            return;

        int restoredIndex = selectedAxie != null
            ? axieList.FindIndex(axie => axie.id == selectedAxie.id)
            : -1;
        // If the id is gone, the old index is clamped into range. Example: index 3 with the list
        // shrunk to 3 entries becomes 2; if the id is now found at position 1, the index becomes
        // 1.
        axieIndex = restoredIndex >= 0 ? restoredIndex : Mathf.Clamp(axieIndex, 0, axieList.Count - 1);

        var selectedParts = axieList[axieIndex].parts;
        int restoredPartIndex = selectedPartId != null
            ? System.Array.FindIndex(selectedParts, part => part.id == selectedPartId)
            : -1;
        // Same restore for the part: matched by id in the new parts array, otherwise clamped to
        // its bounds.
        partIndex = restoredPartIndex >= 0 ? restoredPartIndex : Mathf.Clamp(partIndex, 0, selectedParts.Length - 1);

        RefreshAxieDisplay();
        InitializeScrollList();
        RefreshScrollDisplay();
    }

    /// <summary>
    /// Steps back with wrap-around: with 4 creatures, index 0 becomes -1 and then 3.
    /// </summary>
    public void PrevAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        axieIndex--;
        if(axieIndex < 0)
        {
            axieIndex = axieList.Count - 1;
        }

        // A new creature means a new selected part, so compatible scrolls must be filtered again
        // before the scroll display reads scrollIndex.
        RefreshAxieDisplay();
        InitializeScrollList();
        RefreshScrollDisplay();
    }

    public void NextAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        axieIndex++;
        if (axieIndex >= axieList.Count)
        {
            axieIndex = 0;
        }

        RefreshAxieDisplay();
        InitializeScrollList();
        RefreshScrollDisplay();
    }

    /// <summary>
    /// Changing the part only redraws the part row; the creature header is left as is, but scrolls
    /// are refiltered for the new part type.
    /// </summary>
    public void SelectPart(int selectedPartIndex)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        partIndex = selectedPartIndex;

        RefreshPartDisplay();
        InitializeScrollList();
        RefreshScrollDisplay();
    }

    /// <summary>
    /// Wraps to the last scroll. With an empty list the index becomes -1, but RefreshScrollDisplay
    /// then takes its no-scroll branch and never reads it.
    /// </summary>
    public void PrevScroll()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        scrollIndex--;

        if(scrollIndex < 0)
        {
            scrollIndex = scrollList.Count - 1;
        }
        RefreshScrollDisplay();
    }

    public void NextScroll()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        scrollIndex++;
        if (scrollIndex >= scrollList.Count)
        {
            scrollIndex = 0;
        }
        RefreshScrollDisplay();
    }

    /// <summary>
    /// Resets scrollIndex to 0 first so it is valid for the rebuilt list. A scroll is kept when the
    /// part id in its Part metadata resolves to a part base whose partType name equals the selected
    /// part's type string.
    /// </summary>
    public void InitializeScrollList()
    {
        scrollIndex = 0;
        List<AccountItemObj> scrollListFromSession = AxieSessionHelper.GetScrollList();
        scrollList = new List<AccountItemObj>();

        Part part = axieList[axieIndex].parts[partIndex];

        if(scrollListFromSession.Count > 0)
        {
            foreach(AccountItemObj accountItemObj in scrollListFromSession)
            {
                var compatiblePartBase = AxieDatabaseHelper.GetPartBase(accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString()).value);

                if(part.type.Equals(compatiblePartBase.partType.ToString()))
                {
                    scrollList.Add(accountItemObj);
                }
            }
        }
    }

    /// <summary>
    /// The skill preview uses the scroll's part at the level of the creature's current part.
    /// Example: a Lv 3 part with a scroll for part X shows X's skill at level 3, along with X's
    /// name and image.
    /// </summary>
    public void RefreshScrollDisplay()
    {
        Axie axie = axieList[axieIndex];
        Part axiePart = axie.parts[partIndex];
        int axieSkillLevel = axiePart.level;
        if (scrollList != null && scrollList.Count > 0)
        {
            AccountItemObj accountItemObj = scrollList[scrollIndex];
            PartBase compatiblePart = AxieDatabaseHelper.GetPartBase(accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString()).value);
            AxieSkillBase axieSkillBase = AxieDatabaseHelper.GetAxieSkillBase(compatiblePart, axieSkillLevel);
            if (axieSkillBase != null)
            {
                var axieActiveSkillEffectDesc = axieSkillBase.GetActiveSkillEffectDesc();
                var axiePassiveSkillEffectDesc = axieSkillBase.GetPassiveSkillEffectDesc();
                var axieTriggerSkillEffectDesc = axieSkillBase.GetTriggerSkillEffectDesc();
                // Each description row shows only when its text is non-empty and not the literal
                // "None"; otherwise the row is hidden.
                if (axieActiveSkillEffectDesc.Length > 0 && !axieActiveSkillEffectDesc.Equals("None"))
                {
                    skillActiveDescText.text = axieActiveSkillEffectDesc;
                    skillActiveRoot.SetActive(true);
                }
                else
                {
                    skillActiveRoot.SetActive(false);
                }

                if (axiePassiveSkillEffectDesc.Length > 0 && !axiePassiveSkillEffectDesc.Equals("None"))
                {
                    skillPassiveDescText.text = axiePassiveSkillEffectDesc;
                    skillPassiveRoot.SetActive(true);
                }
                else
                {
                    skillPassiveRoot.SetActive(false);
                }

                if (axieTriggerSkillEffectDesc.Length > 0 && !axieTriggerSkillEffectDesc.Equals("None"))
                {
                    skillTriggerDescText.text = axieTriggerSkillEffectDesc;
                    skillTriggerRoot.SetActive(true);
                }
                else
                {
                    skillTriggerRoot.SetActive(false);
                }

                // Only the first positive cost is shown, checked in order: index 0 as moon, 1 as
                // star, 2 as sun. Example: gemModifiers {0, 2, 1} shows the star sprite with "2".
                var boardModifier = axieSkillBase.GetSkillRequirement();

                if (boardModifier.gemModifiers[0] > 0)
                {
                    skillResourceRequirementImage.sprite = moonSprite;
                    skillResourceRequirementText.text = boardModifier.gemModifiers[0].ToString();
                    skillResourceRequirementImage.gameObject.SetActive(true);
                }
                else if (boardModifier.gemModifiers[1] > 0)
                {
                    skillResourceRequirementImage.sprite = starSprite;
                    skillResourceRequirementText.text = boardModifier.gemModifiers[1].ToString();
                    skillResourceRequirementImage.gameObject.SetActive(true);
                }
                else if (boardModifier.gemModifiers[2] > 0)
                {
                    skillResourceRequirementImage.sprite = sunSprite;
                    skillResourceRequirementText.text = boardModifier.gemModifiers[2].ToString();
                    skillResourceRequirementImage.gameObject.SetActive(true);
                }
                else
                {
                    skillResourceRequirementImage.gameObject.SetActive(false);
                    skillResourceRequirementText.text = "";
                }

                skillLevelText.text = "Lv " + axieSkillLevel.ToString();
                skillNameText.text = compatiblePart.partName;
                skillImage.sprite = compatiblePart.image;

                LobbyUiTransitionUtility.Show(skillRoot);
            }
            else
            {
                // When no skill base exists at this level, the skill block is hidden, but the part
                // image, name and scroll details below are still shown.
                LobbyUiTransitionUtility.Hide(skillRoot);
            }

            partImage.sprite = compatiblePart.image;
            partNameText.text = compatiblePart.partName;

            ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseByName(accountItemObj.ItemBase.name);

            scrollImage.sprite = ResourceHelper.LoadItemSprite(itemBase.imageUrl);

            // The counter is 1-based: index 0 of 3 scrolls reads "1/3".
            scrollCountText.text = (scrollIndex + 1).ToString() + "/" + scrollList.Count.ToString();

            // A scroll that is on sale always disables the button with "ON SALE", whatever the
            // morph capacity.
            if (!accountItemObj.IsOnSale())
            {
                // Morph capacity comes from spirit grade and tier. A part that already has a
                // morphPartId is a replacement and adds no new morph, so it stays allowed at full
                // capacity. Example: capacity 2 with 2 morphed gives MORPH on a morphed part and
                // MAXED on an unmorphed one. Capacity 0 on an unmorphed part gives NO MORPH.
                int morphablePartCount = AxieDatabaseHelper.GetMorphPartCount(axie.spiritGrade, axie.tier);
                bool isMorphed = StringUtil.IsNotBlank(axiePart.morphPartId);
                int axieMorphedPartCount = AxieDatabaseHelper.GetAxieMorphedPartCount(axie);
                bool hasRemainingMorphCapacity = axieMorphedPartCount < morphablePartCount;

                if (axieMorphedPartCount <= morphablePartCount && (hasRemainingMorphCapacity || isMorphed))
                {
                    ApplyMorphButtonState("MORPH", true, 1f);
                }
                else if (morphablePartCount <= 0)
                {
                    ApplyMorphButtonState("NO MORPH", false, 0.8f);
                }
                else
                {
                    ApplyMorphButtonState("MAXED", false, 0.8f);
                }
                noScrollRoot.SetActive(false);
                scrollSelectionRoot.SetActive(true);
                partStatRoot.SetActive(true);
            }
            else
            {
                ApplyMorphButtonState("ON SALE", false, 0.8f);
                noScrollRoot.SetActive(false);
                scrollSelectionRoot.SetActive(true);
                partStatRoot.SetActive(true);
            }
        }
        else
        {
            ApplyMorphButtonState("NO SCROLLS", false, 0.8f);
            // Here skillRoot is switched off directly instead of through the Hide transition used
            // above.
            skillRoot.SetActive(false);
            noScrollRoot.SetActive(true);
            scrollSelectionRoot.SetActive(false);
            partStatRoot.SetActive(false);
        }

        // The management block is always activated, whether or not any scrolls exist.
        manageMorphRoot.SetActive(true);
        if (extractionController != null)
        {
            extractionController.Refresh();
        }

        // Runs last so the layout sizes match the texts and rows set above.
        ForceLayoutGroup();
    }

    public void RefreshAxieDisplay()
    {
        Axie axie = axieList[axieIndex];

        // The creature is assigned to the mixer before InitiateMix, which builds the character
        // from it.
        axieMixer.axie = axie;
        axieMixer.InitiateMix();

        axieNameText.text = axie.name;
        axieLevelText.text = axie.level.ToString();

        axieClassImage.sprite = axie.axieBase.classSprite;

        // If the affinity is none of the three gem types, the sprite from the previously shown
        // creature stays in place.
        if (axie.axieBase.baseAffinity.Equals(AxieGemType.Moon))
        {
            axieBaseAffinityImage.sprite = moonSprite;
        }
        else if (axie.axieBase.baseAffinity.Equals(AxieGemType.Sun))
        {
            axieBaseAffinityImage.sprite = sunSprite;
        }
        else if (axie.axieBase.baseAffinity.Equals(AxieGemType.Star))
        {
            axieBaseAffinityImage.sprite = starSprite;
        }

        spiritGradeText.text = axie.spiritGrade.ToString();

        int axieMorphedPartCount = AxieDatabaseHelper.GetAxieMorphedPartCount(axie);

        int totalMorphablePartCount = AxieDatabaseHelper.GetMorphPartCount(axie.spiritGrade, axie.tier);

        // A capacity of zero or less reads "No Morph" instead of "0/0".
        if(totalMorphablePartCount <= 0)
        {
            morphPartCountText.text = "No Morph";
        }
        else
        {
            morphPartCountText.text = axieMorphedPartCount.ToString() + "/" + totalMorphablePartCount.ToString();
        }

        RefreshPartDisplay();
    }

    /// <summary>
    /// Redraws all six fixed part slots and marks only the slot at partIndex as selected.
    /// </summary>
    public void RefreshPartDisplay()
    {
        Axie axie = axieList[axieIndex];

        for (int i = 0; i < 6; i++)
        {
            Part axiePart = axie.parts[i];

            int stageLevel = axiePart.evoLevel;

            partLevelTexts[i].text = "Lv " + axiePart.level.ToString();
            partImages[i].sprite = axiePart.partBase.image;

            if (i == partIndex)
            {
                partSelectedRoots[i].SetActive(true);
            }
            else
            {
                partSelectedRoots[i].SetActive(false);
            }

            Sprite gemSprite = AxieDatabaseHelper.GetPartGemSprite(axiePart.partBase.partClass);
            Sprite noneSprite = AxieDatabaseHelper.GetPartGemSprite(AxieClass.None);

            // evoLevel 3 fills all three gems and 2 fills two. Any other value, including 0 or
            // values above 3, fills only the first. Example: evoLevel 2 shows gem, gem, none.
            if (stageLevel == 3)
            {
                partStage1GemImages[i].sprite = gemSprite;
                partStage2GemImages[i].sprite = gemSprite;
                partStage3GemImages[i].sprite = gemSprite;
            }
            else if (stageLevel == 2)
            {
                partStage1GemImages[i].sprite = gemSprite;
                partStage2GemImages[i].sprite = gemSprite;
                partStage3GemImages[i].sprite = noneSprite;
            }
            else
            {
                partStage1GemImages[i].sprite = gemSprite;
                partStage2GemImages[i].sprite = noneSprite;
                partStage3GemImages[i].sprite = noneSprite;
            }

            var isMorphed = StringUtil.IsNotBlank(axiePart.morphPartId);

            morphEffectRoots[i].SetActive(isMorphed);
            scrollOnRoots[i].SetActive(isMorphed);
            scrollOffRoots[i].SetActive(false);
        }
    }

    /// <summary>
    /// Expects both roots to carry a VerticalLayoutGroup and a ContentSizeFitter. The groups are
    /// disabled, the canvases are flushed, vertical inputs are recalculated and the fitters resize
    /// before the groups are re-enabled, so new content is measured in the same frame.
    /// </summary>
    public void ForceLayoutGroup()
    {
        var skillRootVerticalLayoutGroup = skillScrollRoot.GetComponent<VerticalLayoutGroup>();
        var skillRootContentSizeFitter = skillScrollRoot.GetComponent<ContentSizeFitter>();

        var manageMorphVerticalLayoutGroup = manageMorphRoot.GetComponent<VerticalLayoutGroup>();
        var manageMorphContentSizeFitter = manageMorphRoot.GetComponent<ContentSizeFitter>();

        skillRootVerticalLayoutGroup.enabled = false;
        manageMorphVerticalLayoutGroup.enabled = false;

        Canvas.ForceUpdateCanvases();

        skillRootVerticalLayoutGroup.CalculateLayoutInputVertical();
        manageMorphVerticalLayoutGroup.CalculateLayoutInputVertical();

        skillRootContentSizeFitter.SetLayoutVertical();
        manageMorphContentSizeFitter.SetLayoutVertical();

        skillRootVerticalLayoutGroup.enabled = true;
        manageMorphVerticalLayoutGroup.enabled = true;
    }

    /// <summary>
    /// The extraction panel is refreshed before the panel is shown, so it opens with current data.
    /// </summary>
    public void DisplaySpiritMorphPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        
        if (extractionController != null)
        {
            extractionController.Refresh();
        }

        LobbyUiTransitionUtility.Show(spiritMorphPanel);
    }

    public void CloseSpiritMorphPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideSpiritMorphPanel();

        // The callback is copied and cleared before it is invoked. It runs at most once per
        // assignment, and a handler that assigns a new callback is not wiped.
        var handler = onReturnToTransfusion;
        onReturnToTransfusion = null;
        handler?.Invoke();
    }

    public void HideSpiritMorphPanel()
    {
        LobbyUiTransitionUtility.Hide(spiritMorphPanel);
    }

    /// <summary>
    /// Both confirmations call MorphPart and pass no cancel action; only the prompt text depends on
    /// whether the part already has a morph.
    /// </summary>
    public void InitiateMorphPart()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (StringUtil.IsNotBlank(axieList[axieIndex].parts[partIndex].morphPartId))
        {
            // Replace current Morphed Part
            confirmationController.GetConfirmation("Confirm Replace Morph?", MorphPart, null);
        }
        else
        {
            // New Morph
            confirmationController.GetConfirmation("Confirm Morph?", MorphPart, null);
        }
    }

    public void MorphPart()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        // Returns when no scroll exists at the current index, for example when the list is empty.
        if (scrollList == null || scrollList.Count <= scrollIndex)
            return;

        InlineBusyTarget requestTarget = EnsureMorphBusyTarget();
        // Nothing is snapshotted or sent if the lobby does not begin the inline request.
        if (!lobbyController.TryBeginInlineRequest(SpiritMorphRequestKey, requestTarget))
            return;

        // The selection is saved before sending because the response callback reads these fields
        // instead of the live indexes.
        pendingMorphAxie = axieList[axieIndex];
        pendingMorphScroll = scrollList[scrollIndex];
        pendingMorphPartIndex = partIndex;
        axieMorphEffect.SetActive(true);

        MorphPartRequest morphPartRequest = new MorphPartRequest();

        MorphPartRequestData morphPartRequestData = new MorphPartRequestData();
        morphPartRequestData.accountWalletId = AxieSessionHelper.GetAccountWallet().id;
        morphPartRequestData.axieId = pendingMorphAxie.id;
        // The request carries only the wallet, creature and scroll item ids; the part index stays
        // local and is used to update the part on success.
        morphPartRequestData.accountItemId = pendingMorphScroll.id;

        morphPartRequest.data = morphPartRequestData;

        APIHelper.MorphPart(morphPartRequest, CheckMorphPartResponseAndRefresh);
    }

    /// <summary>
    /// The morph effect is hidden on every response. A resultCode of "0" counts as success; any
    /// other code or a null response takes the error branch.
    /// </summary>
    public void CheckMorphPartResponseAndRefresh()
    {
        axieMorphEffect.SetActive(false);

        if (APIHelper.instance.morphPartResponse != null
            && APIHelper.instance.morphPartResponse.resultCode.Equals("0"))
        {
            obtainedController.ResetObtainedList();
            obtainedController.SetTitle("PART MORPHED");

            AccountItemObj accountItemObj = pendingMorphScroll;

            AccountItemMetadataObj itemMetadata = accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());

            string partId = itemMetadata.value;
            PartBase partBase = AxieDatabaseHelper.GetPartBase(partId);

            string partName = partBase.partName;

            Axie axie = pendingMorphAxie;

            obtainedController.SetAxieLevelObtained(axie, partName);

            // The session record is updated by creature id and part type, and the snapshot
            // creature's part at the saved index is updated only after a bounds check.
            AxieSessionHelper.UpdateAxieMorphIdInList(axie.id, partBase.partType.ToString(), partId);
            if (axie != null && pendingMorphPartIndex >= 0 && axie.parts != null && pendingMorphPartIndex < axie.parts.Length)
            {
                axie.parts[pendingMorphPartIndex].morphPartId = partId;
            }
            // Exactly one scroll is consumed from the session inventory on success.
            AxieSessionHelper.ReduceAccountItemQuantityByAccountItemId(accountItemObj.id, 1);

            obtainedController.DisplayObtainedPanel();
            lobbyController.EndInlineRequest(SpiritMorphRequestKey);
            // The reload runs after the request has ended and restores the selection by id, so the
            // view stays on the same creature and part after the update.
            ReloadAxieFromSession();
            lobbyController.RefreshAxieData();
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items);
            // The forge is only marked dirty rather than redrawn now, unlike the header and items,
            // which are refreshed immediately.
            lobbyController.MarkDirty(LobbyUiScope.Forge);
        }
        else
        {
            lobbyController.EndInlineRequest(SpiritMorphRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.morphPartResponse != null ? APIHelper.instance.morphPartResponse.resultMessage : "Unable to morph the part.");
        }

        // The snapshot is cleared after both branches, so a later response cannot reuse a stale
        // creature, scroll or part index.
        pendingMorphAxie = null;
        pendingMorphScroll = null;
        pendingMorphPartIndex = -1;
    }
}
