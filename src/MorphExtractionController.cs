/*
 * The spirit-morph screen's extraction strip. While the screen was opened from the transfusion's
 * extreme preview (its return callback is set), it shows the selected creature's morphed parts
 * against its morph slots; otherwise it stays hidden.
 */
using UnityEngine;
using TMPro;

public class MorphExtractionController : MonoBehaviour
{
    public SpiritMorphController spiritMorphController;
    public GameObject extractionPanel;
    public TextMeshProUGUI morphSlotText;

    public void Refresh()
    {
        bool extracting = spiritMorphController.onReturnToTransfusion != null;
        extractionPanel.SetActive(extracting);
        if (!extracting || spiritMorphController.axieList == null || spiritMorphController.axieList.Count == 0)
        {
            return;
        }

        Axie axie = spiritMorphController.axieList[spiritMorphController.axieIndex];
        morphSlotText.text = AxieDatabaseHelper.GetAxieMorphedPartCount(axie) + "/"
            + AxieDatabaseHelper.GetMorphPartCount(axie.spiritGrade, axie.tier);
    }
}
