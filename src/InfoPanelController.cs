/*
 * Shows the info panel: a help image for a screen or an item, such as "ManaCores.png" or an item
 * base's infoUrl. The image is downloaded through ResourceHelper; until it arrives, and when the
 * download fails, the panel shows no image. An image that arrives after another was asked for,
 * or after the panel closed, is dropped.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class InfoPanelController : MonoBehaviour
{
    public GameObject infoPanel;
    public Image infoImage;

    private string displayedImage;

    public void DisplayInfoPanel(string image)
    {
        displayedImage = image;
        if (infoImage != null)
        {
            infoImage.sprite = null;
        }

        LobbyUiTransitionUtility.Show(infoPanel);
        ResourceHelper.LoadResourceSprite(image, delegate (Sprite sprite)
        {
            if (displayedImage == image && infoImage != null)
            {
                infoImage.sprite = sprite;
            }
        });
    }

    public void CloseInfoPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        displayedImage = null;
        LobbyUiTransitionUtility.Hide(infoPanel);
    }
}
