/*
 * Makes sure the starter-team preference key exists, defaulting it to 1, and then asks the lobby
 * controller to resync its UI.
 */
using UnityEngine;

public class StarterAxieController : MonoBehaviour
{
    public AxieLobbyController axieLobbyController;

    // Start is called before the first frame update
    private void Start()
    {
        Reload();
    }

    public void Reload()
    {
        if (!PlayerPrefs.HasKey("STARTERAXIE"))
        {
            PlayerPrefs.SetInt("STARTERAXIE", 1);
        }

        axieLobbyController.SyncLobbyUI();
    }
}
