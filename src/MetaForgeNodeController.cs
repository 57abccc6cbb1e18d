/*
 * Draws one crystal cell in the forge in one of two modes, recorded in type: "Meta" for an owned
 * crystal and "Craft" for a crystal recipe base. A blank cell has an empty type. Every setter
 * calls ResetNode first, so a reused cell is fully cleared. While the forge is multi-selecting for
 * bulk salvage, favourite or in-use crystals are tinted grey, and listed crystals can be tapped
 * only in that mode. SelectMeta reads type to decide whether to hand the forge a base or an
 * instance, and a crystal tap is tried as a bulk toggle before ordinary selection.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetaForgeNodeController : MonoBehaviour
{
    public ForgeController forgeController;

    public string type;

    public Image metaRankBorder;
    public Image metaImage;
    public GameObject selectedFrame;
    public GameObject salvageSelectionTick;
    public GameObject metaFrameRoot;
    public GameObject favouriteIconRoot;
    public CanvasGroup metaGroup;
    public TextMeshProUGUI saleText;

    //update ref
    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;
    public MetaBaseObj metaBaseObj;
    public MetaObj metaObj;

    /// <summary>
    /// Grey applied to the card background, rank border and image to mark a crystal that bulk
    /// salvage should leave alone; white is used otherwise.
    /// </summary>
    private static readonly Color ProtectedTint = new Color32(125, 125, 125, 255);

    public void SetMeta(ForgeController forgeController, MetaObj metaObj)
    {
        string metaItemId = metaObj != null ? metaObj.accountItemObj?.id : null;
        bool isFavourite = MetaCrystalFavouriteHelper.IsFavourite(metaItemId);
        // Dimming is worked out before the reset because ResetNode applies the tint. Outside
        // multi-select nothing is dimmed, not even favourites.
        bool dimProtected = forgeController != null
            && forgeController.IsMultiSelecting
            && (isFavourite || AxieSessionHelper.IsMetaCrystalBeingUsed(metaItemId));

        ResetNode(forgeController, dimProtected);

        if (metaObj == null)
            return;

        this.forgeController = forgeController;
        this.metaObj = metaObj;

        this.accountItemRef = metaObj.accountItemObj;
        // The frame is lit only when this crystal is the forge's selected one and its details
        // panel is open, so a redraw after the panel closes leaves no cell framed.
        SetSelected(forgeController.selectedMetaRef?.accountItemObj?.id == accountItemRef.id
            && forgeController.metaDetailsPanel.activeSelf);

        if (salvageSelectionTick != null)
        {
            salvageSelectionTick.SetActive(forgeController.IsQueuedForSalvage(accountItemRef.id));
        }

        itemBaseRef = AxieDatabaseHelper.GetItemBaseById(accountItemRef.accountItemItemBaseId);

        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(isFavourite);
        }

        metaRankBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);
        metaImage.sprite = ResourceHelper.LoadMetaSprite(metaObj.metaBaseObj.name);

        metaFrameRoot.SetActive(true);
        metaImage.gameObject.SetActive(true);

        // This tag makes SelectMeta treat the cell as an owned crystal.
        type = "Meta";

        if (!accountItemRef.IsOnSale())
        {
            if (saleText != null)
            {
                saleText.gameObject.SetActive(false);
            }

            metaGroup.alpha = 1;
            metaGroup.interactable = true;
            metaGroup.blocksRaycasts = true;
        }
        else
        {
            if (saleText != null)
            {
                saleText.text = "SALE";
                saleText.gameObject.SetActive(true);
            }

            metaGroup.alpha = 0.8f;
            // A listed crystal is dimmed and shows SALE. Outside multi-select it cannot be tapped;
            // during multi-select it stays tappable so it can be toggled.
            metaGroup.interactable = forgeController.IsMultiSelecting;
            metaGroup.blocksRaycasts = forgeController.IsMultiSelecting;
        }
    }

    public void SetCraftMeta(ForgeController forgeController, MetaBaseObj metaBaseObj)
    {
        // Recipe cells are never dimmed. Their rank border, frame root and favourite icon stay as
        // the reset left them.
        ResetNode(forgeController, false);

        if (metaBaseObj == null)
            return;

        this.forgeController = forgeController;
        this.metaBaseObj = metaBaseObj;

        // Recipes are matched by name, since they carry no account item id.
        SetSelected(forgeController.selectedMetaBaseRef != null && forgeController.selectedMetaBaseRef.name == metaBaseObj.name);

        metaImage.sprite = ResourceHelper.LoadMetaSprite(metaBaseObj.name);

        if (metaImage != null)
        {
            metaImage.gameObject.SetActive(true);
        }

        if (metaGroup != null)
        {
            metaGroup.alpha = 1;
            metaGroup.interactable = true;
            metaGroup.blocksRaycasts = true;
        }

        type = "Craft";
    }

    /// <summary>
    /// An empty cell keeps the forge reference but has a blank type, so SelectMeta does nothing for
    /// it.
    /// </summary>
    public void SetEmpty(ForgeController forgeController)
    {
        ResetNode(forgeController);
    }

    private void ResetNode(ForgeController forgeController, bool dimProtected = false)
    {
        Color tint = dimProtected ? ProtectedTint : Color.white;

        // The cell's own Image, if it has one, is the card background that takes the tint.
        if (TryGetComponent<Image>(out Image cardImage))
        {
            cardImage.color = tint;
        }

        this.forgeController = forgeController;

        type = "";

        accountItemRef = null;
        itemBaseRef = null;
        metaBaseObj = null;

        metaObj = null;

        if (salvageSelectionTick != null)
        {
            salvageSelectionTick.SetActive(false);
        }

        if (selectedFrame != null)
        {
            selectedFrame.SetActive(false);
        }

        if (metaRankBorder != null)
        {
            metaRankBorder.color = tint;
            metaRankBorder.sprite = null;
        }

        if (metaImage != null)
        {
            metaImage.color = tint;
            metaImage.sprite = null;
            metaImage.gameObject.SetActive(false);
        }

        if (metaFrameRoot != null)
        {
            metaFrameRoot.SetActive(false);
        }

        if (favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(false);
        }

        if (saleText != null)
        {
            saleText.text = "SALE";
            saleText.gameObject.SetActive(false);
        }

        if (metaGroup != null)
        {
            metaGroup.alpha = 1;
            metaGroup.interactable = false;
            metaGroup.blocksRaycasts = false;
        }
    }

    public void SetSelected(bool selected)
    {
        selectedFrame.SetActive(selected);
    }

    #region Listeners

    public void SelectMeta()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");

        if (forgeController != null)
        {
            if ("Craft".Equals(type))
            {
                forgeController.SelectMeta(metaBaseObj);
                SetSelected(true);
            }
            else if ("Meta".Equals(type))
            {
                // When the forge takes the tap as a bulk toggle, it handles it fully and the
                // single-selection path and frame are skipped.
                if (forgeController.ToggleBulkCrystal(metaObj))
                {
                    return;
                }

                forgeController.SelectMeta(metaObj);
                SetSelected(true);
            }
        }
    }

    #endregion
}
