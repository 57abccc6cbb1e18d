/*
 * Lets a UI control create a team by forwarding to the TeamSelectController passed to Init.
 */
using UnityEngine;
using TMPro;

public class TeamCreateController : MonoBehaviour
{
    public TeamSelectController teamSelectController;

    /// <summary>
    /// Must run before CreateTeam; the reference set here replaces any value assigned in the
    /// Inspector.
    /// </summary>
    public void Init(TeamSelectController teamSelectController)
    {
        this.teamSelectController = teamSelectController;
    }
    
    public void CreateTeam()
    {
        teamSelectController.CreateTeam();
    }
}
