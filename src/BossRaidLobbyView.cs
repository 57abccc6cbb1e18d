/*
 * Holds the raid lobby's widgets: tab buttons with focus markers, a claim-all button, weekly
 * attempt and hunter point summary texts, and a scrolling raid list with loading, empty and error
 * states. Callers set the current tab and the list state through these methods. The two text
 * getters find their label by hierarchy path when the field is unassigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class BossRaidLobbyView : MonoBehaviour
{
    [Header("Navigation")]
    public Button backButton;
    public Button activeButton;
    public Button myRaidsButton;
    public Button completedButton;
    public Button claimAllButton;
    public TMP_Text claimAllLabel;
    public Button summonButton;
    public GameObject activeFocus;
    public GameObject myRaidsFocus;
    public GameObject completedFocus;

    [Header("Summary")]
    public TMP_Text weeklyAttemptsText;
    public TMP_Text weeklyResetTimerText;
    public TMP_Text hunterPointText;

    [Header("Raid List")]
    public ScrollRect scrollRect;
    public RectTransform contentRoot;
    public BossRaidNodeView rowPrefab;
    public GameObject loadingState;
    public GameObject emptyState;
    public TMP_Text emptyText;
    public GameObject errorState;
    public TMP_Text errorText;

    /// <summary>
    /// A tab's focus marker shows only when it is the current tab, and that tab's button is hidden
    /// at the same time, so only the other two tabs can be pressed.
    /// </summary>
    public void SetTab(BossRaidTab tab)
    {
        if (activeFocus != null) activeFocus.SetActive(tab == BossRaidTab.Active);
        if (myRaidsFocus != null) myRaidsFocus.SetActive(tab == BossRaidTab.MyRaids);
        if (completedFocus != null) completedFocus.SetActive(tab == BossRaidTab.Completed);
        if (activeButton != null) activeButton.gameObject.SetActive(tab != BossRaidTab.Active);
        if (myRaidsButton != null) myRaidsButton.gameObject.SetActive(tab != BossRaidTab.MyRaids);
        if (completedButton != null) completedButton.gameObject.SetActive(tab != BossRaidTab.Completed);
    }

    /// <summary>
    /// The button's interactable flag is always set. An optional CanvasGroup on the button is also
    /// dimmed to 0.8 alpha and stops taking raycasts when not ready.
    /// </summary>
    public void SetClaimAllInteractable(bool ready)
    {
        if (claimAllButton == null) return;
        claimAllButton.interactable = ready;
        CanvasGroup group = claimAllButton.GetComponent<CanvasGroup>();
        if (group == null) return;
        group.alpha = ready ? 1f : 0.8f;
        group.interactable = ready;
        group.blocksRaycasts = ready;
    }

    /// <summary>
    /// Caches the found component in the field, so the path lookup repeats on each call until it
    /// succeeds once. Returns null if the path or the component is missing.
    /// </summary>
    public TMP_Text GetWeeklyResetTimerText()
    {
        if (weeklyResetTimerText != null) return weeklyResetTimerText;
        Transform found = transform.Find("BossRaidSummary/WeeklyChallenge/Timer/Text_Time");
        if (found != null) weeklyResetTimerText = found.GetComponent<TMP_Text>();
        return weeklyResetTimerText;
    }

    public TMP_Text GetHunterPointText()
    {
        if (hunterPointText != null) return hunterPointText;
        Transform found = transform.Find("BossRaidSummary/HunterPoints/HunterPointText");
        if (found != null) hunterPointText = found.GetComponent<TMP_Text>();
        return hunterPointText;
    }

    /// <summary>
    /// The empty state shows only when not loading and with no error, so an error always wins over
    /// the empty message.
    /// </summary>
    public void SetState(bool loading, bool empty, string error)
    {
        if (loadingState != null) loadingState.SetActive(loading);
        if (emptyState != null) emptyState.SetActive(!loading && empty && string.IsNullOrEmpty(error));
        if (errorState != null) errorState.SetActive(!string.IsNullOrEmpty(error));
        if (errorText != null) errorText.text = error ?? string.Empty;
    }
}
