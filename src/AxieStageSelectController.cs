/*
 * The stage map. The group bar holds FAV (the unlocked favourite stages; locked while there are
 * none), ALL and one numbered group for each range of ten stages up to the last stage, a group
 * locked while its first stage is. The chosen group's stages are shown as nodes, locked beyond
 * one past the latest stage cleared, the path hidden after the last node and around a locked one.
 * Selecting a stage focuses its node and shows its enemies and its favourite star; the star is
 * toggled through StageFavouriteHelper, whose refusal (a locked stage, or a full list) shows the
 * limit message. Starting keeps the stage and the battle type for the Battle scene, which fights
 * that stage's enemies with the team chosen in the lobby.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;

public class AxieStageSelectController : MonoBehaviour
{
    private const int FAVOURITE_GROUP = -1;
    private const int ALL_GROUP = 0;
    private const int STAGE_GROUP_SIZE = 10;

    public AxieLobbyController lobbyController;
    public GameObject stageSelectPanel;
    public Transform stageGroupRoot;
    public GameObject stageGroupNodePrefab;
    public Transform stageRoot;
    public GameObject stageNodePrefab;
    public TextMeshProUGUI stageNameText;
    public TextMeshProUGUI stageEnemyText;
    public GameObject starOnRoot;
    public GameObject starOffRoot;

    public int selectedStageStart;
    public AxieStage selectedStage;

    private readonly List<AxieStageGroupNodeController> stageGroupNodes = new List<AxieStageGroupNodeController>();
    private readonly List<AxieStageNodeController> stageNodes = new List<AxieStageNodeController>();

    /// <summary>
    /// Opens on the group and the stage of the next stage to clear.
    /// </summary>
    public void DisplayStageSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        int nextStageNo = Mathf.Clamp(GetLatestStageCleared() + 1, 1, AxieDatabaseHelper.GetMaxStageLevel());
        LobbyUiTransitionUtility.Show(stageSelectPanel);
        SelectStageGroup((nextStageNo - 1) / STAGE_GROUP_SIZE * STAGE_GROUP_SIZE + 1);
        SelectStage(AxieDatabaseHelper.GetAxieStage(nextStageNo));
    }

    public void CloseStageSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        LobbyUiTransitionUtility.Hide(stageSelectPanel);
    }

    /// <summary>
    /// Below zero the favourites, zero all stages, above zero the group of stages starting there.
    /// </summary>
    public void SelectStageGroup(int stageStart)
    {
        selectedStageStart = stageStart;
        RefreshStageGroups();
        RefreshStages();
    }

    public void SelectStage(AxieStage stage)
    {
        selectedStage = stage;
        foreach (AxieStageNodeController node in stageNodes)
        {
            node.SetFocus(stage != null && node.stageRef.stageNo == stage.stageNo);
        }

        stageNameText.text = stage != null ? "Stage " + stage.stageNo : "";
        List<string> enemies = new List<string>();
        if (stage != null && stage.enemies != null)
        {
            foreach (AxieStageEnemy enemy in stage.enemies)
            {
                enemies.Add(enemy.axie.name + " Lv" + enemy.axie.level);
            }
        }
        stageEnemyText.text = string.Join(", ", enemies);
        RefreshFavouriteButton();
    }

    public void ToggleFavouriteSelectedStage()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (selectedStage == null)
        {
            return;
        }

        if (!StageFavouriteHelper.TrySetFavourite(selectedStage.stageNo, !StageFavouriteHelper.IsFavourite(selectedStage.stageNo)))
        {
            lobbyController.DisplayMessagePanel("Unavailable", "You can only favourite up to " + StageFavouriteHelper.GetMaxFavouriteCount() + " unlocked stages.");
            return;
        }

        RefreshStageGroups();
        if (selectedStageStart == FAVOURITE_GROUP)
        {
            RefreshStages();
        }
        foreach (AxieStageNodeController node in stageNodes)
        {
            node.RefreshFavouriteIcon();
        }
        RefreshFavouriteButton();
    }

    /// <summary>
    /// Fights the selected stage in the Battle scene.
    /// </summary>
    public void StartSelectedStage()
    {
        if (selectedStage == null)
        {
            return;
        }

        MasterAudio.PlaySoundAndForget("ButtonClick");
        AxieSessionHelper.SetSelectedStageNo(selectedStage.stageNo);
        AxieSessionHelper.SetBattleType(BattleType.WildHunt);
        TransitionHelper.LoadScene("Battle");
    }

    private void RefreshStageGroups()
    {
        ClearNodes(stageGroupNodes);
        int maxStageNo = AxieDatabaseHelper.GetMaxStageLevel();
        AddStageGroup(FAVOURITE_GROUP, FAVOURITE_GROUP, StageFavouriteHelper.GetValidFavouriteCount() == 0);
        AddStageGroup(ALL_GROUP, maxStageNo, false);
        for (int stageStart = 1; stageStart <= maxStageNo; stageStart += STAGE_GROUP_SIZE)
        {
            AddStageGroup(stageStart, Mathf.Min(stageStart + STAGE_GROUP_SIZE - 1, maxStageNo), !StageFavouriteHelper.IsStageUnlocked(stageStart));
        }
    }

    private void AddStageGroup(int stageStart, int stageEnd, bool locked)
    {
        AxieStageGroupNodeController node = Instantiate(stageGroupNodePrefab, stageGroupRoot, false).GetComponent<AxieStageGroupNodeController>();
        node.SetStageGroup(this, stageStart, stageEnd, stageStart == selectedStageStart, locked);
        stageGroupNodes.Add(node);
    }

    private void RefreshStages()
    {
        ClearNodes(stageNodes);
        List<int> stageNos = new List<int>();
        if (selectedStageStart == FAVOURITE_GROUP)
        {
            stageNos = StageFavouriteHelper.CleanupUnavailableFavourites();
        }
        else
        {
            int maxStageNo = AxieDatabaseHelper.GetMaxStageLevel();
            int stageEnd = selectedStageStart == ALL_GROUP ? maxStageNo : Mathf.Min(selectedStageStart + STAGE_GROUP_SIZE - 1, maxStageNo);
            for (int stageNo = Mathf.Max(1, selectedStageStart); stageNo <= stageEnd; stageNo++)
            {
                stageNos.Add(stageNo);
            }
        }
        stageNos.RemoveAll(stageNo => AxieDatabaseHelper.GetAxieStage(stageNo) == null);

        for (int i = 0; i < stageNos.Count; i++)
        {
            bool locked = !StageFavouriteHelper.IsStageUnlocked(stageNos[i]);
            AxieStageNodeController node = Instantiate(stageNodePrefab, stageRoot, false).GetComponent<AxieStageNodeController>();
            node.SetStage(this, AxieDatabaseHelper.GetAxieStage(stageNos[i]), locked, i == stageNos.Count - 1);
            node.SetRoadVisible(!locked);
            node.SetFocus(selectedStage != null && selectedStage.stageNo == stageNos[i]);
            stageNodes.Add(node);
        }
    }

    private void RefreshFavouriteButton()
    {
        bool isFavourite = selectedStage != null && StageFavouriteHelper.IsFavourite(selectedStage.stageNo);
        starOnRoot.SetActive(isFavourite);
        starOffRoot.SetActive(selectedStage != null && !isFavourite);
    }

    private static void ClearNodes<T>(List<T> nodes) where T : MonoBehaviour
    {
        foreach (T node in nodes)
        {
            node.gameObject.SetActive(false);
            Destroy(node.gameObject);
        }
        nodes.Clear();
    }

    private static int GetLatestStageCleared()
    {
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        return wallet != null && wallet.AccountStat != null ? wallet.AccountStat.latestStageCleared : 0;
    }
}
