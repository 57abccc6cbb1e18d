/*
 * Chooses, from the account's teams, the team that the team editor edits and that the battle then
 * fights with, showing its name and place ("1/2"); the choice is kept by team id when the account
 * is reloaded, and falls back to the first team. CreateTeam asks the server for a new, empty team
 * and chooses it.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;

/// <summary>
/// The chosen team is passed through the session helper: SelectTeam stores it as the current edit
/// team before the editor refreshes, so the editor always reads the new choice. teamIndex keeps the
/// place even when it is out of range.
/// </summary>
public class TeamSelectController : MonoBehaviour
{
    /// <summary>
    /// CreateTeam returns without sending when the lobby declines to begin a request under this
    /// key.
    /// </summary>
    private const string CreateRequestKey = "team.create";

    public AxieLobbyController axieLobbyController;
    public EditTeamController editTeamController;
    public TeamCreateController teamCreateController;
    public TextMeshProUGUI teamNameText;
    public TextMeshProUGUI teamIndexText;

    public int teamIndex;

    private void Awake()
    {
        teamCreateController.Init(this);
    }

    public void InitializeTeamSelection()
    {
        TeamObj currentTeam = AxieSessionHelper.GetCurrentEditTeam();
        // FindIndex gives -1 when the stored team is no longer in the list, and Max turns that
        // into 0, the first team.
        int index = currentTeam != null ? AxieSessionHelper.GetTeamList().FindIndex(team => team.id == currentTeam.id) : 0;
        SelectTeam(Mathf.Max(0, index));
    }

    public void SelectTeam(int teamIndex)
    {
        List<TeamObj> teams = AxieSessionHelper.GetTeamList();
        // An out-of-range index chooses no team, so the name is blank and the place reads 0 over
        // the count, e.g. "0/0" for an empty list.
        TeamObj team = teamIndex >= 0 && teamIndex < teams.Count ? teams[teamIndex] : null;
        this.teamIndex = teamIndex;
        AxieSessionHelper.SetCurrentEditTeam(team);

        teamNameText.text = team != null ? team.name : "";
        teamIndexText.text = (team != null ? teamIndex + 1 : 0) + "/" + teams.Count;
        editTeamController.RefreshEditTeam();
    }

    public void PrevTeam()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        int count = AxieSessionHelper.GetTeamList().Count;
        // From the first team this wraps to the last: index 0 of 3 teams gives 2. With no teams it
        // stays at 0.
        SelectTeam(teamIndex > 0 ? teamIndex - 1 : Mathf.Max(0, count - 1));
    }

    public void NextTeam()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        int count = AxieSessionHelper.GetTeamList().Count;
        // From the last team this wraps to the first: index 2 of 3 teams gives 0.
        SelectTeam(teamIndex + 1 < count ? teamIndex + 1 : 0);
    }

    public void CreateTeam()
    {
        if (!axieLobbyController.TryBeginInlineRequest(CreateRequestKey, null))
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        TeamRequest request = new TeamRequest();
        request.data = new TeamRequestData(AxieSessionHelper.GetAccountWallet().id, null);
        APIHelper.CreateTeam(request, CheckCreateTeamResponse);
    }

    private void CheckCreateTeamResponse()
    {
        // The key is ended before the reply is checked, so a failed reply also frees it for a
        // later create.
        axieLobbyController.EndInlineRequest(CreateRequestKey);
        TeamResponse response = APIHelper.instance.createTeamResponse;
        if (response == null || response.resultCode != "0")
        {
            axieLobbyController.DisplayErrorPanel(response != null ? response.resultMessage : "Unable to create the team.");
            return;
        }

        AxieSessionHelper.GetTeamList().Add(response.data);
        // The new team is appended, so its index is the last one, Count - 1.
        SelectTeam(AxieSessionHelper.GetTeamList().Count - 1);
    }
}
