/*
 * Shows or hides one assigned panel through the lobby transition helper. The Display and Close
 * entry points play a click first, while HidePanel hides without sound.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PanelController : MonoBehaviour
{
    public GameObject panel;

    public void DisplayPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Show(panel);
    }

    public void ClosePanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HidePanel();
    }

    public void HidePanel()
    {
        LobbyUiTransitionUtility.Hide(panel);
    }
}
