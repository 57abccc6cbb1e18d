/*
 * The lobby's lab research screen, opened from the inventory by a "Laboratory" feature item.
 */
using UnityEngine;

public class LabResearchController : MonoBehaviour
{
    public GameObject labResearchPanel;

    public void DisplayLabResearch()
    {
        LobbyUiTransitionUtility.Show(labResearchPanel);
    }
}
