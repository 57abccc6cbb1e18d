/*
 * Fills one reusable grid cell with a single primal core and holds that cell's button states.
 * SetPrimalCore always clears the cell first through ResetNode. A cell moved to a different core,
 * or given no core, therefore never keeps the previous image, texts, effects, enchant or buttons.
 * The selection controller then sets the buttons through the five setters, and the cell's equip
 * and remove actions call back into that controller using the stored list index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PrimalCoreSelectNodeController : MonoBehaviour
{
    public Image primalCoreFrameImage;
    public Image primalCoreImage;
    public GameObject selectedFrame;
    public GameObject favouriteIconRoot;
    public TextMeshProUGUI gradeText;
    public List<Image> effectTypeImages;
    public List<TextMeshProUGUI> primalCoreFactorTexts;
    public List<GameObject> primalCoreEffectRoots;
    public TextMeshProUGUI primalCoreNameText;
    public Image enchantTypeImage;
    public TextMeshProUGUI enchantFactorText;
    public GameObject enchantRoot;
    public GameObject onSaleButton;
    public GameObject inUseButton;
    public GameObject equipButton;
    public GameObject removeButton;
    /// <summary>
    /// Position of the shown core in the selection controller's primalCoreList, or -1 when the cell
    /// was given an out-of-range position.
    /// </summary>
    public int index;
    public bool isSelected;
    public bool isUsed;
    /// <summary>
    /// Core now shown, or null after a reset. Guidance matches live cells against it by account
    /// item id.
    /// </summary>
    public PrimalCoreObj primalCoreRef;
    public PrimalCoreSelectController primalCoreSelectController;

    public void SetPrimalCore(PrimalCoreSelectController primalCoreSelectController, PrimalCoreObj primalCore, int primalCoreIndex)
    {
        this.ResetNode(primalCoreSelectController, primalCoreIndex);

        if (primalCore == null)
        {
            return;
        }

        var itemBase = primalCore.accountItemObj.ItemBase;
        var primalCoreBase = primalCore.primalCoreBase;
        var primalEffectBases = primalCore.GetPrimalEffectBases();
        var grade = primalCore.grade;
        //primal core
        this.primalCoreFrameImage.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
        this.primalCoreImage.sprite = ResourceHelper.LoadPrimalSprite(primalCoreBase.name);
        // A grade of 3 shows "+3" and a grade of 0 shows "0".
        this.gradeText.text = grade > 0 ? "+" + grade.ToString() : "0";
        // Show exactly the persisted account item owned by this virtualized cell.
        if (this.favouriteIconRoot != null)
        {
            this.favouriteIconRoot.SetActive(PrimalCoreFavouriteHelper.IsFavourite(primalCore.accountItemObj.id));
        }
        //primal effect
        for (var effectIdx = 0; effectIdx < this.primalCoreEffectRoots.Count; effectIdx++)
        {
            this.primalCoreEffectRoots[effectIdx].SetActive(false);
        }
        for (var effectIdx = 0; effectIdx < primalEffectBases.Count; effectIdx++)
        {
            var curPrimalEffectType = primalEffectBases[effectIdx].GetEffectType();
            this.effectTypeImages[effectIdx].sprite = ResourceHelper.LoadEffectSprite(curPrimalEffectType.ToString());
            // The number format is chosen by effect type and then filled with the effect's factor.
            this.primalCoreFactorTexts[effectIdx].text = string.Format(
                PrimalCoreDescHelper.GetPrimalEffectFactorFormat(curPrimalEffectType),
                primalEffectBases[effectIdx].factor);
            this.primalCoreEffectRoots[effectIdx].SetActive(true);
        }
        // Object can only have 1 primal enchant
        this.enchantRoot.SetActive(false);
        // The enchant row is shown only when an enchant is present and its id is not blank.
        if (primalCore.primalEnchantBase != null && StringUtil.IsNotBlank(primalCore.primalEnchantBase.id))
        {
            this.enchantTypeImage.sprite = ResourceHelper.LoadEnchantSprite(primalCore.primalEnchantBase.type.ToString());
            this.enchantFactorText.text = string.Format("{0}", primalCore.primalEnchantBase.factor);
            this.enchantRoot.SetActive(true);
        }
        this.primalCoreNameText.text = primalCoreBase.name;
        // data
        this.primalCoreSelectController = primalCoreSelectController;
        this.primalCoreRef = primalCore;
        this.index = primalCoreIndex;
    }

    /// <summary>
    /// Sets the controller and index even for an empty cell, so an out-of-range cell carries -1.
    /// Texts and sprites are blanked and every marker and button is hidden, which gives a known
    /// starting state for each new bind.
    /// </summary>
    private void ResetNode(PrimalCoreSelectController primalCoreSelectController, int primalCoreIndex)
    {
        this.primalCoreSelectController = primalCoreSelectController;
        this.index = primalCoreIndex;
        this.isSelected = false;
        this.isUsed = false;
        this.primalCoreRef = null;

        if (this.selectedFrame != null)
        {
            this.selectedFrame.SetActive(false);
        }
        if (this.favouriteIconRoot != null)
        {
            this.favouriteIconRoot.SetActive(false);
        }
        if (this.gradeText != null)
        {
            this.gradeText.text = "";
        }
        if (this.primalCoreNameText != null)
        {
            this.primalCoreNameText.text = "";
        }
        if (this.primalCoreFrameImage != null)
        {
            this.primalCoreFrameImage.sprite = null;
        }
        if (this.primalCoreImage != null)
        {
            this.primalCoreImage.sprite = null;
        }
        for (var effectIdx = 0; effectIdx < this.primalCoreEffectRoots.Count; effectIdx++)
        {
            this.primalCoreEffectRoots[effectIdx].SetActive(false);
        }
        for (var factorIdx = 0; factorIdx < this.primalCoreFactorTexts.Count; factorIdx++)
        {
            this.primalCoreFactorTexts[factorIdx].text = "";
        }
        if (this.enchantRoot != null)
        {
            this.enchantRoot.SetActive(false);
        }
        if (this.enchantFactorText != null)
        {
            this.enchantFactorText.text = "";
        }
        this.SetRemove(false);
        this.SetOnSale(false);
        this.SetInUse(false);
        this.SetEquip(false);
    }

    /// <summary>
    /// Only this setter keeps a field in step with what it shows; the other four setters just
    /// toggle their object.
    /// </summary>
    public void SetSelected(bool isSelected)
    {
        this.isSelected = isSelected;
        this.selectedFrame.SetActive(isSelected);
    }

    public void SetRemove(bool isRemovable)
    {
        this.removeButton.SetActive(isRemovable);
    }

    public void SetOnSale(bool isOnSale)
    {
        this.onSaleButton.SetActive(isOnSale);
    }

    public void SetInUse(bool isInUse)
    {
        this.inUseButton.SetActive(isInUse);
    }

    public void SetEquip(bool isEquippable)
    {
        this.equipButton.SetActive(isEquippable);
    }

    public void SelectPrimalCore()
    {
        // Passes the stored list position, not a grid position, back to the selection controller.
        primalCoreSelectController.SelectPrimalCore(this.index);
    }

    public void DeselectSlot()
    {
        // Clears the current slot through the controller, whatever core this cell shows.
        primalCoreSelectController.DeselectSlot();
    }
}
