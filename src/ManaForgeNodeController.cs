/*
 * Fills one crafting-screen tile from a power core and reports taps on it back to the screen's
 * controller. SetManaCore first clears everything through ResetNode. It then shows the rank frame,
 * icon, favourite mark, and grade and tier labels. Only while the controller is multi-selecting
 * does it also show a salvage tick and dimming. SetSelected toggles the highlight on its own, and
 * Select sends the stored core to the controller.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class ManaForgeNodeController : MonoBehaviour
{
    public Image frameImage;
    public Image manaCoreImage;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI gradeText;
    public TextMeshProUGUI colorText;
    public GameObject selectedFrame;
    public GameObject favouriteIconRoot;
    public GameObject salvageSelectionTick;
    public CanvasGroup tileGroup;

    public int index;
    public ManaCoreObj manaCoreRef;

    public ManaForgeController manaForgeController;

    /// <summary>
    /// Runs the reset first so a reused tile never keeps an earlier core's sprites, tick or
    /// dimming. A null core, item or core base leaves the tile blank, yet the reference and index
    /// are still stored, so a later tap reports that null core.
    /// </summary>
    public void SetManaCore(ManaForgeController manaForgeController, ManaCoreObj manaCore, int index)
    {
        ResetNode(manaForgeController, index);
        this.manaForgeController = manaForgeController;
        this.manaCoreRef = manaCore;
        this.index = index;

        if (manaCore == null || manaCore.accountItemObj == null || manaCore.manaCoreBase == null)
        {
            return;
        }

        var itemBase = manaCore.accountItemObj.ItemBase;

        if (frameImage != null)
        {
            frameImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
            frameImage.gameObject.SetActive(true);
        }

        if (manaCoreImage != null)
        {
            manaCoreImage.sprite = ResourceHelper.LoadItemSprite(itemBase);
            manaCoreImage.gameObject.SetActive(true);
        }

        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(ManaCoreFavouriteHelper.IsFavourite(manaCore.accountItemObj.id));
        }

        SetTextActive(nameText, "");
        // A grade of 3 shows "+3"; zero or below passes an empty string, which hides the label.
        SetTextActive(gradeText, manaCore.grade > 0 ? "+" + manaCore.grade.ToString() : "");
        SetTextActive(colorText, manaCore.GetTier());

        if (manaForgeController != null && manaForgeController.IsMultiSelecting)
        {
            if (salvageSelectionTick != null)
            {
                salvageSelectionTick.SetActive(manaForgeController.salvageToolbar.Contains(manaCore.accountItemObj.id));
            }

            if (tileGroup != null)
            {
                // Cores that CanMultiSalvage rejects drop to 0.45 alpha; outside multi-select the
                // reset's alpha of 1 and hidden tick stand.
                tileGroup.alpha = manaForgeController.CanMultiSalvage(manaCore) ? 1f : 0.45f;
            }
        }
    }

    void ResetNode(ManaForgeController manaForgeController, int index)
    {
        this.manaForgeController = manaForgeController;
        this.manaCoreRef = null;

        if (salvageSelectionTick != null)
        {
            salvageSelectionTick.SetActive(false);
        }

        if (tileGroup != null)
        {
            tileGroup.alpha = 1;
        }

        this.index = index;
        SetSelected(false);

        if (frameImage != null)
        {
            frameImage.sprite = null;
            frameImage.gameObject.SetActive(false);
        }

        if (manaCoreImage != null)
        {
            manaCoreImage.sprite = null;
            manaCoreImage.gameObject.SetActive(false);
        }

        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(false);
        }

        SetTextActive(nameText, "");
        SetTextActive(gradeText, "");
        SetTextActive(colorText, "");
    }

    /// <summary>
    /// Shows the label only when it has text; a null or empty value hides it, so nameText, always
    /// given an empty string here, stays hidden.
    /// </summary>
    void SetTextActive(TextMeshProUGUI text, string value)
    {
        if (text == null)
        {
            return;
        }

        text.text = value;
        text.gameObject.SetActive(!string.IsNullOrEmpty(value));
    }

    public void SetSelected(bool selected)
    {
        if (selectedFrame != null)
        {
            selectedFrame.SetActive(selected);
        }
    }

    public void Select()
    {
        // The click sound plays even when no controller is set; the tap then goes nowhere.
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (manaForgeController != null)
        {
            manaForgeController.TapMana(manaCoreRef);
        }

    }
}
