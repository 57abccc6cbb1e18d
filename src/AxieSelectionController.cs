/*
 * Drives one card in the list of creatures to pick from. SetAxie loads a creature into the card
 * and its shared state, clears selected and re-mixes the picture. The selectable flag decides both
 * whether the card's button takes clicks and whether SelectCharacter passes the pick to
 * EditTeamController, while ViewDetail always opens the detail view and passes selectable along.
 */
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;
using UnityEngine;

public class AxieSelectionController : MonoBehaviour
{
    public EditTeamController editTeamController;
    public Button rootButton; // Action when AxieSelection selected
    public GameObject rootObject; // Container for all object in Axie selection
    public Image axieImage; // Image containing Axie sprite.
    public AxieMixerController axieMixer; // Axie Mixer.
    public Image axieClassImage;
    public Image axieCardBaseImage;
    public TextMeshProUGUI axieName;
    public TextMeshProUGUI axieLevel;
    public TextMeshProUGUI axieSpiritGrade;

    public bool selected; // "Selected" state
    public bool selectable; // "Selectable" state if axie is available, like not used elsewhere.

    public Axie axieRef; // Reference to axie data which is being held. In AxieSelection, this is changed always when replace Axie (filter state)

    public AxieState axieStateRef;

    public int axieIndex; // Index of Axie in endpoint call list response.

    public void SetSelected(bool selected)
    {
        this.selected = selected;
    }

    /// <summary>
    /// Toggles rootObject, not this component's own GameObject.
    /// </summary>
    public void SetActive(bool active)
    {
        rootObject.SetActive(active);
    }

    /// <summary>
    /// Also switches the button, so a creature in use elsewhere cannot be clicked.
    /// </summary>
    public void SetSelectable(bool selectable)
    {
        this.selectable = selectable;
        rootButton.interactable = this.selectable;
    }

    /// <summary>
    /// The index is written both here and into axieStateRef; the picture sprite is set only by
    /// RefreshAxie, not here.
    /// </summary>
    public void SetAxie(Axie axie, int axieIndex)
    {
        axieStateRef.axie = axie;
        axieStateRef.axieIndex = axieIndex;
        SetSelected(false);

        this.axieIndex = axieIndex;
        axieRef = axie; // Copy temporary ref to data of this controller.
        axieMixer.axie = axie; /// Copy temporary ref to data of the Mixer, used to mix the sprite color.
        axieMixer.InitiateMix();
        axieName.text = axieRef.name;
        axieLevel.text = axieRef.level.ToString();
        axieSpiritGrade.text = axieRef.spiritGrade.ToString();
        axieClassImage.sprite = axieRef.axieBase.classSprite;
        axieCardBaseImage.color = axieRef.axieBase.baseColor;
    }

    /// <summary>
    /// Replaces the creature object and re-mixes its picture while leaving text, index and selected
    /// unchanged; null or the same object does nothing.
    /// </summary>
    public void RebindAxie(Axie axie)
    {
        if (axie == null || ReferenceEquals(axie, axieRef))
        {
            return;
        }

        axieRef = axie;
        axieStateRef.axie = axie;
        axieMixer.axie = axie;
        axieMixer.InitiateMix();
    }

    public void RefreshAxie()
    {
        if (axieRef == null)
        {
            return;
        }

        axieImage.sprite = axieRef.imageSprite;
        axieName.text = axieRef.name;
        axieSpiritGrade.text = axieRef.spiritGrade.ToString();
        axieLevel.text = axieRef.level.ToString();
        axieClassImage.sprite = axieRef.axieBase.classSprite;
        axieCardBaseImage.color = axieRef.axieBase.baseColor;
    }

    /// <summary>
    /// When not selectable there is neither sound nor action.
    /// </summary>
    public void SelectCharacter()
    {
        if (selectable)
        {
            MasterAudio.PlaySoundAndForget("ButtonClick");
            editTeamController.SelectAxie(axieRef, axieIndex, true);
        }
    }

    public void ViewDetail()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        editTeamController.OpenAxieDetailSelection(axieStateRef, selectable);
    }
}
