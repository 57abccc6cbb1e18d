/*
 * Fills one scroll-list node, either from an account item, from a progression reward or from a
 * currency amount. Item and reward nodes set name, rank frame and image. Currency setters change
 * only the image and number and leave the other fields as the prefab has them.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ObtainedNodeController : MonoBehaviour
{
    public Image itemRankFrame;
    public Image itemImage;
    public TextMeshProUGUI itemQuantityText;
    public TextMeshProUGUI itemNameText;
    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;

    /// <summary>
    /// A null item or an unknown item base logs an error and hides the node. The node still stays
    /// in the caller's list.
    /// </summary>
    public void SetItem(AccountItemObj accountItemRef)
    {
        if (accountItemRef == null)
        {
            Debug.LogError("Obtained item response is missing the account item.");
            gameObject.SetActive(false);
            return;
        }

        this.accountItemRef = accountItemRef;
        accountItemRef.NormalizeItemBaseId();
        // The item base attached to the account item wins; otherwise it is looked up by the
        // normalized id.
        itemBaseRef = accountItemRef.ItemBase != null ? accountItemRef.ItemBase : AxieDatabaseHelper.GetItemBaseById(accountItemRef.GetItemBaseId());
        if (itemBaseRef == null)
        {
            Debug.LogError("Obtained item response contains an unknown itemBaseId: " + accountItemRef.GetItemBaseId());
            gameObject.SetActive(false);
            return;
        }

        // These two item types show no count.
        if (itemBaseRef.type.Equals(ItemBaseType.PrimalCore.ToString()) || itemBaseRef.type.Equals(ItemBaseType.MetaCrystal.ToString()))
        {
            itemQuantityText.text = "";
        }
        else
        {
            itemQuantityText.text = accountItemRef.quantity.ToString();
        }

        // Stores the looked-up base on the shared account item, so later readers of the same
        // object find it attached.
        if (accountItemRef.ItemBase == null)
            accountItemRef.ItemBase = itemBaseRef;

        // Icon charms blank the count, take the icon's name (or the item's) and auction art, then
        // return before the normal rank frame and sprite are set.
        if (MarketplaceHelper.IsIconCharm(accountItemRef))
        {
            var profileIconBase = MarketplaceHelper.GetAuctionProfileIcon(accountItemRef);
            itemQuantityText.text = "";
            itemNameText.text = (profileIconBase != null ? profileIconBase.name : null) ?? itemBaseRef.name;
            MarketplaceHelper.SetAuctionItemArt(itemRankFrame, itemImage, itemBaseRef, profileIconBase);
            return;
        }

        itemNameText.text = itemBaseRef.name;
        itemRankFrame.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);
        itemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);
    }

    public void SetGemObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("Gem");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetShardObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("Shard");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetSeasonPointObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("SeasonPoint");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetValorObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("Valor");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetDojoPointObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("DojoPoint");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetAxpObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("AXP");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetExplorePointObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("ExplorePoint");
        itemQuantityText.text = quantity.ToString();
    }

    /// <summary>
    /// The icon's name goes into the quantity text, since this node shows no count for icons.
    /// </summary>
    public void SetIconObtained(ProfileIconBaseObj profileIconBase)
    {
        itemImage.sprite = ResourceHelper.LoadProfileIconSprite(profileIconBase.profileIconId);
        itemQuantityText.text = profileIconBase.name;
    }

    public void SetEnergyObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("Energy");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetHunterPointObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("HunterPoint");
        itemQuantityText.text = quantity.ToString();
    }

    /// <summary>
    /// Null rewards leave the node as it is. A reward whose key names a known item base shows that
    /// item's name, rank frame and image. Otherwise the raw key becomes the name, the image comes
    /// from GetSpriteKey, and the rank frame keeps its prefab sprite. The count is set in both
    /// cases.
    /// </summary>
    public void SetProgressionReward(ProgressionRewardBundleObj reward)
    {
        if (reward == null)
            return;

        ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseByName(reward.key);
        if (itemBase != null)
        {
            itemBaseRef = itemBase;
            itemNameText.text = itemBase.name;
            itemRankFrame.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
            itemImage.sprite = ResourceHelper.LoadItemSprite(itemBase.imageUrl);
        }
        else
        {
            itemNameText.text = reward.key;
            itemImage.sprite = ResourceHelper.LoadItemSprite(reward.GetSpriteKey());
        }

        itemQuantityText.text = reward.quantity.ToString();
    }
}
