/*
 * Shop-side helpers that resolve an item's base data, its icon-charm profile icon and its
 * primal-core grade from account item metadata. They then push the matching names, sprites and
 * effect text straight into the Image and TextMeshPro components passed in. Each static method
 * stands alone.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class MarketplaceHelper : MonoBehaviour
{
    /// <summary>
    /// Falls back to a database lookup by base id when the item has no attached ItemBase; an
    /// unresolved base gives false.
    /// </summary>
    public static bool IsIconCharm(AccountItemObj item)
    {
        if (item == null)
        {
            return false;
        }

        ItemBaseObj itemBase = item.ItemBase ?? AxieDatabaseHelper.GetItemBaseById(item.accountItemItemBaseId);
        return itemBase?.type == "IconCharm" && itemBase.category == "Artifact";
    }

    /// <summary>
    /// Reads the metadata entry named "Icon" and looks its value up as a profile icon id. Returns
    /// null for items that are not icon charms, for a missing or empty entry, and for items without
    /// metadata.
    /// </summary>
    public static ProfileIconBaseObj GetAuctionProfileIcon(AccountItemObj item)
    {
        if (!IsIconCharm(item) || item.ItemMetadatas?.items == null)
        {
            return null;
        }

        AccountItemMetadataObj iconMetadata = item.ItemMetadatas.items.Find(entry => entry?.name == "Icon");
        if (!string.IsNullOrEmpty(iconMetadata?.value))
        {
            return AxieDatabaseHelper.GetProfileIconById(iconMetadata.value);
        }

        return null;
    }

    /// <summary>
    /// True only when a seller wallet id is set and equals the current session wallet id.
    /// </summary>
    public static bool IsIconCharmSeller()
    {
        string iconCharmSellerWalletId = AxieSessionHelper.GetIconCharmSellerWalletId();
        AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();

        return !string.IsNullOrEmpty(iconCharmSellerWalletId) &&
            accountWalletObj != null &&
            iconCharmSellerWalletId == accountWalletObj.id;
    }

    /// <summary>
    /// The rank border uses the icon's rank when an icon is given, otherwise the item's, so item
    /// must be non-null when icon is null. An icon charm without a resolved icon gets no sprite
    /// rather than the item image.
    /// </summary>
    public static void SetAuctionItemArt(Image rankBorder, Image image, ItemBaseObj item, ProfileIconBaseObj icon)
    {
        rankBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(icon != null ? icon.rank : item.rank);

        if (icon != null)
        {
            image.sprite = ResourceHelper.LoadProfileIconSprite(icon.profileIconId);
            return;
        }

        if (item.type == "IconCharm")
        {
            image.sprite = null;
            return;
        }

        image.sprite = ResourceHelper.LoadItemSprite(item.imageUrl);
    }

    /// <summary>
    /// Example: 3 gives "+3"; 0 or a negative grade gives an empty string.
    /// </summary>
    public static string FormatGrade(int grade)
    {
        return grade > 0 ? "+" + grade : "";
    }

    /// <summary>
    /// The grade is the rounded factor of the "Grade" metadata entry, or 0 when the entry is
    /// absent.
    /// </summary>
    public static int GetPrimalCoreGrade(AccountItemObj item)
    {
        AccountItemMetadataObj gradeMetadata = item.ItemMetadatas?.items?.Find(entry => entry?.name == "Grade");
        return gradeMetadata == null ? 0 : Mathf.RoundToInt(gradeMetadata.factor);
    }

    /// <summary>
    /// Fills the first min(rows, effects) rows and hides the rest, returning that count. Example:
    /// four rows and two effects fill rows 0 and 1, hide rows 2 and 3, and return 2. names, values
    /// and icons need at least as many entries as the count.
    /// </summary>
    public static int BindPrimalCoreEffects(string coreName, int grade, GameObject[] rows, TextMeshProUGUI[] names, TextMeshProUGUI[] values, Image[] icons)
    {
        List<PrimalEffectBaseObj> effects = AxieDatabaseHelper.GetPrimalEffectBases(coreName, grade);
        int count = Mathf.Min(rows.Length, effects.Count);

        for (int i = 0; i < rows.Length; i++)
        {
            if (i < count)
            {
                PrimalEffectType type = effects[i].GetEffectType();
                names[i].text = PrimalCoreDescHelper.GetPrimalCoreDesc(type);
                values[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(type), effects[i].factor);
                icons[i].sprite = ResourceHelper.LoadEffectSprite(type.ToString());
            }

            rows[i].SetActive(i < count);
        }

        return count;
    }


    // marketplace

    public static string GetMarketplaceItemName(ItemBaseObj itemBaseRef)
    {
        return itemBaseRef.name;
    }

    /// <summary>
    /// Morph scrolls get their part name appended, as "Name (Part)". Without a Part entry or a
    /// known part, the plain name is returned.
    /// </summary>
    public static string GetMarketplaceItemName(AccountItemObj accountItemRef)
    {
        ItemBaseObj itemBaseRef = accountItemRef.ItemBase;
        if (itemBaseRef.type.Equals(ItemBaseType.MorphScroll.ToString()))
        {
            AccountItemMetadataObj accountItemMetadataObj = accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
            if (accountItemMetadataObj != null)
            {
                PartBase partBase = AxieDatabaseHelper.GetPartBase(accountItemMetadataObj.value);
                if (partBase != null)
                {
                    return itemBaseRef.name + " (" + partBase.partName + ")";
                }
            }
        }
        return itemBaseRef.name;
    }

}
