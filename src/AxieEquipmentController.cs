/*
 * Shows the equipment of one slot of the team being edited: the creature's name and the meta
 * crystal, primal core and mana core in the slot ("None" for an empty one), and opens the crystal
 * and primal core pickers for that slot. The pickers call RefreshMeta and RefreshPrimalCore after
 * they change the slot.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;

public class AxieEquipmentController : MonoBehaviour
{
    private const string EMPTY_TEXT = "None";

    public MetaSelectController metaSelectController;
    public PrimalCoreSelectController primalCoreSelectController;

    public GameObject axieEquipmentPanel;
    public TextMeshProUGUI axieNameText;
    public TextMeshProUGUI metaNameText;
    public TextMeshProUGUI primalCoreNameText;
    public TextMeshProUGUI manaCoreNameText;

    public int slotIndex;
    public Axie axieRef;

    public void DisplayAxieEquipment(int slotIndex, Axie axie)
    {
        this.slotIndex = slotIndex;
        axieRef = axie;
        axieNameText.text = axie.name;
        RefreshMeta();
        RefreshPrimalCore();

        ManaCoreObj manaCore = AxieSessionHelper.GetCurrentEditTeamManaCore(slotIndex);
        manaCoreNameText.text = manaCore != null ? manaCore.accountItemObj.ItemBase.name : EMPTY_TEXT;
        axieEquipmentPanel.SetActive(true);
    }

    public void RefreshMeta()
    {
        MetaObj meta = AxieSessionHelper.GetCurrentEditTeamMeta(slotIndex);
        metaNameText.text = meta != null ? meta.accountItemObj.ItemBase.name : EMPTY_TEXT;
    }

    /// <summary>
    /// A core of grade 3 reads "Moon Core +3".
    /// </summary>
    public void RefreshPrimalCore()
    {
        PrimalCoreObj primalCore = AxieSessionHelper.GetCurrentEditTeamPrimalCore(slotIndex);
        primalCoreNameText.text = primalCore != null ? primalCore.primalCoreBase.name + " +" + primalCore.grade : EMPTY_TEXT;
    }

    public void OpenMetaSelect()
    {
        metaSelectController.InitializeMetaSelection(slotIndex, axieRef);
    }

    public void OpenPrimalCoreSelect()
    {
        primalCoreSelectController.InitializePrimalCoreSelection(slotIndex);
    }

    public void CloseAxieEquipment()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        metaSelectController.HideMetaSelect();
        primalCoreSelectController.HidePrimalCoreSelect();
        axieEquipmentPanel.SetActive(false);
    }
}
