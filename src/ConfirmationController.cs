/*
 * Asks the player to confirm an action: shows the confirmation panel with a message and holds
 * what to run on each answer. Confirm and Cancel, called by the panel's two buttons, hide the
 * panel and run the matching action once; a new question replaces one left unanswered. Without a
 * message the panel asks DEFAULT_MESSAGE.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class ConfirmationController : MonoBehaviour
{
    public const string DEFAULT_MESSAGE = "Are you sure?";

    public GameObject confirmationPanel;
    public TMP_Text confirmationText;
    public Button confirmButton;
    public Button cancelButton;

    private UnityAction pendingConfirmAction;
    private UnityAction pendingCancelAction;

    public void GetConfirmation(UnityAction onConfirm, UnityAction onCancel = null)
    {
        GetConfirmation(DEFAULT_MESSAGE, onConfirm, onCancel);
    }

    public void GetConfirmation(string message, UnityAction onConfirm, UnityAction onCancel = null)
    {
        pendingConfirmAction = onConfirm;
        pendingCancelAction = onCancel;

        if (confirmationText != null)
        {
            confirmationText.text = message;
        }

        LobbyUiTransitionUtility.Show(confirmationPanel);
    }

    public void Confirm()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        UnityAction confirmAction = pendingConfirmAction;
        Close();
        if (confirmAction != null)
        {
            confirmAction();
        }
    }

    public void Cancel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        UnityAction cancelAction = pendingCancelAction;
        Close();
        if (cancelAction != null)
        {
            cancelAction();
        }
    }

    /// <summary>
    /// The actions are dropped before either runs, so an action may ask a new question.
    /// </summary>
    private void Close()
    {
        pendingConfirmAction = null;
        pendingCancelAction = null;
        LobbyUiTransitionUtility.Hide(confirmationPanel);
    }
}
