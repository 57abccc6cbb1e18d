/*
 * Holds one raid row of the lobby list and resets it for reuse. Clear blanks every text, hides the
 * art, the claim button and the row itself, and drops click handlers so a later bind starts fresh.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[DisallowMultipleComponent]
public class BossRaidNodeView : MonoBehaviour
{
    public Button rootButton;
    public Button viewButton;
    public Button claimButton;
    public TMP_Text claimButtonText;
    public Image bossImage;
    public TMP_Text bossNameText;
    public Image hpFillImage;
    public TMP_Text hpText;
    public Image ownerProfileImage;
    public TMP_Text ownerNameText;
    public TMP_Text timerText;
    public TMP_Text participantCountText;

    public void Clear()
    {
        if (bossImage != null)
        {
            bossImage.sprite = null;
            bossImage.gameObject.SetActive(false);
        }
        if (ownerProfileImage != null)
        {
            ownerProfileImage.sprite = null;
            ownerProfileImage.gameObject.SetActive(false);
        }
        SetText(bossNameText, string.Empty);
        SetText(hpText, string.Empty);
        SetText(ownerNameText, string.Empty);
        SetText(timerText, string.Empty);
        SetText(participantCountText, string.Empty);
        if (hpFillImage != null) hpFillImage.fillAmount = 0f;
        if (rootButton != null) rootButton.onClick.RemoveAllListeners();
        // The view button may be the same component as the root button, and this check skips
        // clearing the same listeners twice.
        if (viewButton != null && viewButton != rootButton) viewButton.onClick.RemoveAllListeners();
        if (claimButton != null)
        {
            claimButton.onClick.RemoveAllListeners();
            claimButton.gameObject.SetActive(false);
        }
        // The label goes back to its default so a reused row does not keep text set by an earlier
        // bind.
        SetText(claimButtonText, "CLAIM");
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Null-tolerant setter: missing fields are skipped, and a null value writes an empty string.
    /// </summary>
    private static void SetText(TMP_Text target, string value)
    {
        if (target != null) target.text = value ?? string.Empty;
    }
}
