/*
 * Drives one stage on the map with its number, locked or active look, focus ring, favourite icon
 * and path segments. SetStage sets all of this and records which paths the node may show, so
 * SetRoadVisible can later hide both and restore only the allowed ones. A click plays a sound and
 * passes stageRef to AxieStageSelectController.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class AxieStageNodeController : MonoBehaviour
{
    public GameObject activeStageRoot;
    public GameObject lockedStageRoot;
    public GameObject leftPath; // LeftPath object
    public GameObject rightPath; // RightPath Object
    public CanvasGroup activeStageCanvasGroup;
    public TextMeshProUGUI activeStageText;
    public GameObject activeStageFocus;
    public GameObject favouriteIconRoot;

    public AxieStage stageRef;
    public bool locked;

    public AxieStageSelectController stageSelectController;
    /// <summary>
    /// Written by SetStage: the left path is always allowed, the right one only when the stage is
    /// not the last.
    /// </summary>
    private bool leftPathVisibleByDefault;
    private bool rightPathVisibleByDefault;

    public void SetStage(AxieStageSelectController stageSelectController, AxieStage stageRef, bool locked, bool isEnd) // Set stage node state
    {
        this.stageSelectController = stageSelectController;
        this.stageRef = stageRef;
        this.locked = locked;
        // The number is set even when locked, because locking only swaps which root is shown.
        activeStageText.text = stageRef.stageNo.ToString();
        if (locked) 
        {
            lockedStageRoot.SetActive(true);
            activeStageRoot.SetActive(false);
            activeStageCanvasGroup.interactable = false;
        }
        else 
        {
            lockedStageRoot.SetActive(false);
            activeStageRoot.SetActive(true);
            activeStageCanvasGroup.interactable = true;
        }

        leftPathVisibleByDefault = true;
        rightPathVisibleByDefault = !isEnd; // Do not show right path for the ending stage.
        SetRoadVisible(true);
        RefreshFavouriteIcon();
    }

    public void SetFocus(bool isFocus) // Set stage node focus.
    {
        if (isFocus) 
        {
            activeStageFocus.SetActive(true);
        }
        else 
        {
            activeStageFocus.SetActive(false);
        }
    }

    /// <summary>
    /// Unlike the group node, the sound plays even when there is no controller.
    /// </summary>
    public void SelectStage()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (stageSelectController != null) 
        {
            stageSelectController.SelectStage(stageRef);
        }
    }

    public void RefreshFavouriteIcon()
    {
        if (favouriteIconRoot == null)
        {
            return;
        }

        // Needs the node unlocked and StageFavouriteHelper to report the stage both unlocked and
        // favourite.
        bool showFavourite = !locked && stageRef != null && StageFavouriteHelper.IsStageUnlocked(stageRef.stageNo) &&
                             StageFavouriteHelper.IsFavourite(stageRef.stageNo);
        favouriteIconRoot.SetActive(showFavourite);
    }

    /// <summary>
    /// False hides both paths; true shows each only if SetStage allowed it, e.g. a last stage never
    /// shows its right path.
    /// </summary>
    public void SetRoadVisible(bool isVisible) // Set road toward next stage, for locked state.
    {
        if (leftPath != null) 
        {
            leftPath.SetActive(isVisible && leftPathVisibleByDefault);
        }

        if (rightPath != null) 
        {
            rightPath.SetActive(isVisible && rightPathVisibleByDefault);
        }
    }
}
