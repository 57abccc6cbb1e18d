/*
 * Fills one inventory grid slot from an account item and handles clicks on it. SetItem first
 * clears the node through ResetNode, then looks up the item's base data, sets its art, and chooses
 * the label and click state; a null item leaves the slot hidden and unclickable. SelectItem later
 * hands the stored item and base references to the InventoryController that SetItem received, so
 * it must run after SetItem.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class InventoryNodeController : MonoBehaviour
{
    public InventoryController inventoryController;
    public Image itemRankBorder;
    public Image itemImage;
    public TextMeshProUGUI itemCount;
    public GameObject selectedFrame;
    public GameObject itemSlot;
    public CanvasGroup itemGroup;
    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;

    public void SetItem(InventoryController inventoryController, AccountItemObj accountItemRef)
    {
        this.inventoryController = inventoryController;
        // The reset runs before the null check so that a reused node never keeps an earlier item's
        // art, label, selection or click state.
        ResetNode();

        if(accountItemRef == null)
            return;

        this.accountItemRef = accountItemRef;
        this.itemBaseRef = AxieDatabaseHelper.GetItemBaseById(accountItemRef.GetItemBaseId());
        ProfileIconBaseObj profileIcon = MarketplaceHelper.GetAuctionProfileIcon(accountItemRef);
        MarketplaceHelper.SetAuctionItemArt(this.itemRankBorder, this.itemImage, this.itemBaseRef, profileIcon);
        // Listed items show a label instead of a count and ignore clicks, because blocksRaycasts
        // is turned off as well as interactable.
        if(accountItemRef.IsOnSale())
        {
            itemCount.text = "ON SALE";
            itemGroup.interactable = false;
            itemGroup.alpha = 0.8f;
            itemGroup.blocksRaycasts = false;
        }
        else
        {
            if(itemBaseRef.type.Equals(ItemBaseType.PrimalCore.ToString()))
            {
                AccountItemMetadataObj accountItemMetadataObj = accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
                // A grade whose factor is zero or below, or no Grade metadata, shows an empty label
                // rather than its value.
                if(accountItemMetadataObj != null && accountItemMetadataObj.factor > 0)
                {
                    itemCount.text = accountItemMetadataObj.value;
                }
                else
                {
                    itemCount.text = "";
                }
            }
            else
            {
                itemCount.text = accountItemRef.quantity.ToString();
            }
            itemGroup.interactable = true;
            itemGroup.alpha = 1;
            itemGroup.blocksRaycasts = true;
        }
        itemSlot.SetActive(true);
    }

    private void ResetNode()
    {
        accountItemRef = null;
        itemBaseRef = null;
        if (itemRankBorder != null)
        {
            itemRankBorder.sprite = null;
        }
        if (itemImage != null)
        {
            itemImage.sprite = null;
        }
        if (itemCount != null)
        {
            itemCount.text = "";
        }
        if (selectedFrame != null)
        {
            selectedFrame.SetActive(false);
        }
        if (itemSlot != null)
        {
            itemSlot.SetActive(false);
        }
        if (itemGroup != null)
        {
            itemGroup.interactable = false;
            itemGroup.blocksRaycasts = false;
            // Alpha goes back to full here, so only the sale branch dims a slot.
            itemGroup.alpha = 1;
        }
    }

    public void SetSelected(bool selected)
    {
        this.selectedFrame.SetActive(selected);
    }

    public void SelectItem()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
		// Without a controller the click still plays its sound but selects nothing.
		if (inventoryController != null)
		{
			inventoryController.SelectItem(this.accountItemRef, this.itemBaseRef);
			this.SetSelected(true);
		}
    }
}
