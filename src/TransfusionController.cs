/*
 * Drives the lobby's Transfusion screen: the player cycles a source axie, a receiving axie and a
 * crystal from the TransCrystal item list. The panel shows levels, spirit grades, crystal stats,
 * the spirit-stone cost or refund and morph-slot counts, and it enables the button only when the
 * crystal is owned, enough stones are held and no morph overflow is forecast. Every change of
 * selection runs RefreshRequiredTransCrystal, which picks a default ordinary crystal and redraws
 * the manage panel. Ordinary crystals go through APIHelper.TransferExp, and pending fields
 * snapshot the pair, the levels and the stone delta so the callback can update the session
 * inventory locally. Crystals whose Morphs metadata factor is 1 take the extreme path: a preview
 * returns a token that is stored on extremeRequest and sent with the confirmation, and surplus
 * morphs send the player to the spirit-morph screen, whose return callback rebuilds the pair and
 * previews again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using DarkTonic.MasterAudio;
/// <summary>
/// Holds two selections, each as an index into axieList plus the Axie object at that index. The
/// Prev/Next handlers keep the two indexes distinct, and every refresh reads selectedFromAxie and
/// selectedToAxie rather than the indexes.
/// </summary>
public class TransfusionController : MonoBehaviour
{
    /// <summary>
    /// Scene references the handlers call into: the lobby controller supplies request gating, error
    /// panels and account refresh, and obtainedController builds the result panel.
    /// </summary>
    public GameObject transfusionPanel;
    public EditTeamController editTeamController;
    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public TransitionHelper transitionController;

    public Image fromAxieImage;
    public AxieMixerController fromAxieMixer;
    public Image fromAxieClassImage;
    public Image fromAxieBorderImage;
    public TextMeshProUGUI fromAxieLevelText;
    public TextMeshProUGUI fromAxieNameText;
    public TextMeshProUGUI fromAxieSpiritGradeText;
    public GameObject fromAxieTransfuseEffect;  // Colorful lines effect
    public TextMeshProUGUI fromAxieMorphSlotText;

    public Image toAxieImage;
    public AxieMixerController toAxieMixer;
    public Image toAxieClassImage;
    public Image toAxieBorderImage;
    public TextMeshProUGUI toAxieLevelText;
    public TextMeshProUGUI toAxieNameText;
    public TextMeshProUGUI toAxieSpiritGradeText;
    public GameObject toAxieTransfuseEffect;
    public TextMeshProUGUI toAxieMorphSlotText;

    public Image transCrystalImage;
    public Image transCrystalBorderImage;
    public TextMeshProUGUI transCrystalCountText;

    public CanvasGroup transfuseButtonGroup;
    public TextMeshProUGUI transfuseButtonText;

    /// <summary>
    /// statRoots, statNameTexts, statValueTexts and statImages are parallel arrays indexed together
    /// in RefreshCrystalInfo, so the text and image arrays must be at least as long as statRoots.
    /// </summary>
    public GameObject[] statRoots;
    public TextMeshProUGUI[] statNameTexts;
    public TextMeshProUGUI[] statValueTexts;
    public Image[] statImages;

    public GameObject spiritStonePanel;
    public TextMeshProUGUI spiritStoneText;

    /// <summary>
    /// Rebuilt from the session in InitiateTranfusion and RestorePair; whether starter axies are
    /// included follows AxieSessionHelper.GetShowStarterAxies.
    /// </summary>
    public System.Collections.Generic.List<Axie> axieList;
    public int selectedFromAxieIndex;
    public Axie selectedFromAxie;
    /// <summary>
    /// Starts at 1 so the receiver differs from the source at index 0.
    /// </summary>
    public int selectedToAxieIndex = 1;
    public Axie selectedToAxie;

    /// <summary>
    /// Every crystal of type TransCrystal, extreme ones included; selectedTransCrystalIndex points
    /// into this list and wraps around in NextTransCrystal and PrevTransCrystal.
    /// </summary>
    public System.Collections.Generic.List<ItemBaseObj> transCrystalList;
    public int selectedTransCrystalIndex;

    /// <summary>
    /// Snapshot taken in TransferExp before the ordinary request is sent and read by
    /// CheckTransferExpResponseAndSaveExtData. This lets the result panel show the levels from
    /// before the transfer, and lets the callback apply the stone delta that was shown to the
    /// player, even if the selection changes in the meantime. The callback clears all of these
    /// afterwards.
    /// </summary>
    private Axie pendingFromAxie;
    private Axie pendingToAxie;
    private ItemBaseObj pendingTransCrystal;
    private int pendingSpiritStoneDelta;
    private int pendingFromAxieLevel;
    private int pendingToAxieLevel;

    /// <summary>
    /// A crystal counts as extreme when its Morphs metadata row has factor 1. A null item, null
    /// metadata or a missing row yields false, so such crystals follow the ordinary path.
    /// </summary>
    private static bool IsExtreme(ItemBaseObj item) {
        ItemBaseMetadataObj morph = item == null ? null : item.metadatas
            ?.GetItemBaseMetadataByName(ItemMetadataName.Morphs);
        return morph != null && morph.factor == 1;
    }

    /// <summary>
    /// Returns 0 for a null axie or one without parts, so the slot labels and overflow checks never
    /// pass missing data to the database helper.
    /// </summary>
    private static int MorphedCount(Axie axie) {
        return axie?.parts == null ? 0 : AxieDatabaseHelper.GetAxieMorphedPartCount(axie);
    }

    private static int PostSwapCapacity(Axie receiver, Axie donor) {
        // The receiver takes the donor's spirit grade and keeps its own tier.
        return AxieDatabaseHelper.GetMorphPartCount(donor.spiritGrade, receiver.tier);
    }

    /// <summary>
    /// Only extreme crystals swap morphs, so for any other crystal both overflow flags stay false.
    /// The source's overflow compares the receiver's morph count against what the source can hold
    /// after taking the receiver's grade, and the receiver's overflow is the reverse. A true result
    /// disables the transfuse button in RefreshManageTransfusePanel.
    /// </summary>
    private bool RefreshMorphSlots(ItemBaseObj crystal) {
        bool extreme = IsExtreme(crystal);
        bool fromOverflow = extreme && MorphedCount(selectedToAxie) > PostSwapCapacity(selectedFromAxie, selectedToAxie);
        bool toOverflow = extreme && MorphedCount(selectedFromAxie) > PostSwapCapacity(selectedToAxie, selectedFromAxie);
        SetMorphSlotText(fromAxieMorphSlotText, selectedFromAxie, selectedToAxie, extreme, fromOverflow);
        SetMorphSlotText(toAxieMorphSlotText, selectedToAxie, selectedFromAxie, extreme, toOverflow);
        return fromOverflow || toOverflow;
    }

    /// <summary>
    /// Reddish tint for a label whose incoming morphs exceed its capacity after the swap.
    /// </summary>
    private static readonly Color MorphSlotOverflowColor = new Color(1f, 0.38f, 0.38f);
    /// <summary>
    /// The first label's own colour is captured on first use and then reused as the normal colour
    /// for both labels.
    /// </summary>
    private Color? morphSlotDefaultColor;

    /// <summary>
    /// Writes morphed/capacity for the axie's current grade and tier, e.g. 2/3. For an extreme
    /// crystal it appends the forecast after the swap, e.g. 2/3 &gt;&gt; 4/3 when the other axie
    /// brings 4 morphs and this axie will hold 3; that is the overflow case, which is coloured red.
    /// </summary>
    private void SetMorphSlotText(TextMeshProUGUI label, Axie axie, Axie other, bool extreme,
                                  bool overflow) {
        if (label == null) return;
        if (!morphSlotDefaultColor.HasValue) morphSlotDefaultColor = label.color;
        string text = MorphedCount(axie) + "/" + AxieDatabaseHelper.GetMorphPartCount(axie.spiritGrade, axie.tier);
        if (extreme) {
            text += " >> " + MorphedCount(other) + "/" + PostSwapCapacity(axie, other);
        }
        label.text = text;
        label.color = overflow ? MorphSlotOverflowColor : morphSlotDefaultColor.Value;
    }
    /// <summary>
    /// Set while an extreme preview or confirmation request is outstanding. TransfuseExtreme,
    /// PreviewExtreme, ConfirmExtreme and CloseExtremePreview all return early while it is true.
    /// </summary>
    private bool extremeBusy;

    /// <summary>
    /// Key shared by the lobby's blocking and inline request gates, so ordinary and extreme
    /// transfusions are tracked under the same name.
    /// </summary>
    private const string TransfusionRequestKey = "transfusion.transfer";
    private const string DefaultTransfuseButtonLabel = "Transfuse";

    /// <summary>
    /// Sends transfer-exp for an extreme crystal directly, without a preview token, and on success
    /// rebuilds state from a full account refresh instead of patching the session the way the
    /// ordinary path does. The axie objects and their levels are captured first
    /// so the result panel can show levels from before and after.
    /// </summary>
    private void TransfuseExtreme() {
        if (extremeBusy) return;
        Axie fromBefore = selectedFromAxie, toBefore = selectedToAxie;
        int fromLevel = fromBefore.level, toLevel = toBefore.level;
        TransferExpRequest request = new TransferExpRequest { data = new TransferExpRequestData {
                accountWalletId = AxieSessionHelper.GetAccountWallet().id, fromAxieId = fromBefore.id,
                toAxieId = toBefore.id, itemBaseId = transCrystalList[selectedTransCrystalIndex].id } };
        // The busy flag and the effects are set before sending and are reset in the callback on
        // every outcome.
        extremeBusy = true;
        fromAxieTransfuseEffect.SetActive(true); toAxieTransfuseEffect.SetActive(true);
        lobbyController.BeginBlockingRequest(TransfusionRequestKey);
        APIHelper.SendLobbyRequestOnce<TransferExpResponse>("transfer-exp", request, response => {
            extremeBusy = false;
            fromAxieTransfuseEffect.SetActive(false); toAxieTransfuseEffect.SetActive(false);
            // Only resultCode 0 counts as success; a null response is treated as failure.
            bool success = response?.resultCode == "0";
            lobbyController.EndRequest(TransfusionRequestKey, success);
            if (!success) {
                lobbyController.DisplayErrorPanel(response?.resultMessage ?? "Unable to confirm Transfusion. Refreshing account.", false);
                // A null response leaves the outcome unknown, so the account is reloaded; a
                // response carrying an error code is only reported.
                if (response == null) lobbyController.RefreshAccountAndSyncLobby();
                return;
            }
            // A rejected confirmation must not fabricate a transfusion.
            lobbyController.RefreshAccountAfterMorphExtraction(() => {
                // RestorePair runs after the refresh so the selections point at the newly loaded
                // axie objects, which carry the levels after the transfer.
                RestorePair(request.data);
                RefreshRequiredTransCrystal();
                RefreshTransfusionPanel();
                // If RestorePair could not find the pair, the selections keep their old objects,
                // so the captured objects are used for the result rows.
                Axie newFrom = selectedFromAxie.id == fromBefore.id ? selectedFromAxie : fromBefore;
                Axie newTo = selectedToAxie.id == toBefore.id ? selectedToAxie : toBefore;
                obtainedController.ResetObtainedList();
                obtainedController.SetTitle("TRANSFUSED");
                obtainedController.SetAxieLevelObtained(newFrom, "Lv " + fromLevel + " >> " + newFrom.level);
                obtainedController.SetAxieLevelObtained(newTo, "Lv " + toLevel + " >> " + newTo.level);
                obtainedController.DisplayObtainedPanel();
            });
        });
    }

    /// <summary>
    /// Builds the request for the current pair and crystal and stores it in extremeRequest.
    /// SubmitExtreme sends that request, and DisplayExtremePreview later stamps it with the preview
    /// token.
    /// </summary>
    private void PreviewExtreme() {
        if (extremeBusy)
            return;

        extremeRequest = new TransferExpRequest {
            data = new TransferExpRequestData {
                accountWalletId = AxieSessionHelper.GetAccountWallet().id,
                fromAxieId = selectedFromAxie.id,
                toAxieId = selectedToAxie.id,
                itemBaseId = transCrystalList[selectedTransCrystalIndex].id
            }
        };
        SubmitExtreme(true);
    }

    /// <summary>
    /// Sends the stored request as a real transfer only when a preview token has arrived and the
    /// confirm button is still enabled. DisplayExtremePreview enables that button only when neither
    /// axie needs extraction.
    /// </summary>
    public void ConfirmExtreme() {
        if (!extremeBusy && extremeRequest?.data.extremePreviewToken != null && extremeConfirm.interactable)
            SubmitExtreme(false);
    }

    /// <summary>
    /// Shared by preview and confirmation. extremeRequest is read into a local before sending, so
    /// the callback keeps using this request even if the field is cleared in between.
    /// </summary>
    private void SubmitExtreme(bool preview) {
        extremeBusy = true;
        var request = extremeRequest;
        lobbyController.BeginBlockingRequest(TransfusionRequestKey);
        APIHelper.SendLobbyRequestOnce<TransferExpResponse>(preview ? "preview-extreme-transfusion" : "transfer-exp", request, response => {
            extremeBusy = false;
            lobbyController.EndRequest(TransfusionRequestKey, response?.resultCode == "0");
            // A response carrying a preview token is shown as a preview in two cases: when the
            // host answers with resultCode 2, which can also happen on the confirm call, and
            // whenever this call was a preview. Any other response closes the preview panel.
            if (response?.data != null && !string.IsNullOrEmpty(response.data.previewToken)
                && response.resultCode == "2")
                DisplayExtremePreview(response.data);
            else if (response?.data != null && !string.IsNullOrEmpty(response.data.previewToken)
                     && preview) {
                DisplayExtremePreview(response.data);
            } else {
                // extremeBusy was cleared above, so this call really hides the panel and drops
                // extremeRequest.
                CloseExtremePreview();
                // A preview that came back without a token is reported as an error even when its
                // resultCode is 0. A failed confirmation is reported and also triggers an account
                // reload.
                if (response?.resultCode != "0" || preview) {
                    lobbyController.DisplayErrorPanel(response?.resultMessage ?? "Unable to confirm Transfusion. Refreshing account.", false);
                    if (!preview) lobbyController.RefreshAccountAndSyncLobby();
                    return;
                }
                // On success the whole account is reloaded, and the pair is then found again by id
                // so the panel shows the swapped levels and morphs.
                lobbyController.RefreshAccountAfterMorphExtraction(() => {
                    RestorePair(request.data);
                    RefreshRequiredTransCrystal();
                    RefreshTransfusionPanel();
                    lobbyController.DisplayMessagePanel("Transfused",
                        "Progression and morphs swapped between " + selectedFromAxie.name + " and " + selectedToAxie.name + ".");
                });
            }
        });
    }

    /// <summary>
    /// Reloads axieList from the session and looks the pair up by id, because indexes can shift
    /// after a refresh. When either id is missing, the indexes keep whatever FindIndex returned,
    /// and the selected Axie objects stay unchanged.
    /// </summary>
    private void RestorePair(TransferExpRequestData data) {
        axieList = AxieSessionHelper.GetShowStarterAxies()
            ? AxieSessionHelper.GetAxieList()
            : AxieSessionHelper.GetAxieListWithoutStarterAxies();
        selectedFromAxieIndex = axieList.FindIndex(a => a.id == data.fromAxieId);
        selectedToAxieIndex = axieList.FindIndex(a => a.id == data.toAxieId);
        if (selectedFromAxieIndex >= 0 && selectedToAxieIndex >= 0) {
            selectedFromAxie = axieList[selectedFromAxieIndex];
            selectedToAxie = axieList[selectedToAxieIndex];
        }
    }

    /// <summary>
    /// Fills the preview from host data rather than from local forecasts: each side shows its
    /// incoming level, grade, morph count and capacity.
    /// </summary>
    private void DisplayExtremePreview(TransferExpResponseData data) {
        extremeRequest.data.extremePreviewToken = data.previewToken;  // host-authoritative binding
        extremeLeft.text = FormatIncoming(selectedFromAxie, data.fromAxieExtData, data.fromIncoming, data.fromCapacity);
        extremeRight.text = FormatIncoming(selectedToAxie, data.toAxieExtData, data.toIncoming, data.toCapacity);
        // An extract flag is true when that side would receive more morphs than its slots hold;
        // either flag disables confirmation.
        bool fromExtract = data.fromIncoming > data.fromCapacity;
        bool toExtract = data.toIncoming > data.toCapacity;
        // When a receiver shortfall exists, the source will overflow INTO that receiver.
        extractFrom.gameObject.SetActive(toExtract);
        extractTo.gameObject.SetActive(fromExtract);
        extremeConfirm.interactable = !fromExtract && !toExtract;
        // A positive stoneDelta is a cost and a negative one is a refund; e.g. -3 yields "3 Spirit
        // Stones returned", and 0 leaves out the stone part.
        extremeCost.text = "1 Extreme Transfusion Crystal" + (data.stoneDelta == 0 ? "" :
            "   •   " + Math.Abs(data.stoneDelta) + (data.stoneDelta > 0 ? " Spirit Stones spent" : " Spirit Stones returned"));
        extremePreviewPanel.SetActive(true);
    }

    /// <summary>
    /// Builds one side of the preview: a header line, then a count line with the surplus to
    /// extract, e.g. "5 incoming / 3 slots · Extract 2", then one line per incoming part. Each part
    /// line shows the text before the first hyphen of partId and either its morph id or a dash when
    /// the part is unmorphed.
    /// </summary>
    private static string FormatIncoming(Axie axie, AxieExtDataObj incoming, int count, int capacity) =>
        axie.name + "   ·   Lv " + incoming.level + "   SG " + incoming.spiritGrade + "\n"
        + count + " incoming / " + capacity + " slots" + (count > capacity ? "   ·   Extract " + (count - capacity) : "") + "\n\n"
        + string.Join("\n", incoming.AxiePartExtData.items.Select(p =>
            p.partId.Split('-')[0] + "   " + (string.IsNullOrEmpty(p.morphPartId) ? "—" : p.morphPartId)));

    /// <summary>
    /// Ignored while a request is in flight, so the panel and extremeRequest are not torn down
    /// mid-request. Clearing extremeRequest makes ConfirmExtreme do nothing until a new preview
    /// arrives.
    /// </summary>
    public void CloseExtremePreview() {
        if (extremeBusy)
            return;

        extremePreviewPanel.SetActive(false);
        extremeRequest = null;
    }

    /// <summary>
    /// Both handlers route to OpenExtraction with the axie whose morphs are to be extracted.
    /// </summary>
    public void ExtractFromSource() { OpenExtraction(selectedFromAxie); }

    public void ExtractFromTarget() { OpenExtraction(selectedToAxie); }

    /// <summary>
    /// Hands over to the spirit-morph screen with the donor selected. Its first morphed part is
    /// pre-selected, or part 0 when none is morphed.
    /// </summary>
    private void OpenExtraction(Axie donor) {
        // The preview is ephemeral; remember the pair so the player lands back
        // on a fresh preview when the flow returns (the token is single-use).
        // With no preview open yet, the pair is the current selection.
        var pair = extremeRequest?.data ?? new TransferExpRequestData {
            accountWalletId = AxieSessionHelper.GetAccountWallet().id, fromAxieId = selectedFromAxie.id,
            toAxieId = selectedToAxie.id, itemBaseId = transCrystalList[selectedTransCrystalIndex].id };
        // The request data was captured above, before this call clears extremeRequest, so the
        // return callback can still rebuild the pair and the crystal.
        CloseExtremePreview();
        HideTransfusion();
        SpiritMorphController spirit = lobbyController.spiritMorphController;
        spirit.InitializeSpiritMorphAxies();
        spirit.axieIndex = spirit.axieList.FindIndex(a => a.id == donor.id);
        spirit.partIndex = Math.Max(0, Array.FindIndex(donor.parts, part => !string.IsNullOrEmpty(part.morphPartId)));
        spirit.RefreshAxieDisplay();
        spirit.InitializeScrollList();
        spirit.RefreshScrollDisplay();
        // Runs when the spirit-morph screen returns. It reselects the same extreme crystal,
        // because RestorePair leaves the crystal index alone and PreviewExtreme reads that index
        // when building its request.
        spirit.onReturnToTransfusion = () => {
            RestorePair(pair);
            selectedTransCrystalIndex = transCrystalList.FindIndex(i => i.id == pair.itemBaseId);
            RefreshTransfusionPanel();
            DisplayTransfusion();
            PreviewExtreme();
        };
        spirit.DisplaySpiritMorphPanel();
    }
    /// <summary>
    /// Prepares the lobby's busy wrapper for the transfuse button, which shows "..." at 60% opacity
    /// while busy. It may return null, in which case callers set the canvas group directly.
    /// </summary>
    private InlineBusyTarget EnsureTransfuseBusyTarget() {
        var target = LobbyBusyButtonUtility.Prepare(transfuseButtonGroup, "...", transfuseButtonText);
        if (target != null) {
            target.busyAlpha = 0.6f;
        }
        return target;
    }
    /// <summary>
    /// While a request is busy, the new label, opacity and interactivity are stored as the idle
    /// state to restore later rather than applied now, so a refresh during the request cannot
    /// re-enable the button. Otherwise they are applied directly and recorded as the idle state.
    /// </summary>
    private void ApplyTransfuseButtonState(string label, bool interactable, float alpha) {
        var target = EnsureTransfuseBusyTarget();
        if (target != null && target.isBusy) {
            target.SetIdleState(alpha, interactable, interactable, label, interactable);
            return;
        }
        if (transfuseButtonText != null) transfuseButtonText.text = label;
        if (transfuseButtonGroup != null) {
            transfuseButtonGroup.alpha = alpha;
            transfuseButtonGroup.interactable = interactable;
            transfuseButtonGroup.blocksRaycasts = interactable;
        }
        if (target != null) target.CaptureCurrentIdleState(true, true, true);
    }
    /// <summary>
    /// Entry point for opening the screen fresh: the selections reset to the first two axies before
    /// the panel is shown.
    /// </summary>
    public void InitiateAndDisplayTranfusion()
    {
        InitiateTranfusion();
        DisplayTransfusion();
    }

    /// <summary>
    /// Indexes 0 and 1 require axieList to hold at least two axies. RefreshRequiredTransCrystal
    /// runs before RefreshTransfusionPanel because the panel reads the crystal index it chooses.
    /// </summary>
    public void InitiateTranfusion() {
        if (AxieSessionHelper.GetShowStarterAxies()) {
            axieList = AxieSessionHelper.GetAxieList();
        } else {
            axieList = AxieSessionHelper.GetAxieListWithoutStarterAxies();
        }

        selectedFromAxieIndex = 0;
        selectedFromAxie = axieList[selectedFromAxieIndex];

        selectedToAxieIndex = 1;
        selectedToAxie = axieList[selectedToAxieIndex];

        transCrystalList = AxieDatabaseHelper.GetItemBaseListByType(ItemBaseType.TransCrystal);
        RefreshRequiredTransCrystal();
        RefreshTransfusionPanel();
    }

    /// <summary>
    /// Opens the single-axie detail view by id for the current source; the next method does the
    /// same for the receiver.
    /// </summary>
    public void DisplayFromAxieDetail()
    {
        editTeamController.OpenAxieDetailSingle(selectedFromAxie.id);
    }
    public void DisplayToAxieDetail()
    {
        editTeamController.OpenAxieDetailSingle(selectedToAxie.id);
    }

    /// <summary>
    /// Chooses the default crystal for the pair: an ordinary crystal whose Level factor reaches the
    /// higher of the two levels, taking the first such crystal the player owns. For an evolved
    /// pair, where either spirit grade is above 0, only factors of at least the game's max level
    /// qualify. When no qualifying crystal is owned, unowned matches keep overwriting the index, so
    /// it ends on the last one. Example: levels 12 and 30 with factors 20, 40 and 60, where only
    /// the 60 crystal is owned, notes 40 first and then picks 60.
    /// </summary>
    public void RefreshRequiredTransCrystal() {
        int fromLevel = selectedFromAxie.level;
        int toLevel = selectedToAxie.level;
        int maxLevel = fromLevel >= toLevel ? fromLevel : toLevel;
        bool isEvolved = selectedFromAxie.spiritGrade > 0 || selectedToAxie.spiritGrade > 0;
        int maxAxieLevel = AxieDatabaseHelper.GetMaxLevel();
        selectedTransCrystalIndex = transCrystalList.FindIndex(item => !IsExtreme(item));
        // With no ordinary crystal at all, index 0 is used.
        if (selectedTransCrystalIndex < 0) selectedTransCrystalIndex = 0;
        bool selectedCrystal = false;
        int i = 0;
        foreach(ItemBaseObj item in transCrystalList)
        {
            if (IsExtreme(item)) { i++; continue; }   // only via the explicit Extreme action
            // The Level factor, cast to int, is the level threshold compared below; every ordinary
            // crystal is expected to carry this row.
            int transCrystalLevel = (int)item.metadatas.GetItemBaseMetadataByName(ItemMetadataName.Level).factor;
            int itemQuantity = AxieSessionHelper.GetAccountItemQuantityByItemBaseId(item.id);

            if(transCrystalLevel >= maxLevel) {
                // Evolved pairs skip any crystal below the max level.
                if (isEvolved && transCrystalLevel < maxAxieLevel) {
                    i++;
                    continue;
                }

                if(itemQuantity > 0) {
                    if (selectedCrystal) break;
                    selectedTransCrystalIndex = i;
                    selectedCrystal = true;
                } else {
                    if (selectedCrystal) break;
                    selectedTransCrystalIndex = i;
                }
            }
            i++;
        }
        // Redraws the crystal stats, counts, stone line, morph slots and button for the new
        // choice.
        RefreshManageTransfusePanel();
    }

    /// <summary>
    /// Shows the selected crystal's image, rank border and up to statRoots.Length metadata rows.
    /// All rows are hidden first so rows left from a crystal with more stats do not linger.
    /// </summary>
    public void RefreshCrystalInfo()
    {
        ItemBaseObj transCrystal = transCrystalList[selectedTransCrystalIndex];
        transCrystalImage.sprite = ResourceHelper.LoadItemSprite(transCrystal.imageUrl);
        transCrystalBorderImage.sprite = AxieDatabaseHelper.GetItemRankSprite(transCrystal.rank);

        for (int j = 0; j < statRoots.Length; j++)
        {
            statRoots[j].SetActive(false);
        }

        // An older/bad Extreme Transfusion row can carry more metadata rows than
        // this compact inventory-style panel has. Show the first rows instead of
        // crashing the Transfusion screen.
        var metadatas = transCrystal.metadatas?.items ?? new ItemBaseMetadataObj[0];
        if (metadatas.Length > statRoots.Length)
            Debug.LogWarning("[Transfusion] " + transCrystal.name + " has " + metadatas.Length
                + " metadata stats but only " + statRoots.Length + " stat rows; extra stats are hidden.");
        for (int j = 0; j < Math.Min(metadatas.Length, statRoots.Length); j++)
        {
            ItemBaseMetadataObj itemBaseMetadata = metadatas[j];
            statImages[j].sprite = ResourceHelper.LoadStatSprite(itemBaseMetadata.imageUrl);
            statNameTexts[j].text = itemBaseMetadata.name;
            statValueTexts[j].text = itemBaseMetadata.value;
            statRoots[j].SetActive(true);
        }

        // Rebuilds the row list and its parent immediately so their sizes fit the newly shown rows
        // in the same frame; the first stat row's parent is taken to be the list.
        if (statRoots.Length > 0 && statRoots[0] != null && statRoots[0].transform.parent is RectTransform statList) {
            LayoutRebuilder.ForceRebuildLayoutImmediate(statList);
            if (statList.parent is RectTransform statsPanel)
                LayoutRebuilder.ForceRebuildLayoutImmediate(statsPanel);
        }
    }

    /// <summary>
    /// Redraws both axie cards and then the crystal, stone and button area. It does not pick a
    /// crystal, so callers run RefreshRequiredTransCrystal first when the pair changes.
    /// </summary>
    public void RefreshTransfusionPanel()
    {
        RefreshFromAxieInfo();
        RefreshToAxieInfo();
        RefreshManageTransfusePanel();
    }

    public void RefreshFromAxieInfo()
    {
        // The mixer is given the axie before InitiateMix so it renders the current source;
        // RefreshToAxieInfo does the same for the receiver.
        fromAxieMixer.axie = selectedFromAxie;
        fromAxieMixer.InitiateMix();
        fromAxieBorderImage.color = selectedFromAxie.axieBase.baseColor;
        fromAxieClassImage.sprite = selectedFromAxie.axieBase.classSprite;
        fromAxieNameText.text = selectedFromAxie.name;
        fromAxieLevelText.text = selectedFromAxie.level.ToString();
        fromAxieSpiritGradeText.text = selectedFromAxie.spiritGrade.ToString();
    }
    public void RefreshToAxieInfo()
    {
        toAxieMixer.axie = selectedToAxie;
        toAxieMixer.InitiateMix();
        toAxieBorderImage.color = selectedToAxie.axieBase.baseColor;
        toAxieClassImage.sprite = selectedToAxie.axieBase.classSprite;
        toAxieNameText.text = selectedToAxie.name;
        toAxieLevelText.text = selectedToAxie.level.ToString();
        toAxieSpiritGradeText.text = selectedToAxie.spiritGrade.ToString();
    }
    /// <summary>
    /// Sets the button state from three checks: the crystal is owned, enough spirit stones are held
    /// when the grade change costs stones, and no morph overflow is forecast.
    /// </summary>
    public void RefreshManageTransfusePanel()
    {
        RefreshCrystalInfo();

        ItemBaseObj transCrystal = transCrystalList[selectedTransCrystalIndex];
        int itemQuantity = AxieSessionHelper.GetAccountItemQuantityByItemBaseId(transCrystal.id);
        transCrystalCountText.text = itemQuantity.ToString();

        int fromSpiritGrade = selectedFromAxie.spiritGrade;
        int toSpiritGrade = selectedToAxie.spiritGrade;
        int fromTier = selectedFromAxie.tier;
        int toTier = selectedToAxie.tier;
        bool notEnoughStone = false;

        // Only pairs where at least one axie has a spirit grade involve stones. A positive delta
        // is a cost shown as held/needed, e.g. 4/10, which blocks the button; a negative delta is
        // a refund shown as +N, which never blocks.
        if (fromSpiritGrade > 0 || toSpiritGrade > 0)
        {
            int deltaStone = AxieDatabaseHelper.GetDeltaSpiritStone(fromSpiritGrade, toSpiritGrade, fromTier, toTier);
            if (deltaStone > 0)
            {
                int stoneQuantity = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.SpiritStone);
                spiritStoneText.text = stoneQuantity + "/" + deltaStone;

                if (stoneQuantity < deltaStone)
                {
                    notEnoughStone = true;
                }
                spiritStonePanel.SetActive(true);
            }
            else if (deltaStone < 0)
            {
                int returnStone = -deltaStone;
                spiritStoneText.text = "+" + returnStone;
                spiritStonePanel.SetActive(true);
            }
            else
            {
                spiritStonePanel.SetActive(false);
            }
        }
        else
        {
            spiritStonePanel.SetActive(false);
        }
        bool morphOverflow = RefreshMorphSlots(transCrystal);
        bool canTransfuse = itemQuantity > 0 && !notEnoughStone && !morphOverflow;
        // The disabled state is drawn at half opacity.
        ApplyTransfuseButtonState(DefaultTransfuseButtonLabel, canTransfuse, canTransfuse ? 1f : 0.5f);
    }

    /// <summary>
    /// Cycles through every crystal, extreme ones included, wrapping from the last to the first.
    /// These buttons are how the player reaches an extreme crystal, since
    /// RefreshRequiredTransCrystal's loop skips them.
    /// </summary>
    public void NextTransCrystal() {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f);
        if ((selectedTransCrystalIndex + 1) >= transCrystalList.Count) {
            selectedTransCrystalIndex = 0;
        } else {
            selectedTransCrystalIndex++;
        }
        RefreshManageTransfusePanel();
    }

    /// <summary>
    /// Counterpart of NextTransCrystal, wrapping from the first crystal to the last.
    /// </summary>
    public void PrevTransCrystal() {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f);
        if ((selectedTransCrystalIndex - 1) < 0) {
            selectedTransCrystalIndex = transCrystalList.Count - 1;
        } else {
            selectedTransCrystalIndex--;
        }
        RefreshManageTransfusePanel();
    }

    /// <summary>
    /// Steps the source back with wraparound, then steps once more if it landed on the receiver.
    /// One extra step is enough because the two indexes are distinct before the call. With two
    /// axies the source comes back to its old index, e.g. source 0 and receiver 1 give -1, which
    /// wraps to 1, collides, and steps to 0.
    /// </summary>
    public void PrevFromAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f);

        if ((selectedFromAxieIndex - 1) < 0)
        {
            selectedFromAxieIndex = axieList.Count - 1;
        }
        else
        {
            selectedFromAxieIndex--;
        }

        if (selectedFromAxieIndex == selectedToAxieIndex) {
            if ((selectedFromAxieIndex - 1) < 0) {
                selectedFromAxieIndex = axieList.Count - 1;
            } else {
                selectedFromAxieIndex--;
            }
        }

        selectedFromAxie = axieList[selectedFromAxieIndex];

        RefreshFromAxieInfo();
        // The crystal default depends on the higher level and the grades, so it is chosen again
        // before the full redraw.
        RefreshRequiredTransCrystal();
        RefreshTransfusionPanel();
    }

    /// <summary>
    /// Forward counterpart: e.g. with three axies, source 1 and receiver 2, stepping forward lands
    /// on 2, collides and moves on to 0.
    /// </summary>
    public void NextFromAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f);

        if ((selectedFromAxieIndex + 1) >= axieList.Count)
        {
            selectedFromAxieIndex = 0;
        }
        else
        {
            selectedFromAxieIndex++;
        }

        if (selectedFromAxieIndex == selectedToAxieIndex) {
            if ((selectedFromAxieIndex + 1) >= axieList.Count) {
                selectedFromAxieIndex = 0;
            } else {
                selectedFromAxieIndex++;
            }
        }
        selectedFromAxie = axieList[selectedFromAxieIndex];

        RefreshFromAxieInfo();
        RefreshRequiredTransCrystal();
        RefreshTransfusionPanel();
    }

    /// <summary>
    /// Same backward stepping for the receiver, skipping over the source.
    /// </summary>
    public void PrevToAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f);

        if ((selectedToAxieIndex - 1) < 0)
        {
            selectedToAxieIndex = axieList.Count - 1;
        }
        else
        {
            selectedToAxieIndex--;
        }

        if (selectedToAxieIndex == selectedFromAxieIndex) {
            if ((selectedToAxieIndex - 1) < 0) {
                selectedToAxieIndex = axieList.Count - 1;
            } else {
                selectedToAxieIndex--;
            }
        }

        selectedToAxie = axieList[selectedToAxieIndex];

        RefreshToAxieInfo();
        RefreshRequiredTransCrystal();
        RefreshTransfusionPanel();
    }

    /// <summary>
    /// Forward stepping for the receiver, wrapping to 0 and skipping over the source.
    /// </summary>
    public void NextToAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f);

        if ((selectedToAxieIndex + 1) >= axieList.Count)
        {
            selectedToAxieIndex = 0;
        }
        else
        {
            selectedToAxieIndex++;
        }

        if (selectedToAxieIndex == selectedFromAxieIndex) {
            if ((selectedToAxieIndex + 1) >= axieList.Count) {
                selectedToAxieIndex = 0;
            } else {
                selectedToAxieIndex++;
            }
        }

        selectedToAxie = axieList[selectedToAxieIndex];

        RefreshToAxieInfo();
        RefreshRequiredTransCrystal();
        RefreshTransfusionPanel();
    }

    // --- Extreme Transfusion preview state + handlers ---
    public GameObject extremePreviewPanel;
    public TMPro.TMP_Text extremeLeft, extremeRight, extremeCost; // left = source "from", right = receiver "to"
    public Button extremeConfirm;
    public Button extractFrom, extractTo;                         // source / receiver
    /// <summary>
    /// Request built by PreviewExtreme; it is non-null while a preview is open and is cleared by
    /// CloseExtremePreview.
    /// </summary>
    private TransferExpRequest extremeRequest;

    /// <summary>
    /// Transfuse button handler. Extreme crystals branch off to PreviewExtreme, whose preview
    /// ConfirmExtreme sends, and bypass the inline gate used below. When TryBeginInlineRequest returns false, nothing is sent; otherwise
    /// the callback ends the gate on both outcomes.
    /// </summary>
    public void TransferExp() {
        if (IsExtreme(transCrystalList[selectedTransCrystalIndex])) { PreviewExtreme(); return; }
        var target = EnsureTransfuseBusyTarget();
        if (!lobbyController.TryBeginInlineRequest(TransfusionRequestKey, target)) {
            return;
        }
        ItemBaseObj transCrystal = transCrystalList[selectedTransCrystalIndex];

        TransferExpRequest transferExpRequest = new TransferExpRequest();
        TransferExpRequestData transferExpRequestData = new TransferExpRequestData();
        // The snapshot is taken before sending because the callback reads it for the stone
        // adjustment and the earlier levels.
        pendingFromAxie = selectedFromAxie;
        pendingToAxie = selectedToAxie;
        pendingTransCrystal = transCrystal;
        // Uses the same delta formula that RefreshManageTransfusePanel displayed, so the stones
        // deducted or added locally match what the player saw.
        pendingSpiritStoneDelta = AxieDatabaseHelper.GetDeltaSpiritStone(selectedFromAxie.spiritGrade, selectedToAxie.spiritGrade, selectedFromAxie.tier, selectedToAxie.tier);
        pendingFromAxieLevel = selectedFromAxie.level;
        pendingToAxieLevel = selectedToAxie.level;
        transferExpRequestData.accountWalletId = AxieSessionHelper.GetAccountWallet().id;
        transferExpRequestData.fromAxieId = pendingFromAxie.id;
        transferExpRequestData.toAxieId = pendingToAxie.id;
        transferExpRequestData.itemBaseId = transCrystal.id;
        transferExpRequest.data = transferExpRequestData;

        fromAxieTransfuseEffect.SetActive(true);
        toAxieTransfuseEffect.SetActive(true);
        // The callback takes no parameter and reads the result from
        // APIHelper.instance.transferExpResponse.
        APIHelper.TransferExp(transferExpRequest, CheckTransferExpResponseAndSaveExtData);
    }

    /// <summary>
    /// On success it updates the session locally instead of reloading: both axies are replaced from
    /// the returned ext data, one crystal is deducted, stones are adjusted by the pending delta and
    /// returned items are added. It then shows the result panel and refreshes the lobby views. The
    /// pending snapshot is cleared on every outcome.
    /// </summary>
    public void CheckTransferExpResponseAndSaveExtData()
    {
        fromAxieTransfuseEffect.SetActive(false);
        toAxieTransfuseEffect.SetActive(false);

        if (APIHelper.instance.transferExpResponse != null && APIHelper.instance.transferExpResponse.resultCode.Equals("0"))
        {
            obtainedController.ResetObtainedList();
            obtainedController.SetTitle("TRANSFUSED");

            AxieExtDataObj fromResponseAxieExtData = APIHelper.instance.transferExpResponse.data.fromAxieExtData;
            AxieSessionHelper.UpdateAxieInList(fromResponseAxieExtData);

            AxieExtDataObj toResponseAxieExtData = APIHelper.instance.transferExpResponse.data.toAxieExtData;
            AxieSessionHelper.UpdateAxieInList(toResponseAxieExtData);

            AxieSessionHelper.ReduceAccountItemQuantityByItemBase(pendingTransCrystal, 1);
            if (pendingSpiritStoneDelta > 0)
            {
                AxieSessionHelper.ReduceAccountItemQuantityByType(ItemBaseType.SpiritStone, pendingSpiritStoneDelta);
            }
            else if (pendingSpiritStoneDelta < 0)
            {
                // The refund credits the magnitude of the negative delta, e.g. a delta of -5 adds
                // 5 stones.
                AxieSessionHelper.AddAccountItemQuantityByType(ItemBaseType.SpiritStone.ToString(), -pendingSpiritStoneDelta);
            }

            string fromText = "Lv " + pendingFromAxieLevel + " >> " + fromResponseAxieExtData.level;
            string toText = "Lv " + pendingToAxieLevel + " >> " + toResponseAxieExtData.level;
            obtainedController.SetAxieLevelObtained(pendingFromAxie, fromText);
            obtainedController.SetAxieLevelObtained(pendingToAxie, toText);

            // Every returned item goes into the inventory, but only entries with a positive
            // quantity get a row in the result panel.
            if(APIHelper.instance.transferExpResponse.data.obtainedItems != null && APIHelper.instance.transferExpResponse.data.obtainedItems.Count > 0)
            {
                List<AccountItemObj> obtainedItemList = APIHelper.instance.transferExpResponse.data.obtainedItems;
                AxieSessionHelper.AddAccountItemQuantity(obtainedItemList);
                for (int i = 0; i < obtainedItemList.Count; i++)
                {
                    AccountItemObj obtainedItem = obtainedItemList[i];
                    if (obtainedItem != null && obtainedItem.quantity > 0)
                    {
                        obtainedController.SetItemsObtained(obtainedItem.ItemBase, obtainedItem.quantity);
                    }
                }
            }

            obtainedController.DisplayObtainedPanel();
            lobbyController.EndInlineRequest(TransfusionRequestKey);

            // The crystal default is chosen again because the levels changed; the header and item
            // views are refreshed now and the forge view is marked for a later refresh.
            RefreshRequiredTransCrystal();
            RefreshTransfusionPanel();
            lobbyController.RefreshAxieData();
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items);
            lobbyController.MarkDirty(LobbyUiScope.Forge);
        }
        else
        {
            lobbyController.EndInlineRequest(TransfusionRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.transferExpResponse?.resultMessage ?? "Unable to confirm Transfusion.", false);
        }

        pendingFromAxie = null;
        pendingToAxie = null;
        pendingTransCrystal = null;
        pendingSpiritStoneDelta = 0;
        pendingFromAxieLevel = 0;
        pendingToAxieLevel = 0;
    }

    /// <summary>
    /// Only shows the panel and does not reload selections, so callers run InitiateTranfusion or
    /// RefreshTransfusionPanel first.
    /// </summary>
    public void DisplayTransfusion() {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f);
        LobbyUiTransitionUtility.Show(transfusionPanel);
    }

    public void CloseTransfusion() {
        MasterAudio.PlaySoundAndForget("ButtonClick", 1f);
        HideTransfusion();
    }
    /// <summary>
    /// Hides the panel without the click sound; OpenExtraction calls this when handing over to the
    /// spirit-morph screen.
    /// </summary>
    public void HideTransfusion() {
        LobbyUiTransitionUtility.Hide(transfusionPanel);
    }
}
