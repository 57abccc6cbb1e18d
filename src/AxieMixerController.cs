/*
 * Shows one creature. InitiateMix draws the creature set in axie on this object's Image from the
 * creature's image; with no Image or no creature it draws nothing. In battle it plays the
 * creature's attack and gain animations on this object's Animator.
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

    public void PlayAttack()
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetTrigger("Attack");
        }
    }

    public void PlayGain()
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetTrigger("Gain");
        }
    }
}
