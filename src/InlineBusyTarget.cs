/*
 * The busy look of one button while its request runs. SetBusy(true) records the idle look (the
 * CanvasGroup's alpha, interactable and blocksRaycasts, the label's text and the Button's
 * interactable), dims the group to busyAlpha, blocks it, disables the button and shows busyText
 * on the label; SetBusy(false) puts the recorded idle look back. A screen that changes the button
 * while it is busy gives the new look to SetIdleState, so the restore applies it instead of the
 * old one. With busyAlpha 0.6 and an idle alpha of 1, the group shows 0.6 while busy and 1 after.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InlineBusyTarget
{
    public CanvasGroup canvasGroup;
    public Button button;
    public TMP_Text label;
    /// <summary>
    /// Null leaves the label's text as it is while busy.
    /// </summary>
    public string busyText;
    public float busyAlpha = 0.5f;
    public BusyVisualState visualState = BusyVisualState.Idle;

    private float idleAlpha = 1f;
    private bool idleInteractable = true;
    private bool idleBlocksRaycasts = true;
    private string idleLabel;
    private bool idleButtonInteractable = true;

    public bool isBusy
    {
        get { return visualState != BusyVisualState.Idle; }
    }

    public void SetBusy(bool busy)
    {
        if (busy == isBusy)
        {
            return;
        }

        if (busy)
        {
            CaptureIdleState(true, true, true);
            visualState = BusyVisualState.Busy;
            ApplyBusyState();
        }
        else
        {
            visualState = BusyVisualState.Idle;
            ApplyIdleState();
        }
    }

    /// <summary>
    /// Applied at once when the target is idle, and on SetBusy(false) when it is busy.
    /// </summary>
    public void SetIdleState(float alpha, bool interactable, bool blocksRaycasts, string labelText, bool buttonInteractable)
    {
        idleAlpha = alpha;
        idleInteractable = interactable;
        idleBlocksRaycasts = blocksRaycasts;
        idleLabel = labelText;
        idleButtonInteractable = buttonInteractable;

        if (!isBusy)
        {
            ApplyIdleState();
        }
    }

    /// <summary>
    /// Records what the group, the label and the button show now as the idle look. Does nothing
    /// while busy, when they show the busy look.
    /// </summary>
    public void CaptureCurrentIdleState(bool captureCanvasGroup = true, bool captureLabel = true, bool captureButton = true)
    {
        if (!isBusy)
        {
            CaptureIdleState(captureCanvasGroup, captureLabel, captureButton);
        }
    }

    private void CaptureIdleState(bool captureCanvasGroup, bool captureLabel, bool captureButton)
    {
        if (captureCanvasGroup && canvasGroup != null)
        {
            idleAlpha = canvasGroup.alpha;
            idleInteractable = canvasGroup.interactable;
            idleBlocksRaycasts = canvasGroup.blocksRaycasts;
        }

        if (captureLabel && label != null)
        {
            idleLabel = label.text;
        }

        if (captureButton && button != null)
        {
            idleButtonInteractable = button.interactable;
        }
    }

    private void ApplyBusyState()
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = busyAlpha;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }

        if (label != null && busyText != null)
        {
            label.text = busyText;
        }

        if (button != null)
        {
            button.interactable = false;
        }
    }

    private void ApplyIdleState()
    {
        if (canvasGroup != null)
        {
            canvasGroup.alpha = idleAlpha;
            canvasGroup.interactable = idleInteractable;
            canvasGroup.blocksRaycasts = idleBlocksRaycasts;
        }

        if (label != null && idleLabel != null)
        {
            label.text = idleLabel;
        }

        if (button != null)
        {
            button.interactable = idleButtonInteractable;
        }
    }
}
