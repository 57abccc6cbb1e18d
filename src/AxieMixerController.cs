/*
 * Shows one creature. InitiateMix draws the creature set in axie on this object's Image from the
 * creature's image; with no Image or no creature it draws nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class AxieMixerController : MonoBehaviour
{
    public Axie axie;

    public void InitiateMix()
    {
        Image image = GetComponent<Image>();
        if (image != null && axie != null)
        {
            image.sprite = axie.imageSprite;
        }
    }
}
