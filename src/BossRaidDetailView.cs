/*
 * Holds the inspector-wired widgets for one raid's detail screen: boss art, timer and HP, raid
 * facts, battle and ended actions, owner, contributor and MVP reward slots with eligibility frames
 * and claim buttons, and a ranking list built from a row prefab. Other code fills these fields,
 * and the only logic here toggles the loading and error overlays.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class BossRaidDetailView : MonoBehaviour
{
    [Header("Navigation")]
    public Button closeButton;

    [Header("Boss")]
    public Image artworkImage;
    public TMP_Text bossNameText;
    public TMP_Text timerText;
    public Image hpFillImage;
    public TMP_Text hpText;

    [Header("Raid Facts")]
    public Image ownerProfileImage;
    public TMP_Text ownerNameText;
    public TMP_Text minDamageText;
    public TMP_Text participantCountText;
    public TMP_Text weeklyAttemptsText;

    [Header("Actions")]
    public Button battleButton;
    public TMP_Text battleButtonText;
    public Button endedButton;
    public TMP_Text endedButtonText;
    public TMP_Text actionMessageText;

    [Header("Rewards")]
    public BossRaidRewardSlotView[] ownerRewardSlots;
    public BossRaidRewardSlotView[] contributorRewardSlots;
    public GameObject mvpRewardRoot;
    public BossRaidRewardSlotView[] mvpRewardSlots;
    public GameObject ownerEligibleFrame;
    public GameObject contributorEligibleFrame;
    public GameObject mvpEligibleFrame;
    public Button ownerClaimButton;
    public TMP_Text ownerClaimButtonText;
    public Button contributorClaimButton;
    public TMP_Text contributorClaimButtonText;
    public Button mvpClaimButton;
    public TMP_Text mvpClaimButtonText;

    [Header("Ranking")]
    public RectTransform rankingContentRoot;
    public RaidRankNodeView rankingRowPrefab;
    public GameObject noBattlesState;

    [Header("Request State")]
    public GameObject loadingState;
    public GameObject errorState;
    public TMP_Text errorText;

    /// <summary>
    /// Loading and error are set independently, so both overlays can show at once. A null or empty
    /// error hides the error overlay, and a null error blanks its text.
    /// </summary>
    public void SetRequestState(bool loading, string error)
    {
        if (loadingState != null) loadingState.SetActive(loading);
        if (errorState != null) errorState.SetActive(!string.IsNullOrEmpty(error));
        if (errorText != null) errorText.text = error ?? string.Empty;
    }
}
