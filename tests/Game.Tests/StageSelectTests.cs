/*
 * The stage map, played in the host's Lobby scene against the server stand-in: the group bar, the
 * locked stages and the favourites, then a stage started from it, fought to its end in the Battle
 * scene (the player's side on the computer, one side's life cut short by the test), and the map
 * back in the lobby.
 */
using System;
using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    public class StageSelectTests : IClassFixture<ServerProcess>
    {
        private readonly StringWriter output = new StringWriter();
        private readonly Host host;
        private AxieStageSelectController stageSelect => Object.FindObjectOfType<AxieStageSelectController>();

        public StageSelectTests(ServerProcess server)
        {
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            host = new Host(output);
        }

        [Fact]
        public void TheMapLocksStagesBeyondTheNextAndFavouritesOnlyUnlockedStages()
        {
            SignIn();
            int next = LatestStageCleared() + 1;
            PlayerPrefs.SetString("STAGE_FAVOURITES_wallet-1", "3," + (next + 1));
            host.Execute("click AxieStageSelectController.DisplayStageSelect");

            AxieStageGroupNodeController[] groups = Groups();
            Assert.Equal(new[] { -1, 0, 1, 11 }, groups.Select(g => g.stageStart));
            Assert.Equal(new[] { false, false, false, next < 11 }, groups.Select(g => g.locked));
            Assert.True(groups[2].selected);
            Assert.Equal(next, stageSelect.selectedStage.stageNo);

            host.Execute("click AxieStageGroupNodeController[1].SelectStageGroup");
            AxieStageNodeController[] nodes = Nodes();
            Assert.Equal(Enumerable.Range(1, 20), nodes.Select(n => n.stageRef.stageNo));
            Assert.All(nodes, n => Assert.Equal(n.stageRef.stageNo > next, n.locked));
            Assert.True(nodes[next - 1].activeStageFocus.activeSelf);
            Assert.False(nodes[next].leftPath.activeSelf);
            Assert.True(nodes[next - 1].rightPath.activeSelf);
            Assert.False(nodes[19].rightPath.activeSelf);
            Assert.True(nodes[2].favouriteIconRoot.activeSelf);

            host.Execute("click AxieStageNodeController[" + next + "].SelectStage");
            host.Execute("click AxieStageSelectController.ToggleFavouriteSelectedStage");
            Assert.Equal("You can only favourite up to 20 unlocked stages.", Object.FindObjectOfType<AxieLobbyController>().messageText.text);
            Assert.False(stageSelect.starOnRoot.activeSelf);

            host.Execute("click AxieStageNodeController[1].SelectStage");
            host.Execute("click AxieStageSelectController.ToggleFavouriteSelectedStage");
            Assert.True(stageSelect.starOnRoot.activeSelf);
            Assert.True(Nodes()[1].favouriteIconRoot.activeSelf);
            host.Execute("click AxieStageGroupNodeController[0].SelectStageGroup");
            Assert.Equal(new[] { 2, 3 }, Nodes().Select(n => n.stageRef.stageNo));
            Assert.Equal("2,3", PlayerPrefs.GetString("STAGE_FAVOURITES_wallet-1"));
        }

        [Fact]
        public void WinningTheNextStageUnlocksTheStageAfterItBackInTheLobby()
        {
            SignIn();
            int next = LatestStageCleared() + 1;
            host.Execute("click AxieStageSelectController.DisplayStageSelect");
            Assert.True(Nodes().Single(n => n.stageRef.stageNo == next + 1).locked);
            host.Execute("click AxieStageSelectController.StartSelectedStage");

            AxieBattleController battle = Fight(true);
            Assert.Equal(BattleType.WildHunt.ToString(), battle.battleResult.type);
            Assert.Equal(AxieDatabaseHelper.GetAxieStage(next).enemies.Select(e => e.axie.id), battle.battleState.player2.axies.Select(a => a.axie.id));
            host.Execute("click AxieBattleUIController.BackToLobby");

            Assert.Equal(next, LatestStageCleared());
            host.Execute("click AxieStageSelectController.DisplayStageSelect");
            Assert.False(Nodes().Single(n => n.stageRef.stageNo == next + 1).locked);
            Assert.Equal(next + 1, stageSelect.selectedStage.stageNo);
        }

        [Fact]
        public void ALostBattleOrAWinBeyondTheNextStageLeavesTheStagesLocked()
        {
            SignIn();
            int next = LatestStageCleared() + 1;
            host.Execute("click AxieStageSelectController.DisplayStageSelect");
            host.Execute("click AxieStageSelectController.StartSelectedStage");
            Fight(false);
            host.Execute("click AxieBattleUIController.BackToLobby");
            Assert.Equal(next - 1, LatestStageCleared());

            host.Execute("click AxieStageSelectController.DisplayStageSelect");
            host.Execute("click AxieStageGroupNodeController[1].SelectStageGroup");
            host.Execute("click AxieStageNodeController[" + next + "].SelectStage");
            host.Execute("click AxieStageSelectController.StartSelectedStage");
            AxieBattleController battle = Fight(true);
            Assert.EndsWith("Stage " + (next + 1) + " is locked: clear stage " + next + " first.", battle.uiController.resultText.text);
            host.Execute("click AxieBattleUIController.BackToLobby");
            Assert.Equal(next - 1, LatestStageCleared());
        }

        /// <summary>
        /// Plays the battle on the computer for both sides, with the losing side's life cut to 1 and
        /// the winner's raised, until its result panel shows.
        /// </summary>
        private AxieBattleController Fight(bool win)
        {
            AxieBattleController battle = Object.FindObjectOfType<AxieBattleController>();
            host.Execute("frames 60");
            PlayerState loser = win ? battle.battleState.player2 : battle.battleState.player1;
            PlayerState winner = win ? battle.battleState.player1 : battle.battleState.player2;
            loser.maxHealth = loser.currentHealth = 1;
            loser.currentShield = 0;
            winner.maxHealth = winner.currentHealth = 1000000;
            battle.battleState.player1.inputController.isAuto = true;
            for (int i = 0; i < 60 && !battle.isEnded; i++)
            {
                host.Execute("wait 5");
            }
            host.Execute("wait 1");
            Assert.True(battle.uiController.resultPanel.activeSelf);
            Assert.StartsWith(win ? "VICTORY" : "DEFEAT", battle.uiController.resultText.text);
            return battle;
        }

        private void SignIn()
        {
            Start.SignIn(host);
            host.Execute("click TeamSelectController.SelectTeam 0");
            Assert.NotNull(stageSelect);
        }

        private AxieStageGroupNodeController[] Groups()
        {
            return stageSelect.stageGroupRoot.GetComponentsInChildren<AxieStageGroupNodeController>();
        }

        private AxieStageNodeController[] Nodes()
        {
            return stageSelect.stageRoot.GetComponentsInChildren<AxieStageNodeController>();
        }

        private static int LatestStageCleared()
        {
            return AxieSessionHelper.GetAccountWallet().AccountStat.latestStageCleared;
        }
    }
}
