/*
 * Holds the boss summon screen: boss art, duration and HP, a horizontal strip of boss choices,
 * reward and requirement slots, validation text and request overlays. RevealChoice scrolls the
 * choice strip just enough to bring a chosen entry fully into view.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class BossRaidSummonView : MonoBehaviour
{
    [Header("Navigation")]
    public Button closeButton;
    public Button summonButton;
    public TMP_Text summonButtonText;

    [Header("Boss")]
    public Image artworkImage;
    public TMP_Text bossNameText;
    public TMP_Text durationText;
    public Image hpFillImage;
    public TMP_Text hpText;
    public RectTransform bossChoicesContent;
    public BossRaidChoiceView bossChoiceTemplate;
    public TMP_Text bossChoicesLabel;

    [Header("Rewards")]
    public BossRaidRewardSlotView[] ownerRewardSlots;
    public BossRaidRewardSlotView[] contributorRewardSlots;
    public GameObject mvpRewardRoot;
    public BossRaidRewardSlotView[] mvpRewardSlots;

    [Header("Requirements")]
    public BossRaidRewardSlotView[] requirementSlots;
    public GameObject requirementsEligibleFrame;
    public TMP_Text validationText;

    [Header("Request State")]
    public GameObject loadingState;
    public GameObject errorState;
    public TMP_Text errorText;

    public void RevealChoice(BossRaidChoiceView choice)
    {
        // Acts only when the choice strip is the direct content of an active ScrollRect; otherwise
        // the scroll position is left alone.
        ScrollRect scroll = bossChoicesContent.GetComponentInParent<ScrollRect>();
        if (scroll == null || scroll.content != bossChoicesContent || !scroll.isActiveAndEnabled) return;
        // Rebuilds layout first so the content width and child positions are current before they
        // are measured.
        LayoutRebuilder.ForceRebuildLayoutImmediate(bossChoicesContent);
        scroll.StopMovement();
        Rect viewport = scroll.viewport.rect;
        float range = bossChoicesContent.rect.width - viewport.width;
        if (range <= 0f)
        {
            scroll.horizontalNormalizedPosition = 0f;
            return;
        }
        Transform focusTarget = choice.selectedFrame != null ? choice.selectedFrame.transform : choice.transform;
        Bounds target = RectTransformUtility.CalculateRelativeRectTransformBounds(scroll.viewport, focusTarget);
        // Shift is negative when the target sticks out past the left edge, positive past the right
        // edge, and zero when it is already visible. For example, with a range of 400 and the
        // right edge 100 beyond the viewport, the normalized position rises by 0.25.
        float shift = Mathf.Min(0f, target.min.x - viewport.xMin) + Mathf.Max(0f, target.max.x - viewport.xMax);
        if (shift != 0f) scroll.horizontalNormalizedPosition = Mathf.Clamp01(scroll.horizontalNormalizedPosition + shift / range);
    }

    public void SetRequestState(bool loading, string error)
    {
        if (loadingState != null) loadingState.SetActive(loading);
        if (errorState != null) errorState.SetActive(!string.IsNullOrEmpty(error));
        if (errorText != null) errorText.text = error ?? string.Empty;
    }
}
