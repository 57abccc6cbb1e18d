/*
 * Runs the spirit-grade upgrade screen. It loads the player's creatures and lets the player cycle
 * through them. For the selected one it shows owned versus required spirit stones and shards, plus
 * a before/after stat preview built from two cloned copies. Pressing the button sends a refine
 * request through the lobby's inline-request guard and records the creature and costs at send
 * time. The response callback deducts those costs locally, writes the new grade with level reset
 * to 1 into session data, reloads the list, reselects the same creature through refiningAxie and
 * asks the lobby to refresh other views.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using UnityEngine.UI;

using DarkTonic.MasterAudio;

public class SpiritTempleController : MonoBehaviour
{
    /// <summary>
    /// Key shared by TryBeginInlineRequest and both EndInlineRequest calls, so the lobby treats a
    /// refine as one tracked request until its response arrives.
    /// </summary>
    private const string SpiritTempleRequestKey = "spirit-temple.refine";

    public GameObject spiritTemplePanel;

    public EditTeamController editTeamController;
    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;
    public AxieMixerController axieMixer;

    public Image axieClassImage;
    public Image axieBorderImage;
    public TextMeshProUGUI axieLevelText;
    public TextMeshProUGUI axieNameText;

    public TextMeshProUGUI axieSpiritGradeText;

    public GameObject axieRebornEffect;

    public GameObject statPanel;

    public TextMeshProUGUI spiritStoneCountText;
    public TextMeshProUGUI shardCountText;

    public CanvasGroup rebornButtonGroup;
    public TextMeshProUGUI rebornButtonText;

    public TextMeshProUGUI fromSpiritGradeText;
    public TextMeshProUGUI toSpiritGradeText;
    public TextMeshProUGUI fromHealthText;
    public TextMeshProUGUI toHealthText;
    public TextMeshProUGUI fromSpeedText;
    public TextMeshProUGUI toSpeedText;
    public TextMeshProUGUI fromSkillText;
    public TextMeshProUGUI toSkillText;
    public TextMeshProUGUI fromMoraleText;
    public TextMeshProUGUI toMoraleText;
    public TextMeshProUGUI fromMorphText;
    public TextMeshProUGUI toMorphText;
    public Color normalColor;
    public Color positiveColor;

    /// <summary>
    /// Rebuilt by InitiateSpiritTemple; selectedAxie must always be axieList[selectedAxieIndex],
    /// which every navigation method reassigns after changing the index.
    /// </summary>
    public List<Axie> axieList;
    public int selectedAxieIndex;

    public Axie selectedAxie;

    [HideInInspector]
    public Axie refiningAxie;

    [HideInInspector]
    public AxieState fromAxieState;
    [HideInInspector]
    public AxieState toAxieState;

    /// <summary>
    /// Captured in RefineSpirit so the response handler deducts and names the reward from the
    /// values at send time, even if the player has browsed to another creature meanwhile; reset
    /// after every response.
    /// </summary>
    private Axie pendingRefineAxie;
    private int pendingSpiritStoneRequired;
    private int pendingShardRequired;

    /// <summary>
    /// Prepared on every call; when a busy target exists, its busyAlpha is forced to 0.6 so the
    /// button dims while the request runs.
    /// </summary>
    private InlineBusyTarget EnsureRebornBusyTarget()
    {
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(rebornButtonGroup, "...", rebornButtonText);
        if (busyTarget != null)
        {
            busyTarget.busyAlpha = 0.6f;
        }

        return busyTarget;
    }

    private void ApplyRebornButtonState(string label, bool interactable, float alpha)
    {
        InlineBusyTarget busyTarget = EnsureRebornBusyTarget();

        // While a request is in flight, the new label, alpha and interactivity go to SetIdleState
        // instead of straight onto the text and CanvasGroup.
        if (busyTarget != null && busyTarget.isBusy)
        {
            busyTarget.SetIdleState(alpha, interactable, interactable, label, interactable);
            return;
        }

        if (rebornButtonText != null)
        {
            rebornButtonText.text = label;
        }

        if (rebornButtonGroup != null)
        {
            rebornButtonGroup.interactable = interactable;
            rebornButtonGroup.alpha = alpha;
            rebornButtonGroup.blocksRaycasts = interactable;
        }

        // After a direct write, the busy target records these values as its idle state.
        if (busyTarget != null)
        {
            busyTarget.CaptureCurrentIdleState();
        }
    }

	/// <summary>
	/// Loads data before showing the panel, so it never appears with stale contents.
	/// </summary>
	public void InitiateAndDisplaySpiritTemple()
	{
		InitiateSpiritTemple();
		DisplaySpiritTemple();
	}

    public void InitiateSpiritTemple()
    {
        if (AxieSessionHelper.GetShowStarterAxies())
        {
            axieList = AxieSessionHelper.GetAxieList();
        }
        else
        {
            axieList = AxieSessionHelper.GetAxieListWithoutStarterAxies();
        }
        // Defaults to the first creature; axieList must hold at least one entry because index 0 is
        // read unconditionally below.
        selectedAxieIndex = 0;

        if (refiningAxie != null)
        {
            // Finds the creature from the last refine by id, since the reloaded list holds new
            // objects.
            for(int i = 0; i < axieList.Count; ++i)
            {
                if(axieList[i].id.Equals(refiningAxie.id))
                {
                    selectedAxieIndex = i;
                }
            }
            refiningAxie = null;
        }

        selectedAxie = axieList[selectedAxieIndex];

        RefreshSpiritTemplePanel();
    }

    public void DisplayAxieDetail()
    {
        editTeamController.OpenAxieDetailSingle(selectedAxie.id);
    }

    /// <summary>
    /// Costs come from the current grade and tier. The button is disabled below max level, enabled
    /// only when both stones and shards cover their costs, and shown dimmed at 0.8 otherwise.
    /// </summary>
    public void RefreshRefineInfo()
    {
        int currentLevel = selectedAxie.level;
        int currentSpiritGrade = selectedAxie.spiritGrade;
        int currentTier = selectedAxie.tier;

        int maxSpiritGrade = AxieDatabaseHelper.GetMaxSpiritGrade();

        int currentShardAmount = AxieSessionHelper.GetAccountWallet().shardAmount;
        int spiritStoneAmount = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.SpiritStone);

        // At max grade there is no next step: counts show without a requirement, the button reads
        // MAXED, and every "to" field shows 0 in normalColor while the to-grade repeats the
        // current grade. toAxieState is not recomputed here.
        if (currentSpiritGrade >= maxSpiritGrade)
        {
            spiritStoneCountText.text = spiritStoneAmount.ToString();
            shardCountText.text = currentShardAmount.ToString();

            ApplyRebornButtonState("MAXED", false, 0.8f);

            Axie fromAxie = selectedAxie.Clone();
            fromAxieState.axie = fromAxie;

            int morphPartCount = AxieDatabaseHelper.GetMorphPartCount(fromAxie.spiritGrade, fromAxie.tier);

            fromAxieState.CalculateStats(new StatModifier());

            fromSpiritGradeText.text = fromAxie.spiritGrade.ToString();
            fromHealthText.text = fromAxieState.finalHealth.ToString();
            fromSpeedText.text = fromAxieState.finalSpeed.ToString();
            fromSkillText.text = fromAxieState.finalSkill.ToString();
            fromMoraleText.text = fromAxieState.finalMorale.ToString();
            fromMorphText.text = morphPartCount.ToString();

            toSpiritGradeText.text = fromAxie.spiritGrade.ToString();
            toHealthText.text = "0";
            toHealthText.color = normalColor;
            toSkillText.text = "0";
            toSkillText.color = normalColor;
            toSpeedText.text = "0";
            toSpeedText.color = normalColor;
            toMoraleText.text = "0";
            toMoraleText.color = normalColor;
            toMorphText.text = "0";
            toMorphText.color = normalColor;

            statPanel.SetActive(true);
            return;
        }

        int currentSpiritStoneRequired = AxieDatabaseHelper.GetSpiritStoneRequired(currentSpiritGrade, currentTier);

        int axieShardRequired = AxieDatabaseHelper.GetSpiritShardRequired(currentSpiritGrade);

        // Shown as owned/required, e.g. 3 stones against a cost of 5 gives "3/5".
        spiritStoneCountText.text = spiritStoneAmount.ToString() + "/" + currentSpiritStoneRequired.ToString();
        shardCountText.text = currentShardAmount.ToString() + "/" + axieShardRequired.ToString();

        // set button state
        if (currentLevel < AxieDatabaseHelper.GetMaxLevel())
        {
            ApplyRebornButtonState("Lv 50 Required", false, 0.8f);
        }
        else
        {
            if ((spiritStoneAmount >= currentSpiritStoneRequired) && (currentShardAmount >= axieShardRequired))
            {
                ApplyRebornButtonState("REBORN", true, 1f);
            }
            else
            {
                ApplyRebornButtonState("REBORN", false, 0.8f);
            }
        }

        // Clones keep the preview from altering the selected creature; only the copy's grade is
        // raised by one, so every difference comes from the grade step alone.
        Axie fromAxieStat = selectedAxie.Clone();
        Axie toAxieStat = selectedAxie.Clone();
        toAxieStat.spiritGrade = toAxieStat.spiritGrade + 1;

        int fromMorphPartCount = AxieDatabaseHelper.GetMorphPartCount(fromAxieStat.spiritGrade, fromAxieStat.tier);
        int toMorphPartCount = AxieDatabaseHelper.GetMorphPartCount(toAxieStat.spiritGrade, toAxieStat.tier);

        fromAxieState.axie = fromAxieStat;
        toAxieState.axie = toAxieStat;

        fromAxieState.CalculateStats(new StatModifier());
        toAxieState.CalculateStats(new StatModifier());

        fromSpiritGradeText.text = fromAxieStat.spiritGrade.ToString();
        fromHealthText.text = fromAxieState.finalHealth.ToString();
        fromSpeedText.text = fromAxieState.finalSpeed.ToString();
        fromSkillText.text = fromAxieState.finalSkill.ToString();
        fromMoraleText.text = fromAxieState.finalMorale.ToString();
        fromMorphText.text = fromMorphPartCount.ToString();

        // Each "to" text shows the difference, not the new value. For example, health 120 rising
        // to 135 shows "+15" in positiveColor, while zero or a drop prints as is (e.g. "0") in
        // normalColor. toSkillText ends up showing the finalSkill difference and toSpeedText the
        // finalSpeed difference.
        int healthDiff = toAxieState.finalHealth - fromAxieState.finalHealth;
        int skillDiff = toAxieState.finalSkill - fromAxieState.finalSkill;
        int speedDiff = toAxieState.finalSpeed - fromAxieState.finalSpeed;
        int moraleDiff = toAxieState.finalMorale - fromAxieState.finalMorale;
        int morphDiff = toMorphPartCount - fromMorphPartCount;

        toSpiritGradeText.text = toAxieStat.spiritGrade.ToString();
        if (healthDiff > 0)
        {
            toHealthText.text = "+" + healthDiff.ToString();
            toHealthText.color = positiveColor;
        }
        else
        {
            toHealthText.text = healthDiff.ToString();
            toHealthText.color = normalColor;
        }

        if (skillDiff > 0)
        {
            toSkillText.text = "+" + skillDiff.ToString();
            toSkillText.color = positiveColor;
        }
        else
        {
            toSkillText.text = skillDiff.ToString();
            toSkillText.color = normalColor;
        }

        if (speedDiff > 0)
        {
            toSpeedText.text = "+" + speedDiff.ToString();
            toSpeedText.color = positiveColor;
        }
        else
        {
            toSpeedText.text = speedDiff.ToString();
            toSpeedText.color = normalColor;
        }

        if (moraleDiff > 0)
        {
            toMoraleText.text = "+" + moraleDiff.ToString();
            toMoraleText.color = positiveColor;
        }
        else
        {
            toMoraleText.text = moraleDiff.ToString();
            toMoraleText.color = normalColor;
        }

        if (morphDiff > 0)
        {
            toMorphText.text = "+" + morphDiff.ToString();
            toMorphText.color = positiveColor;
        }
        else
        {
            toMorphText.text = morphDiff.ToString();
            toMorphText.color = normalColor;
        }

        statPanel.SetActive(true);
    }

    /// <summary>
    /// Creature visuals first, then costs, button and stat preview; every selection change goes
    /// through here.
    /// </summary>
    public void RefreshSpiritTemplePanel()
    {
        RefreshAxieInfo();
        RefreshRefineInfo();
    }

    public void RefreshAxieInfo()
    {
        // The mixer renders whichever creature is assigned before InitiateMix is called.
        axieMixer.axie = selectedAxie;
        axieMixer.InitiateMix();

        axieBorderImage.color = selectedAxie.axieBase.baseColor;
        axieClassImage.sprite = selectedAxie.axieBase.classSprite;
        axieNameText.text = selectedAxie.name;
        axieLevelText.text = selectedAxie.level.ToString();
        axieSpiritGradeText.text = selectedAxie.spiritGrade.ToString();
    }

    public void PrevAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Wraps from the first entry to the last: with 5 creatures, index 0 becomes 4.
        if (selectedAxieIndex - 1 < 0)
        {
            selectedAxieIndex = axieList.Count - 1;
        }
        else
        {
            selectedAxieIndex = selectedAxieIndex - 1;
        }
        selectedAxie = axieList[selectedAxieIndex];
        RefreshSpiritTemplePanel();
    }

    public void NextAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Wraps from the last entry to the first: with 5 creatures, index 4 becomes 0.
        if (selectedAxieIndex + 1 >= axieList.Count)
        {
            selectedAxieIndex = 0;
        }
        else
        {
            selectedAxieIndex = selectedAxieIndex + 1;
        }
        selectedAxie = axieList[selectedAxieIndex];
        RefreshSpiritTemplePanel();
    }

    public void RefineSpirit()
    {
        InlineBusyTarget busyTarget = EnsureRebornBusyTarget();
        // Returns without sending when the lobby refuses to start the request, so a second tap
        // cannot send a duplicate refine.
        if (!lobbyController.TryBeginInlineRequest(SpiritTempleRequestKey, busyTarget))
        {
            return;
        }

        pendingRefineAxie = selectedAxie;
        pendingSpiritStoneRequired = AxieDatabaseHelper.GetSpiritStoneRequired(selectedAxie.spiritGrade, selectedAxie.tier);
        pendingShardRequired = AxieDatabaseHelper.GetSpiritShardRequired(selectedAxie.spiritGrade);

        GenericAxieRequest request = new GenericAxieRequest();
        request.data = new GenericAxieRequestData(AxieSessionHelper.GetAccountWallet().id, selectedAxie.id);

        // The effect stays on until the response callback hides it, on success or failure.
        axieRebornEffect.SetActive(true);

        // Marks this creature for reselection once InitiateSpiritTemple reloads the list.
        refiningAxie = pendingRefineAxie;
        APIHelper.RefineSpirit(request, CheckRefineSpiritResponseAndUpdateExtData);
    }

    public void CheckRefineSpiritResponseAndUpdateExtData()
    {
        axieRebornEffect.SetActive(false);

        // Only a resultCode of "0" counts as success; anything else shows resultMessage, or a
        // fixed text when no reply came, in the lobby error panel.
        if (APIHelper.instance.refineSpiritResponse != null && APIHelper.instance.refineSpiritResponse.resultCode.Equals("0"))
        {
            obtainedController.ResetObtainedList();
            obtainedController.SetTitle("SPIRIT UPGRADED");

            // The response is not read for the new grade; it is derived locally, e.g. grade 2
            // shows "Spirit Grade 3".
            string rewardName = "Spirit Grade " + (pendingRefineAxie.spiritGrade + 1).ToString();

            obtainedController.SetAxieLevelObtained(pendingRefineAxie, rewardName);

            obtainedController.DisplayObtainedPanel();

            // Costs are deducted locally with the amounts captured at send time, keeping the
            // header in step without reloading the wallet.
            AxieSessionHelper.ReduceAccountItemQuantityByType(ItemBaseType.SpiritStone, pendingSpiritStoneRequired);
            AxieSessionHelper.UpdateShardAmount(-pendingShardRequired);

            AxieExtDataObj axieExtDataObj = new AxieExtDataObj();
            axieExtDataObj.axieId = pendingRefineAxie.id;
            // A successful refine resets the creature to level 1 with no experience and keeps its
            // mastery.
            axieExtDataObj.level = 1;
            axieExtDataObj.exp = 0;
            axieExtDataObj.mastery = pendingRefineAxie.mastery;
            axieExtDataObj.spiritGrade = pendingRefineAxie.spiritGrade + 1;

            // The session list is updated before RefreshAxieData and InitiateSpiritTemple, so the
            // reloaded list already carries the new grade and refiningAxie can reselect the
            // creature.
            AxieSessionHelper.UpdateAxieInList(axieExtDataObj);
            lobbyController.EndInlineRequest(SpiritTempleRequestKey);
            lobbyController.RefreshAxieData();
            InitiateSpiritTemple();
            lobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Items);
            // Header and item counts refresh now; the forge view is only flagged for a later
            // refresh.
            lobbyController.MarkDirty(LobbyUiScope.Forge);
        }
        else
        {
            lobbyController.EndInlineRequest(SpiritTempleRequestKey);
            lobbyController.DisplayErrorPanel(APIHelper.instance.refineSpiritResponse != null ? APIHelper.instance.refineSpiritResponse.resultMessage : "Unable to refine the spirit.");
        }

        // Clears pending values in both branches so a later response never reuses them.
        pendingRefineAxie = null;
        pendingSpiritStoneRequired = 0;
        pendingShardRequired = 0;
    }

    public void DisplaySpiritTemple()
    {
		MasterAudio.PlaySoundAndForget("ButtonClick");
		LobbyUiTransitionUtility.Show(spiritTemplePanel);
	}

    public void CloseSpiritTemple()
    {
		MasterAudio.PlaySoundAndForget("ButtonClick");
		HideSpiritTemple();
	}

	/// <summary>
	/// Unlike CloseSpiritTemple it plays no click, so other code can hide the panel silently.
	/// </summary>
	public void HideSpiritTemple()
	{
		LobbyUiTransitionUtility.Hide(spiritTemplePanel);
	}
}
