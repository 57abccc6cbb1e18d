/*
 * Drives one team slot that shows either an empty panel or a chosen creature with its picture,
 * name, level, grade, class colour, the effects of its primal and mana cores and a primal
 * enchantment. SetSelection fills the slot and sets selected. SetPrimalCore and SetManaCore always
 * store their core but only draw it while selected, so cores stored before a creature arrives are
 * drawn when SetSelection re-applies the stored refs. RemoveSelection hides the content but keeps
 * every stored ref. The button handlers play a click sound and, only while selected, pass the
 * slot's creature or its state to EditTeamController.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class AxieSelectedController : MonoBehaviour
{
    public EditTeamController editTeamController;
    public GameObject axieEmptyPanel;
    public GameObject axieRootPanel;
    public GameObject removeButton;
    public Image axieImage; // Image containing Axie sprite.
    public AxieMixerController axieMixer; // Axie Mixer.
    public Image axieClassImage;
    public Image axieCardBaseImage;
    public TextMeshProUGUI axieName;
    public TextMeshProUGUI axieLevel;
    public TextMeshProUGUI axieSpiritGrade;
    public List<Image> primalEffectImages;
    public List<TextMeshProUGUI> primalCoreFactorTexts;
    public List<GameObject> primalCoreEffectRoots;
    public Image primalCoreImage;
    public GameObject primalCoreImageRoot;
    public List<Image> manaCoreEffectImages;
    public List<TextMeshProUGUI> manaCoreFactorTexts;
    public List<GameObject> manaCoreEffectRoots;
    public Image manaCoreImage;
    public GameObject manaCoreImageRoot;
    public Image enchantTypeImage;
    public TextMeshProUGUI enchantFactorText;
    public GameObject enchantRoot;
    
    /// <summary>
    /// True from SetSelection until RemoveSelection; it gates core drawing, RefreshAxie, the
    /// guidance target and every button handler.
    /// </summary>
    public bool selected;

    public Axie axieRef;

    /// <summary>
    /// Shared state handed to the detail and equipment views; SetSelection writes into it, so it
    /// must be assigned beforehand or that call throws.
    /// </summary>
    public AxieState axieStateRef;
    
    public PrimalCoreObj primalCoreRef;
    public ManaCoreObj manaCoreRef;

    public MetaObj metaRef;
    
    public int axieIndex; // Index on list of axie in endpoint result.

    public int slotIndex;

    public Axie GetAxie()
    {
        return this.axieRef;
    }
    
    public AxieState GetAxieState()
    {
        return this.axieStateRef;
    }

    /// <summary>
    /// Shows the empty panel and hides content, remove button, enchantment and all core rows;
    /// primalCoreRef, manaCoreRef and axieRef keep their values.
    /// </summary>
    public void RemoveSelection() // Reset all selection
    {
        selected = false;
        axieEmptyPanel.SetActive(true);
        axieRootPanel.SetActive(false);
        removeButton.SetActive(false);
        enchantRoot.SetActive(false);

        for (var i = 0; i < primalCoreEffectRoots.Count; i++)
        {
            primalCoreEffectRoots[i].SetActive(false);
        }
        HideManaCoreEffects();
    }

    /// <summary>
    /// Every list and entry is null-checked here, so a slot built without mana core widgets still
    /// works, unlike the primal rows, which are indexed directly.
    /// </summary>
    private void HideManaCoreEffects()
    {
        if (manaCoreEffectRoots != null)
        {
            for (var i = 0; i < manaCoreEffectRoots.Count; i++)
            {
                if (manaCoreEffectRoots[i] != null)
                {
                    manaCoreEffectRoots[i].SetActive(false);
                }
            }
        }

        if (manaCoreImageRoot != null)
        {
            manaCoreImageRoot.SetActive(false);
        }
    }

    public void SetPrimalCore(PrimalCoreObj primalCore)
    {
        this.primalCoreRef = primalCore;
        // All rows are hidden first so a core with fewer effects than the previous one leaves no
        // stale rows.
        for (var i = 0; i < primalCoreEffectRoots.Count; i++)
        {
            primalCoreEffectRoots[i].SetActive(false);
        }
        
        if (selected) // If the AxieSelectedController is still not removed, It will re-check the core state
        {
            if (primalCore != null)
            {
                List<PrimalEffectBaseObj> tempBases = primalCore.GetPrimalEffectBases();

                // Effect i goes to row i; the three primal lists need at least as many entries as
                // the core has effects, or indexing throws.
                for (var i = 0; i < tempBases.Count; i++)
                {
                    PrimalEffectType type = tempBases[i].GetEffectType();
                    primalEffectImages[i].sprite = ResourceHelper.LoadEffectSprite(type.ToString());
                    primalCoreFactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(type),tempBases[i].factor);
                    primalCoreEffectRoots[i].SetActive(true);
                }

                // Hidden first, then shown only for an enchantment with a non-blank id.
                enchantRoot.SetActive(false);
                if (primalCore.primalEnchantBase != null && StringUtil.IsNotBlank(primalCore.primalEnchantBase.id))
                {
                    enchantTypeImage.sprite = ResourceHelper.LoadEnchantSprite(primalCore.primalEnchantBase.type.ToString());
                    enchantFactorText.text = string.Format("{0}",primalCore.primalEnchantBase.factor);
                    enchantRoot.SetActive(true);
                }
            }
            else
            {
                PrimalEffectType type = PrimalEffectType.Damage; // For empty core, use Damage
                primalEffectImages[0].sprite = ResourceHelper.LoadEffectSprite(type.ToString());
                // A null core still shows one Damage row; the "{0:0%}" format turns 0.3 into
                // "30%".
                primalCoreFactorTexts[0].text = string.Format("{0:0%}", 0.3f);
                primalCoreEffectRoots[0].SetActive(true);
                enchantRoot.SetActive(false);
            }
        }
    }

    public void SetMeta(MetaObj metaObj)
    {
        this.metaRef = metaObj;
    }

    public void SetManaCore(ManaCoreObj manaCore)
    {
        this.manaCoreRef = manaCore;
        HideManaCoreEffects();

        // The ref was already stored above, so a core set while empty is drawn later by
        // SetSelection.
        if (!selected || manaCore == null)
        {
            return;
        }

        List<ManaCoreEffectBaseObj> tempBases = manaCore.GetManaCoreEffectBases();
        if (manaCoreEffectRoots != null && manaCoreEffectImages != null && manaCoreFactorTexts != null)
        {
            // Stops at the shortest of the four counts, e.g. three effects but two rows draws two.
            for (var i = 0; i < tempBases.Count && i < manaCoreEffectRoots.Count && i < manaCoreEffectImages.Count && i < manaCoreFactorTexts.Count; i++)
            {
                ManaCoreEffectType type = tempBases[i].GetEffectType();
                manaCoreEffectImages[i].sprite = ResourceHelper.LoadEffectSprite(type.ToString());
                manaCoreFactorTexts[i].text = ManaCoreDescHelper.FormatTier(tempBases[i]);
                manaCoreEffectRoots[i].SetActive(true);
            }
        }

        if (manaCoreImage != null && manaCoreImageRoot != null && manaCore.manaCoreBase != null)
        {
            // A core without an account item passes null to the sprite loader.
            manaCoreImage.sprite = ResourceHelper.LoadItemSprite(manaCore.accountItemObj != null ? manaCore.accountItemObj.ItemBase : null);
            manaCoreImageRoot.SetActive(true);
        }
    }

    public void SetSelection(Axie axie, int axieIndex) // Set selection to selected Axie
    {
        axieStateRef.axie = axie;
        axieRef = axie;
        this.axieIndex = axieIndex;
        selected = true;
        axieEmptyPanel.SetActive(false);
        
        axieImage.sprite = axieRef.imageSprite; // Set image source to axie in AxieSelectedController
        
        axieMixer.axie = axie;
        axieMixer.InitiateMix();
        
        axieName.text = axieRef.name; // Set name text
        axieLevel.text = axieRef.level.ToString();
        axieSpiritGrade.text = axieRef.spiritGrade.ToString();

        axieClassImage.sprite = axieRef.axieBase.classSprite;
        axieCardBaseImage.color = axieRef.axieBase.baseColor;
        
        axieRootPanel.SetActive(true);
        removeButton.SetActive(true);

        // Stored cores are redrawn only when their base id is non-empty; otherwise their rows stay
        // hidden from the last RemoveSelection.
        if (primalCoreRef != null && primalCoreRef.primalCoreBase != null && primalCoreRef.primalCoreBase.id != "")
        {
            SetPrimalCore(primalCoreRef);
        }

        if (manaCoreRef != null && manaCoreRef.manaCoreBase != null && manaCoreRef.manaCoreBase.id != "")
        {
            SetManaCore(manaCoreRef);
        }
    }

    /// <summary>
    /// Swaps in a new creature object and re-mixes its picture without touching text or selected;
    /// null or the same object does nothing, and RefreshAxie redraws the text.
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

    /// <summary>
    /// Redraws picture, name, level, grade, class and colour from axieRef, for example after the
    /// creature levels up.
    /// </summary>
    public void RefreshAxie()
    {
        if (!selected || axieRef == null)
        {
            return;
        }

        axieImage.sprite = axieRef.imageSprite;
        axieName.text = axieRef.name;
        axieLevel.text = axieRef.level.ToString();
        axieSpiritGrade.text = axieRef.spiritGrade.ToString();
        axieClassImage.sprite = axieRef.axieBase.classSprite;
        axieCardBaseImage.color = axieRef.axieBase.baseColor;
    }

    /// <summary>
    /// Null when the slot is empty or its content panel is not shown, so guidance can only point at
    /// a visible equipment button.
    /// </summary>
    public RectTransform GetGuidanceEquipmentTarget()
    {
        if (!selected || axieRootPanel == null || !axieRootPanel.activeInHierarchy)
        {
            return null;
        }

        Button equipButton = FindButtonWithPersistentMethod("ViewEquipment");
        return equipButton != null ? equipButton.GetComponent<RectTransform>() : null;
    }

    /// <summary>
    /// Scans all child buttons, inactive ones too, for a persistent onClick listener named
    /// methodName; a listener aimed at this controller returns its button at once, otherwise the
    /// first match aimed elsewhere is returned, or null when none matches.
    /// </summary>
    private Button FindButtonWithPersistentMethod(string methodName)
    {
        Button[] buttons = GetComponentsInChildren<Button>(true);
        Button fallback = null;
        for (var i = 0; i < buttons.Length; i++)
        {
            Button button = buttons[i];
            if (button == null || button.onClick == null)
            {
                continue;
            }

            int persistentCount = button.onClick.GetPersistentEventCount();
            for (var eventIndex = 0; eventIndex < persistentCount; eventIndex++)
            {
                if (!string.Equals(button.onClick.GetPersistentMethodName(eventIndex), methodName))
                {
                    continue;
                }

                if (button.onClick.GetPersistentTarget(eventIndex) == this)
                {
                    return button;
                }

                if (fallback == null)
                {
                    fallback = button;
                }
            }
        }

        return fallback;
    }

    /// <summary>
    /// The click sound plays even on an empty slot; only the removal is gated.
    /// </summary>
    public void RemoveSelectedAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
		if(selected) {    
        this.editTeamController.RemoveAxie(axieRef, true);
		}
    }

    public void ViewDetail()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
		if(selected) {
        this.editTeamController.OpenAxieDetailSelected(axieStateRef);	
		}
    }

    public void ViewEquipment()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
		if(selected) {
        this.editTeamController.OpenAxieEquipment(axieStateRef);
		}
    }
}
