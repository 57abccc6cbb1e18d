/*
 * Drives one button on the stage-group bar, which stands for favourites, all stages, or a group
 * that begins at a stage number. SetStageGroup stores the controller, range and flags, then draws
 * the label and the lock, focus and favourite-icon state; SetSelected only redraws the state. A
 * click passes stageStart back to AxieStageSelectController.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class AxieStageGroupNodeController : MonoBehaviour
{
    public GameObject activeStageGroupRoot;
    public CanvasGroup activeStageGroupCanvasGroup;
    public TextMeshProUGUI activeStageText;
    public GameObject favouriteIconRoot;
    public GameObject activeStageFocus;
    public GameObject activeStageLock;

    public bool selected;
    public bool locked;

    public int stageStart;
    public int stageEnd;

    public AxieStageSelectController stageSelectController;

    public void SetStageGroup(AxieStageSelectController stageSelectController, int stageStart, int stageEnd, bool selected, bool locked) {
        this.stageSelectController = stageSelectController;
        this.selected = selected;
        this.locked = locked;
        this.stageStart = stageStart;
        this.stageEnd = stageEnd;
        RefreshLabel();
        RefreshState();
    }

    /// <summary>
    /// The sign of stageStart picks the label: below zero "FAV", zero "ALL", above zero its number,
    /// e.g. 21 shows "21".
    /// </summary>
    private void RefreshLabel()
    {
        if (stageStart < 0)
        {
            activeStageText.text = "FAV";
        }
        else if (stageStart > 0)
        {
            activeStageText.text = stageStart.ToString();
        }
        else
        {
            activeStageText.text = "ALL";
        }
    }

    private void RefreshState()
    {
        // The icon shows only for an unlocked favourites group that has the widget, and when shown
        // it replaces the text.
        bool showFavouriteIcon = stageStart < 0 && favouriteIconRoot != null && !locked;
        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(showFavouriteIcon);
        }

        // A locked group hides its text and focus and blocks input whatever selected says.
        if (locked) 
        {
            activeStageText.gameObject.SetActive(false);
            activeStageLock.SetActive(true);
            activeStageGroupCanvasGroup.interactable = false;
            activeStageFocus.SetActive(false);
        }
        else
        {
            activeStageFocus.SetActive(selected);
            activeStageText.gameObject.SetActive(!showFavouriteIcon);
            activeStageLock.SetActive(false);
            activeStageGroupCanvasGroup.interactable = true;
        }
    }

    public void SetSelected(bool selected)
    {
        this.selected = selected;
        RefreshState();
    }

    /// <summary>
    /// Without a controller there is neither sound nor action.
    /// </summary>
    public void SelectStageGroup()
    {
        if (stageSelectController != null)
        {
            MasterAudio.PlaySoundAndForget("ButtonClick");
            stageSelectController.SelectStageGroup(stageStart);
        }
    }
}
