/*
 * Fills one grid cell of the market's sell list with a player's item and reports a tap back to the
 * owning sell controller. SetItem always clears the cell first through ResetNode, then draws the
 * item's art and picks one caption. The caption is a sale marker for listed items, a formatted
 * grade for core items, the part name for morph scrolls, or the stack quantity otherwise. Items
 * already on sale are dimmed and cannot be tapped, so only unlisted items can reach SelectItem.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MarketplaceSellItemNodeController : MonoBehaviour
{
    public MarketplaceSellController marketplaceSellController;

    public Image itemRankBorder;
    public Image itemImage;
    public TextMeshProUGUI itemCount;
    public GameObject selectedFrame;

    public GameObject itemSlot;
    public CanvasGroup itemGroup;

    //update ref
    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;

    public void SetItem(MarketplaceSellController marketplaceSellController, AccountItemObj accountItemRef)
    {
        this.marketplaceSellController = marketplaceSellController;

        // Because the reset comes before the null check, a null item leaves an empty, hidden,
        // untappable cell instead of the previous item's art.
        ResetNode();

        if (accountItemRef == null)
            return;

        this.accountItemRef = accountItemRef;
        this.itemBaseRef = AxieDatabaseHelper.GetItemBaseById(accountItemRef.accountItemItemBaseId);

        ProfileIconBaseObj profileIconRef = MarketplaceHelper.GetAuctionProfileIcon(accountItemRef);
        MarketplaceHelper.SetAuctionItemArt(itemRankBorder, itemImage, itemBaseRef, profileIconRef);

        if (accountItemRef.IsOnSale())
        {
            itemCount.text = "ON SALE";

            // Turning off both interactable and blocksRaycasts stops the listed item from
            // receiving clicks, so SelectItem never fires for it.
            itemGroup.interactable = false;
            itemGroup.alpha = 0.8f;
            itemGroup.blocksRaycasts = false;
        }
        else
        {
            if (itemBaseRef.type.Equals(ItemBaseType.PrimalCore.ToString()) || itemBaseRef.type.Equals(ItemBaseType.ManaCore.ToString()))
            {
                AccountItemMetadataObj gradeMetadataRef = accountItemRef.ItemMetadatas != null
                    ? accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString())
                    : null;

                // The grade is the metadata factor rounded to the nearest whole number, so a
                // factor of 2.6 gives 3. If that comes out at zero or less, the string value is
                // parsed instead. A failed parse leaves zero, which shows no caption.
                int gradeValue = gradeMetadataRef != null
                    ? Mathf.RoundToInt(gradeMetadataRef.factor)
                    : 0;

                if (gradeValue <= 0 && gradeMetadataRef != null && !string.IsNullOrEmpty(gradeMetadataRef.value))
                {
                    int.TryParse(gradeMetadataRef.value, out gradeValue);
                }

                if (gradeValue > 0)
                {
                    itemCount.text = MarketplaceHelper.FormatGrade(gradeValue);
                }
                else
                {
                    itemCount.text = "";
                }
            }
            else if (itemBaseRef.type.Equals(ItemBaseType.MorphScroll.ToString()))
            {
                PartBase part = AxieDatabaseHelper.GetPartBase(accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString()).value);
                itemCount.text = part.partName;
            }
            else
            {
                itemCount.text = accountItemRef.quantity.ToString();
            }

            itemGroup.interactable = true;
            itemGroup.alpha = 1;
            itemGroup.blocksRaycasts = true;
        }

        // The slot root is shown only after a non-null item has been drawn; ResetNode hides it.
        itemSlot.SetActive(true);
    }

    private void ResetNode()
    {
        accountItemRef = null;
        itemBaseRef = null;

        if (itemRankBorder != null)
            itemRankBorder.sprite = null;

        if (itemImage != null)
            itemImage.sprite = null;

        if (itemCount != null)
            itemCount.text = "";

        if (selectedFrame != null)
            selectedFrame.SetActive(false);

        if (itemSlot != null)
            itemSlot.SetActive(false);

        if (itemGroup != null)
        {
            itemGroup.interactable = false;
            itemGroup.blocksRaycasts = false;
            itemGroup.alpha = 1;
        }
    }

    public void SetSelected(bool selected)
    {
        selectedFrame.SetActive(selected);
    }

    #region Listeners

    public void SelectItem()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");

        // With no controller, the click only plays the sound and the frame stays unselected.
        if (marketplaceSellController != null)
        {
            marketplaceSellController.SelectItem(accountItemRef, itemBaseRef);
            SetSelected(true);
        }
    }

    #endregion
}
