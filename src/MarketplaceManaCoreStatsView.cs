/*
 * Shows a mana core's effects on a fixed set of prefab rows, one row per effect in ascending
 * threshold order. Both public Bind overloads lead to a private Bind. It clears every row, drops
 * null and None-type effects, sorts the rest, fills the first rows and shows the panel only if at
 * least one row was filled. Clear is also used for items that are not mana cores, so the panel
 * hides whenever there is nothing to show. Icons come from the effect type for the four gain
 * types, otherwise from the core's color, and finally from an effect sprite named after the type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


/// <summary>
/// Serialized row showing one mana core effect: its icon, threshold and factor.
/// </summary>
[Serializable]
public class MarketplaceManaCoreStatRowView
{
    /// <summary>
    /// Every field may be left unassigned; the bind and clear code skip null fields one by one.
    /// </summary>
    public GameObject root;
    public Image effectIcon;
    public TextMeshProUGUI thresholdText;
    public TextMeshProUGUI factorText;
}


/// <summary>
/// Shows mana core threshold and factor values for a listing item. Binds the core's effects,
/// sorted by threshold, to the serialized stat rows; rows beyond the bound effect count
/// are hidden.
/// </summary>
public class MarketplaceManaCoreStatsView : MonoBehaviour
{
    /// <summary>
    /// The number of rows caps how many effects are shown; any further effects are dropped with a
    /// warning.
    /// </summary>
    [SerializeField] public List<MarketplaceManaCoreStatRowView> rows = new List<MarketplaceManaCoreStatRowView>();


    /// <summary>
    /// Builds a mana core from the account item and shows its stats; hides the panel for
    /// other item types.
    /// </summary>
    public void Bind(AccountItemObj accountItem)
    {
        // The item base type string must equal the ManaCore enum name exactly; a null or different
        // type hides the panel.
        if (accountItem == null || accountItem.ItemBase == null || !ItemBaseType.ManaCore.ToString().Equals(accountItem.ItemBase.type))
        {
            Clear();
            return;
        }

        ManaCoreObj manaCore = new ManaCoreObj();
        manaCore.ConvertFromAccountItem(accountItem);
        Bind(manaCore, accountItem.ItemBase.name);
    }


    /// <summary>
    /// Shows up to N effects on the bound mana core, where N is however many rows were assigned in
    /// the listing-item prefab. Hides the rest.
    /// </summary>
    public void Bind(ManaCoreObj manaCore)
    {
        // The name is only used in the warning logged when there are more effects than rows.
        Bind(manaCore, manaCore != null && manaCore.manaCoreBase != null ? manaCore.manaCoreBase.name : "Mana Core");
    }


    private void Bind(ManaCoreObj manaCore, string itemName)
    {
        // Clearing first means rebinding to a core with fewer effects leaves no stale rows from
        // the previous one, and the panel stays hidden on every early return.
        Clear();

        if (manaCore == null || manaCore.manaCoreBase == null || rows == null)
        {
            return;
        }

        List<ManaCoreEffectBaseObj> effects = new List<ManaCoreEffectBaseObj>();
        List<ManaCoreEffectBaseObj> rawEffects = manaCore.GetManaCoreEffectBases();
        if (rawEffects != null)
        {
            for (int i = 0; i < rawEffects.Count; i++)
            {
                // Null entries and effects of type None are skipped, so they take no row.
                if (rawEffects[i] != null && rawEffects[i].GetEffectType() != ManaCoreEffectType.None)
                {
                    effects.Add(rawEffects[i]);
                }
            }
        }
        // Effects are sorted by ascending threshold, e.g. thresholds 5, 2, 8 fill rows 0, 1, 2 as
        // 2, 5, 8. List.Sort is not stable, so effects with equal thresholds can appear in either
        // order.
        effects.Sort(delegate(ManaCoreEffectBaseObj left, ManaCoreEffectBaseObj right)
        {
            return left.threshold.CompareTo(right.threshold);
        });

        // For example, 4 effects and 3 rows bind 3 and log a warning; 2 effects and 3 rows bind 2
        // and leave the third row hidden from Clear.
        int boundCount = Mathf.Min(effects.Count, rows.Count);
        for (int i = 0; i < boundCount; i++)
        {
            BindRow(rows[i], manaCore, effects[i]);
        }

        if (effects.Count > rows.Count)
        {
            Debug.LogWarning("Mana Core marketplace stats has " + effects.Count + " effects but only " + rows.Count + " serialized rows for " + itemName + ".");
        }

        // The panel appears only if at least one row was bound, so a core with no usable effects
        // stays hidden even when rows exist.
        gameObject.SetActive(boundCount > 0);
    }


    /// <summary>
    /// Hides the stats panel and clears row state.
    /// </summary>
    public void Clear()
    {
        // With no row list there is nothing to reset, so the panel is only hidden.
        if (rows == null)
        {
            gameObject.SetActive(false);
            return;
        }

        for (int i = 0; i < rows.Count; i++)
        {
            MarketplaceManaCoreStatRowView row = rows[i];
            if (row != null)
            {
                if (row.effectIcon != null)
                {
                    row.effectIcon.sprite = null;
                }
                if (row.thresholdText != null)
                {
                    row.thresholdText.text = "";
                }
                if (row.factorText != null)
                {
                    row.factorText.text = "";
                }
                if (row.root != null)
                {
                    row.root.SetActive(false);
                }
            }
        }

        gameObject.SetActive(false);
    }


    private static void BindRow(MarketplaceManaCoreStatRowView row, ManaCoreObj manaCore, ManaCoreEffectBaseObj effect)
    {
        if (row == null || effect == null)
        {
            return;
        }

        ManaCoreEffectType effectType = effect.GetEffectType();

        if (row.effectIcon != null)
        {
            row.effectIcon.sprite = LoadEffectIcon(manaCore, effectType);
        }

        if (row.thresholdText != null)
        {
            // A threshold of zero or below shows as blank rather than a number.
            row.thresholdText.text = effect.threshold > 0 ? effect.threshold.ToString() : "";
        }

        if (row.factorText != null)
        {
            row.factorText.text = ManaCoreDescHelper.FormatFactor(effect);
        }

        if (row.root != null)
        {
            row.root.SetActive(true);
        }
    }


    private static Sprite LoadEffectIcon(ManaCoreObj manaCore, ManaCoreEffectType effectType)
    {
        // Gain effects map straight to their gem sprite; the core's color is checked only for
        // other effect types.
        if (effectType == ManaCoreEffectType.GainMoon)
        {
            return ResourceHelper.LoadGemSprite("Moon");
        }
        if (effectType == ManaCoreEffectType.GainStar)
        {
            return ResourceHelper.LoadGemSprite("Star");
        }
        if (effectType == ManaCoreEffectType.GainSun)
        {
            return ResourceHelper.LoadGemSprite("Sun");
        }
        if (effectType == ManaCoreEffectType.GainRandom)
        {
            return ResourceHelper.LoadGemSprite("Rainbow");
        }

        // Colors match without regard to case, and All, Prism and Rainbow all give the rainbow
        // gem. A missing or unmatched color falls through to the effect sprite named after the
        // effect type.
        string color = manaCore != null && manaCore.manaCoreBase != null ? manaCore.manaCoreBase.manaColor : "";
        if (string.Equals(color, "Moon", StringComparison.OrdinalIgnoreCase))
        {
            return ResourceHelper.LoadGemSprite("Moon");
        }
        if (string.Equals(color, "Star", StringComparison.OrdinalIgnoreCase))
        {
            return ResourceHelper.LoadGemSprite("Star");
        }
        if (string.Equals(color, "Sun", StringComparison.OrdinalIgnoreCase))
        {
            return ResourceHelper.LoadGemSprite("Sun");
        }
        if (string.Equals(color, "All", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(color, "Prism", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(color, "Rainbow", StringComparison.OrdinalIgnoreCase))
        {
            return ResourceHelper.LoadGemSprite("Rainbow");
        }

        return ResourceHelper.LoadEffectSprite(effectType.ToString());
    }
}
