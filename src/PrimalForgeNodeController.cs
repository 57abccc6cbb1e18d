/*
 * Renders one forge item cell in a grid. SetPrimal always clears the cell through ResetNode first,
 * then fills it from the item: rank border, sprite, favourite mark, grade and tier. It then picks
 * a clickable or dimmed look from the item's sale state and the owning controller's multi-select
 * mode. Because the reset runs first, a cell can be refilled with another item, or with null for
 * an empty slot, without keeping anything from the last one. A tap plays a click sound and passes
 * the stored item back to the forge controller, which decides what the tap means.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using DarkTonic.MasterAudio;

public class PrimalForgeNodeController : MonoBehaviour
{
    public PrimalForgeController forgeController;
    public Image primalRankBorder;
    public Image primalImage;
    public GameObject selectedFrame;
    public GameObject primalFrameRoot;
    public TextMeshProUGUI primalGradeText;
    public TextMeshProUGUI primalTierText;
    public GameObject favouriteIconRoot;
    public CanvasGroup primalGroup;
    public GameObject salvageSelectionTick;
    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;
    public PrimalCoreObj primalCoreRef;

    public void SetPrimal(PrimalForgeController forgeController, PrimalCoreObj primalCoreRef)
    {
        // The reset runs before the null check, so an empty slot ends up blank and non-clickable
        // with its group set to ignore raycasts.
        ResetNode(forgeController);
        if(primalCoreRef != null)
        {
            this.forgeController = forgeController;
            this.primalCoreRef = primalCoreRef;
            accountItemRef = primalCoreRef.accountItemObj;
            itemBaseRef = AxieDatabaseHelper.GetItemBaseById(accountItemRef.accountItemItemBaseId);

            if(favouriteIconRoot != null)
            {
                favouriteIconRoot.SetActive(PrimalCoreFavouriteHelper.IsFavourite(accountItemRef.id));
            }
            primalRankBorder.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);
            primalImage.sprite = ResourceHelper.LoadPrimalSprite(itemBaseRef.name);
            // Items not on sale show at full opacity and take clicks. On-sale items show at alpha
            // 0.8 and let clicks pass through.
            if(!accountItemRef.IsOnSale())
            {
                // A grade of 0 or less leaves the grade label hidden. For example, grade 3 shows
                // "+3".
                if(primalCoreRef.grade > 0)
                {
                    SetTextActive(primalGradeText, "+" + primalCoreRef.grade.ToString());
                }
                string tierText = primalCoreRef.GetTier();
                // An empty tier string leaves the tier label hidden from the reset.
                if(!tierText.Equals(""))
                {
                    SetTextActive(primalTierText, tierText);
                }
                primalFrameRoot.SetActive(true);
                primalImage.gameObject.SetActive(true);
                primalGroup.interactable = true;
                primalGroup.blocksRaycasts = true;
                primalGroup.alpha = 1.0f;
            }
            else
            {
                // The grade label is reused as the sale marker, so an on-sale item never shows its
                // grade.
                SetTextActive(primalGradeText, "ON SALE");
                string tierText = primalCoreRef.GetTier();
                if(!tierText.Equals(""))
                {
                    SetTextActive(primalTierText, tierText);
                }
                primalFrameRoot.SetActive(true);
                primalImage.gameObject.SetActive(true);
                primalGroup.interactable = false;
                primalGroup.blocksRaycasts = false;
                primalGroup.alpha = 0.8f;
            }

            // Multi-select overrides both branches above and makes every cell clickable, including
            // on-sale ones. Items that CanMultiSalvage rejects are only dimmed to 0.45, so a tap
            // on them still reaches the controller.
            if(forgeController != null && forgeController.IsMultiSelecting)
            {
                if(salvageSelectionTick != null)
                {
                    // The tick follows whether the item's account id is already in the salvage
                    // toolbar, so picks made earlier stay visible when the cell is redrawn.
                    salvageSelectionTick.SetActive(forgeController.salvageToolbar.Contains(primalCoreRef.accountItemObj.id));
                }
                primalGroup.interactable = true;
                primalGroup.blocksRaycasts = true;
                primalGroup.alpha = forgeController.CanMultiSalvage(primalCoreRef) ? 1.0f : 0.45f;
            }
        }
        else
        {
            this.primalCoreRef = null;
        }
    }

    /// <summary>
    /// Each reference is null-checked, so cells built without optional parts still reset. Alpha
    /// goes back to 1, so dimming from the previous item does not carry over.
    /// </summary>
    private void ResetNode(PrimalForgeController forgeController)
    {
        this.forgeController = forgeController;
        accountItemRef = null;
        if(salvageSelectionTick != null)
        {
            salvageSelectionTick.SetActive(false);
        }
        itemBaseRef = null;
        primalCoreRef = null;
        if(selectedFrame != null)
        {
            selectedFrame.SetActive(false);
        }
        if(favouriteIconRoot != null)
        {
            favouriteIconRoot.SetActive(false);
        }
        if(primalGradeText != null)
        {
            SetTextActive(primalGradeText, "");
        }
        if(primalTierText != null)
        {
            SetTextActive(primalTierText, "");
        }
        if(primalFrameRoot != null)
        {
            primalFrameRoot.SetActive(false);
        }
        if(primalRankBorder != null)
        {
            primalRankBorder.sprite = null;
        }
        if(primalImage != null)
        {
            primalImage.sprite = null;
            primalImage.gameObject.SetActive(false);
        }
        if(primalGroup != null)
        {
            primalGroup.interactable = false;
            primalGroup.blocksRaycasts = false;
            primalGroup.alpha = 1.0f;
        }
    }

    /// <summary>
    /// Passing an empty string both clears the label and hides it, which is how ResetNode blanks
    /// grade and tier.
    /// </summary>
    private void SetTextActive(TextMeshProUGUI text, string value)
    {
        if (text == null)
        {
            return;
        }

        text.text = value;
        text.gameObject.SetActive(!string.IsNullOrEmpty(value));
    }

    /// <summary>
    /// Unlike ResetNode, this does not null-check selectedFrame, so it expects the frame to be
    /// assigned.
    /// </summary>
    public void SetSelected(bool selected)
    {
        selectedFrame.SetActive(selected);
    }

    /// <summary>
    /// For an empty slot the stored item is null, and it is passed on as is. The click sound plays
    /// even when no controller is set.
    /// </summary>
    public void SelectPrimal()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if(forgeController != null)
        {
            forgeController.TapPrimal(primalCoreRef);
        }
    }
}
