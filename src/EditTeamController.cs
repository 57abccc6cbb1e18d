/*
 * Runs the team editor on the team chosen in TeamSelectController, which AxieSessionHelper holds
 * as the team being edited. The three slots show its creatures with their cores and crystals, and
 * one card per creature of the account (starters only while they are shown) lets the player pick
 * a creature into the first empty slot; a creature already in the team cannot be picked again.
 * Each pick and removal is written to the session at once, and the team is saved to the server
 * when the editor closes; a refused save shows the server's message and reloads the account, so
 * the editor shows the team as the server holds it. It also opens a creature's detail and a
 * slot's equipment.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;

public class EditTeamController : MonoBehaviour
{
    private const string SaveRequestKey = "team.save";
    private const string EMPTY_SLOT_ID = "null";

    public AxieLobbyController axieLobbyController;
    public AxieEquipmentController axieEquipmentController;

    public GameObject editTeamPanel;
    public TextMeshProUGUI teamNameText;
    public List<AxieSelectedController> axieSelectedControllers;
    public GameObject axieSelectionContentRoot;
    public GameObject axieSelectionPrefab;

    public GameObject axieDetailPanel;
    public TextMeshProUGUI axieDetailNameText;
    public TextMeshProUGUI axieDetailLevelText;
    public TextMeshProUGUI axieDetailSpiritGradeText;
    public GameObject axieDetailSelectButton;

    /// <summary>
    /// The cards made so far; cards beyond the number of creatures are hidden.
    /// </summary>
    private readonly List<AxieSelectionController> axieSelectionControllers = new List<AxieSelectionController>();
    private AxieState axieDetailStateRef;

    public void DisplayEditTeam()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        RefreshEditTeam();
        editTeamPanel.SetActive(true);
    }

    /// <summary>
    /// Draws the team being edited on the slots and the creatures on the cards.
    /// </summary>
    public void RefreshEditTeam()
    {
        TeamObj team = AxieSessionHelper.GetCurrentEditTeam();
        teamNameText.text = team != null ? team.name : "";

        // The slots are emptied first, so that SetSelection draws the cores stored below.
        for (int i = 0; i < axieSelectedControllers.Count; i++)
        {
            AxieSelectedController slot = axieSelectedControllers[i];
            slot.slotIndex = i;
            slot.RemoveSelection();
            slot.SetManaCore(AxieSessionHelper.GetCurrentEditTeamManaCore(i));
        }

        ReloadMetaEffects();
        ReloadPrimalCoreEffects();
        for (int i = 0; i < axieSelectedControllers.Count; i++)
        {
            Axie axie = AxieSessionHelper.GetCurrentEditTeamAxie(i);
            if (axie != null)
            {
                axieSelectedControllers[i].SetSelection(axie, AxieSessionHelper.GetAxieList().IndexOf(axie));
            }
        }

        RefreshAxieSelection();
    }

    private void RefreshAxieSelection()
    {
        List<Axie> axieList = AxieSessionHelper.GetShowStarterAxies()
            ? AxieSessionHelper.GetAxieList()
            : AxieSessionHelper.GetAxieListWithoutStarterAxies();
        List<string> teamAxieIds = AxieSessionHelper.GetCurrentEditTeamAxieIds();

        while (axieSelectionControllers.Count < axieList.Count)
        {
            GameObject card = Instantiate(axieSelectionPrefab, axieSelectionContentRoot.transform);
            axieSelectionControllers.Add(card.GetComponent<AxieSelectionController>());
        }

        for (int i = 0; i < axieSelectionControllers.Count; i++)
        {
            AxieSelectionController card = axieSelectionControllers[i];
            card.SetActive(i < axieList.Count);
            if (i >= axieList.Count)
            {
                continue;
            }

            bool inTeam = teamAxieIds.Contains(axieList[i].id);
            card.SetAxie(axieList[i], AxieSessionHelper.GetAxieList().IndexOf(axieList[i]));
            card.RefreshAxie();
            card.SetSelected(inTeam);
            card.SetSelectable(!inTeam);
        }
    }

    /// <summary>
    /// Puts the creature in the first empty slot; nothing happens when the team is full or already
    /// holds it. refreshSelection redraws the cards.
    /// </summary>
    public void SelectAxie(Axie axie, int axieIndex, bool refreshSelection)
    {
        int slotIndex = axieSelectedControllers.FindIndex(slot => !slot.selected);
        if (axie == null || slotIndex < 0 || AxieSessionHelper.GetCurrentEditTeamAxieIds().Contains(axie.id))
        {
            return;
        }

        AxieSessionHelper.SetCurrentEditTeamAxie(slotIndex, axie.id);
        axieSelectedControllers[slotIndex].SetSelection(axie, axieIndex);
        if (refreshSelection)
        {
            RefreshAxieSelection();
        }
    }

    /// <summary>
    /// Empties the slot holding the creature; its cores and crystal stay in the slot.
    /// </summary>
    public void RemoveAxie(Axie axie, bool refreshSelection)
    {
        int slotIndex = axieSelectedControllers.FindIndex(slot => slot.selected && axie != null && slot.axieRef.id == axie.id);
        if (slotIndex < 0)
        {
            return;
        }

        AxieSessionHelper.SetCurrentEditTeamAxie(slotIndex, EMPTY_SLOT_ID);
        axieSelectedControllers[slotIndex].RemoveSelection();
        if (refreshSelection)
        {
            RefreshAxieSelection();
        }
    }

    public void ReloadMetaEffects()
    {
        for (int i = 0; i < axieSelectedControllers.Count; i++)
        {
            axieSelectedControllers[i].SetMeta(AxieSessionHelper.GetCurrentEditTeamMeta(i));
        }
    }

    public void ReloadPrimalCoreEffects()
    {
        for (int i = 0; i < axieSelectedControllers.Count; i++)
        {
            axieSelectedControllers[i].SetPrimalCore(AxieSessionHelper.GetCurrentEditTeamPrimalCore(i));
        }
    }

    /// <summary>
    /// Saves the team being edited and, once the server has taken it, closes the editor.
    /// </summary>
    public void CloseEditTeam()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        TeamObj team = AxieSessionHelper.GetCurrentEditTeam();
        if (team == null)
        {
            editTeamPanel.SetActive(false);
            return;
        }

        if (!axieLobbyController.TryBeginInlineRequest(SaveRequestKey, null))
        {
            return;
        }

        TeamRequest request = new TeamRequest();
        request.data = new TeamRequestData(AxieSessionHelper.GetAccountWallet().id, team);
        APIHelper.UpdateTeam(request, CheckUpdateTeamResponse);
    }

    private void CheckUpdateTeamResponse()
    {
        axieLobbyController.EndInlineRequest(SaveRequestKey);
        TeamResponse response = APIHelper.instance.updateTeamResponse;
        if (response != null && response.resultCode == "0")
        {
            axieEquipmentController.CloseAxieEquipment();
            editTeamPanel.SetActive(false);
            return;
        }

        axieLobbyController.DisplayErrorPanel(response != null ? response.resultMessage : "Unable to save the team.");
        if (response != null)
        {
            axieLobbyController.RefreshAccountAndSyncLobbySilently();
        }
    }

    #region Detail and equipment

    public void OpenAxieDetailSingle(string axieId)
    {
        AxieState axieState = new AxieState();
        axieState.axie = AxieSessionHelper.GetAxieList().Find(axie => axie.id == axieId);
        OpenAxieDetailSelection(axieState, false);
    }

    public void OpenAxieDetailSelected(AxieState axieState)
    {
        OpenAxieDetailSelection(axieState, false);
    }

    /// <summary>
    /// Shows the creature's detail; a selectable creature gets a button that picks it.
    /// </summary>
    public void OpenAxieDetailSelection(AxieState axieState, bool selectable)
    {
        if (axieState == null || axieState.axie == null)
        {
            return;
        }

        axieDetailStateRef = axieState;
        axieDetailNameText.text = axieState.axie.name;
        axieDetailLevelText.text = axieState.axie.level.ToString();
        axieDetailSpiritGradeText.text = axieState.axie.spiritGrade.ToString();
        axieDetailSelectButton.SetActive(selectable);
        axieDetailPanel.SetActive(true);
    }

    public void SelectDetailAxie()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        SelectAxie(axieDetailStateRef.axie, axieDetailStateRef.axieIndex, true);
        CloseAxieDetail();
    }

    public void CloseAxieDetail()
    {
        axieDetailPanel.SetActive(false);
    }

    /// <summary>
    /// Opens the equipment of the slot that carries this state.
    /// </summary>
    public void OpenAxieEquipment(AxieState axieState)
    {
        int slotIndex = axieSelectedControllers.FindIndex(slot => slot.axieStateRef == axieState);
        if (slotIndex >= 0)
        {
            axieEquipmentController.DisplayAxieEquipment(slotIndex, axieState.axie);
        }
    }

    #endregion
}
