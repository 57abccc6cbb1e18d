/*
 * Draws one crystal card in the picker and passes its button taps to the picker controller.
 * SetMeta first resets every label, image, row and button. For a non-null crystal it then fills in
 * the name, rank, art, affinity gem, favourite mark, and one row per trait and per special. The
 * four status buttons stay off after SetMeta; the picker turns on the right one through SetRemove,
 * SetOnSale, SetInUse and SetEquip. index holds the crystal's position in the picker's list, which
 * SelectMeta hands back to equip it.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetaSelectNodeController : MonoBehaviour
{
    public Image frameImage;
    public Image metaImage;
    public Image affinityImage;
    public GameObject favouriteIconRoot;

    public Sprite selectedFrameSprite;
    public Sprite normalFrameSprite;

    public TextMeshProUGUI rankText;
    public TextMeshProUGUI nameText;

    /// <summary>
    /// Trait rows are used in step with the crystal's traits list, so the row, type text and value
    /// text lists need at least as many entries as a crystal has traits. The special lists work the
    /// same way.
    /// </summary>
    public List<GameObject> traitRoots;
    public List<TextMeshProUGUI> traitTypeTexts;
    public List<TextMeshProUGUI> traitValueTexts;

    public List<GameObject> specialRoots;
    public List<TextMeshProUGUI> specialTypeTexts;
    public List<TextMeshProUGUI> specialValueTexts;

    public GameObject onSaleButton;
    public GameObject inUseButton;
    public GameObject equipButton;
    public GameObject removeButton;

    /// <summary>
    /// Position in the picker's crystal list, or -1 for a blank cell. The picker also checks it
    /// when finding a guidance target.
    /// </summary>
    public int index;
    public bool isSelected;
    public bool isUsed;

    //refs
    public MetaObj metaRef;
    public MetaSelectController metaSelectController;

    public void SetMeta(MetaSelectController metaSelectController, MetaObj meta, int metaIndex)
    {
        ResetNode(metaSelectController, metaIndex);

        if (meta == null)
        {
            return;
        }

        ItemBaseObj itemBaseRef = meta.accountItemObj != null ? meta.accountItemObj.ItemBase : AxieDatabaseHelper.GetItemBaseByName(meta.metaBaseObj.name);
        MetaBaseObj metaBaseRef = meta.metaBaseObj;
        bool isFavourite = meta.accountItemObj != null && MetaCrystalFavouriteHelper.IsFavourite(meta.accountItemObj.id);

        nameText.text = itemBaseRef.name;
        rankText.text = AxieDatabaseHelper.GetItemRankName(itemBaseRef.rank);

        metaImage.sprite = ResourceHelper.LoadMetaSprite(itemBaseRef.name);
        affinityImage.sprite = ResourceHelper.LoadGemSprite(metaBaseRef.affinity);

        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(isFavourite);
        }

        if (meta.traits != null && meta.traits.Count > 0)
        {
            for (int traitIndex = 0; traitIndex < meta.traits.Count; traitIndex++)
            {
                MetaTraitObj trait = meta.traits[traitIndex];
                MetaTraitType traitType = trait.GetMetaTraitType();
                MetaTraitBaseObj traitBase = metaBaseRef.FindMetaTraitBase(traitType);

                traitTypeTexts[traitIndex].text = MetaDescHelper.GetMetaTraitName(traitType);
                // The description is a format string that receives the rolled factor and the
                // base's minimum and maximum as arguments 0, 1 and 2, so the text can show the
                // roll against its range.
                traitValueTexts[traitIndex].text = string.Format(MetaDescHelper.GetMetaTraitDesc(traitType), trait.factor, traitBase.minFactor, traitBase.maxFactor);

                traitRoots[traitIndex].SetActive(true);
            }
        }

        if (meta.specials != null && meta.specials.Count > 0)
        {
            for (int specialIndex = 0; specialIndex < meta.specials.Count; specialIndex++)
            {
                MetaTraitObj special = meta.specials[specialIndex];
                MetaTraitType specialType = special.GetMetaTraitType();
                MetaTraitBaseObj specialBase = metaBaseRef.FindMetaTraitBase(specialType);

                specialTypeTexts[specialIndex].text = MetaDescHelper.GetMetaTraitName(specialType);
                specialValueTexts[specialIndex].text = string.Format(MetaDescHelper.GetMetaTraitDesc(specialType), special.factor, specialBase.minFactor, specialBase.maxFactor);

                // Rows beyond the crystal's number of specials stay hidden from the reset.
                specialRoots[specialIndex].SetActive(true);
            }
        }

        frameImage.gameObject.SetActive(true);
        metaImage.gameObject.SetActive(true);

        // The controller and index are set again here, to the same values ResetNode already
        // stored.
        this.metaSelectController = metaSelectController;
        this.index = metaIndex;
    }

    private void ResetNode(MetaSelectController metaSelectController, int metaIndex)
    {
        // These are stored before the null check, so a blank cell holds index -1 instead of a
        // stale position.
        this.metaSelectController = metaSelectController;
        this.index = metaIndex;

        isSelected = false;
        isUsed = false;

        if (frameImage != null)
        {
            // The frame returns to the normal sprite so a reused cell does not stay highlighted.
            frameImage.sprite = normalFrameSprite;
            frameImage.gameObject.SetActive(false);
        }

        if (metaImage != null)
        {
            metaImage.sprite = null;
            metaImage.gameObject.SetActive(false);
        }

        if (affinityImage != null)
        {
            affinityImage.sprite = null;
        }

        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(false);
        }

        if (nameText != null)
        {
            nameText.text = "";
        }

        if (rankText != null)
        {
            rankText.text = "";
        }

        for (int i = 0; i < traitRoots.Count; i++)
        {
            traitRoots[i].SetActive(false);
        }

        for (int i = 0; i < traitTypeTexts.Count; i++)
        {
            traitTypeTexts[i].text = "";
        }

        for (int i = 0; i < traitValueTexts.Count; i++)
        {
            traitValueTexts[i].text = "";
        }

        for (int i = 0; i < specialRoots.Count; i++)
        {
            specialRoots[i].SetActive(false);
        }

        for (int i = 0; i < specialTypeTexts.Count; i++)
        {
            specialTypeTexts[i].text = "";
        }

        for (int i = 0; i < specialValueTexts.Count; i++)
        {
            specialValueTexts[i].text = "";
        }

        // All status buttons end up off; the picker chooses which one to show after binding.
        SetRemove(false);
        SetOnSale(false);
        SetInUse(false);
        SetEquip(false);
    }

    /// <summary>
    /// isSelected only records the state; the frame sprite is what the player sees.
    /// </summary>
    public void SetSelected(bool isSelected)
    {
        this.isSelected = isSelected;

        if (isSelected)
            frameImage.sprite = selectedFrameSprite;
        else
            frameImage.sprite = normalFrameSprite;
    }

    public void SetRemove(bool isRemovable)
    {
        removeButton.SetActive(isRemovable);
    }

    public void SetOnSale(bool isOnSale)
    {
        onSaleButton.SetActive(isOnSale);
    }

    public void SetInUse(bool isInUse)
    {
        inUseButton.SetActive(isInUse);
    }

    public void SetEquip(bool isEquippable)
    {
        equipButton.SetActive(isEquippable);
    }

    #region Listeners

    public void SelectMeta()
    {
        // Equips by list position through the picker, which writes the session and refreshes.
        metaSelectController.SelectMeta(index);
    }

    public void DeselectSlot()
    {
        // Clears the picker's current slot, not a slot tied to this card.
        metaSelectController.DeselectSlot();
    }

    #endregion
}
