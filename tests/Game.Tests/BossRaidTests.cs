/*
 * The boss raids, played in the host's Lobby scene against the server stand-in: the seed's raids
 * in the three tabs and the claim of the completed raid's reward, a summoned boss fought to its
 * defeat and its rewards claimed by tier, and in a class of its own (it spends every weekly
 * attempt) an attack on another hunter's raid, fought in the Battle scene with the player's side on
 * the computer and the sides' health set by the test.
 */
using System;
using System.IO;
using System.Linq;
using Player;
using Object = UnityEngine.Object;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit disposes each test's instance after the test runs, so LeaveRaidBattles resets the
    /// session even when a test fails partway.
    /// </summary>
    public class BossRaidTests : IClassFixture<ServerProcess>, IDisposable
    {
        private readonly Host host;

        public BossRaidTests(ServerProcess server)
        {
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            host = new Host(new StringWriter());
        }

        public void Dispose()
        {
            BossRaid.LeaveRaidBattles();
        }

        [Fact]
        public void TheTabsListTheSeedRaidsAndClaimAllGrantsTheCompletedRaidsRewardOnce()
        {
            // The first tab opens by default. It lists the seed's Chimera raid but not the
            // defeated Ghost, shows its focus, hides its own button, and reads the weekly attempts
            // out of 3.
            BossRaid.SignIn(host);
            host.Execute("click BossRaidController.DisplayBossRaid");
            BossRaidLobbyView lobby = BossRaid.Controller.lobbyView;
            Assert.Contains("Chimera", BossRaid.RowNames());
            Assert.DoesNotContain("Ghost", BossRaid.RowNames());
            Assert.True(lobby.activeFocus.activeSelf);
            Assert.False(lobby.activeButton.gameObject.activeSelf);
            Assert.EndsWith("/3", lobby.weeklyAttemptsText.text);

            // Tab 1 lists neither raid. Tab 2 lists the defeated Ghost at 0 of 5000 HP with its
            // reward still to claim.
            host.Execute("click BossRaidController.SelectTab 1");
            Assert.DoesNotContain("Chimera", BossRaid.RowNames());
            Assert.DoesNotContain("Ghost", BossRaid.RowNames());
            host.Execute("click BossRaidController.SelectTab 2");
            BossRaidNodeView ghost = BossRaid.Rows().Single(row => row.bossNameText.text == "Ghost");
            Assert.Equal("0/5000", ghost.hpText.text);
            Assert.Equal("Defeated", ghost.timerText.text);
            Assert.True(ghost.claimButton.gameObject.activeSelf);
            Assert.True(lobby.claimAllButton.interactable);

            // Claim All adds 20 meta-fragment. After that the row's claim button and Claim All go
            // off, and a second click only reports that nothing is left.
            int fragments = BossRaid.Held("meta-fragment");
            host.Execute("click BossRaidController.ClaimAll");
            Assert.Equal(fragments + 20, BossRaid.Held("meta-fragment"));
            Assert.False(BossRaid.Rows().Single(row => row.bossNameText.text == "Ghost").claimButton.gameObject.activeSelf);
            Assert.False(lobby.claimAllButton.interactable);
            host.Execute("click BossRaidController.ClaimAll");
            Assert.Equal("No raid reward to claim.", Object.FindObjectOfType<AxieLobbyController>().errorText.text);
            // After signing in again the count is still up by exactly 20, so the grant held and
            // was not made twice.
            BossRaid.SignIn(host);
            Assert.Equal(fragments + 20, BossRaid.Held("meta-fragment"));
        }

        [Fact]
        public void ASummonedBossShowsInActiveAndOnceDefeatedMovesToCompletedWithItsTiersToClaim()
        {
            BossRaid.SignIn(host);
            host.Execute("click BossRaidController.DisplayBossRaid");
            host.Execute("click BossRaidController.DisplaySummon");
            BossRaidSummonView summon = BossRaid.Controller.summonView;
            // The second boss card is Ghost, which needs 3 Icon Charm when the account holds 2.
            // The button is off, and a forced Summon shows the same text as an error.
            host.Execute("click BossRaidChoiceView[1]/Button[0].onClick");
            Assert.Equal("Ghost", summon.bossNameText.text);
            Assert.Equal("Not enough Icon Charm: 2 of 3.", summon.validationText.text);
            Assert.False(summon.summonButton.interactable);
            host.Execute("click BossRaidController.Summon");
            Assert.Equal("Not enough Icon Charm: 2 of 3.", summon.errorText.text);

            host.Execute("click BossRaidChoiceView[0]/Button[0].onClick");
            // Only the chosen first card shows its selected frame.
            Assert.Equal(new[] { true, false, false }, summon.bossChoicesContent.GetComponentsInChildren<BossRaidChoiceView>().Select(c => c.selectedFrame.activeSelf));
            Assert.Equal("Ready to summon.", summon.validationText.text);
            int dust = BossRaid.Held("mana-dust");
            // Summoning closes the panel, costs 100 mana-dust and adds, at the end of the list, a
            // raid at full HP owned by the player.
            host.Execute("click BossRaidController.Summon");
            Assert.False(summon.gameObject.activeSelf);
            Assert.Equal(dust - 100, BossRaid.Held("mana-dust"));
            BossRaidNodeView row = BossRaid.Rows().Last();
            Assert.Equal(new[] { "Thornberry", "3000/3000", "Tester" }, new[] { row.bossNameText.text, row.hpText.text, row.ownerNameText.text });

            // The row's own button is invoked directly, and the frame lets the detail view open
            // before Battle is clicked.
            row.rootButton.onClick.Invoke();
            host.Execute("frames 1");
            host.Execute("click BossRaidController.Battle");
            // Won with the boss cut to 1, the raid leaves the first tab and shows in the completed
            // tab with a reward to claim.
            BossRaid.Fight(host, true);
            host.Execute("click AxieBattleUIController.BackToLobby");
            host.Execute("click BossRaidController.DisplayBossRaid");
            Assert.DoesNotContain("Thornberry", BossRaid.RowNames());
            host.Execute("click BossRaidController.SelectTab 2");
            row = BossRaid.Rows().Single(r => r.bossNameText.text == "Thornberry");
            Assert.True(row.claimButton.gameObject.activeSelf);

            row.rootButton.onClick.Invoke();
            host.Execute("frames 1");
            BossRaidDetailView detail = BossRaid.Controller.detailView;
            Assert.Equal("0/3000", detail.hpText.text);
            Assert.True(detail.endedButton.gameObject.activeSelf);
            Assert.False(detail.battleButton.gameObject.activeSelf);
            // The summoner is the owner, the only contributor and so the top damage dealer, which
            // makes them eligible for all three tiers.
            Assert.True(detail.ownerEligibleFrame.activeSelf && detail.contributorEligibleFrame.activeSelf && detail.mvpEligibleFrame.activeSelf);
            int chests = BossRaid.Held("primal-chest");
            // Tiers are claimed one at a time. Owner gives one primal-chest and turns its button
            // to CLAIMED while contributor stays claimable; claiming owner again is refused and
            // the chest count does not change.
            host.Execute("click BossRaidController.ClaimTier Owner");
            Assert.Equal(chests + 1, BossRaid.Held("primal-chest"));
            Assert.False(detail.ownerClaimButton.interactable);
            Assert.Equal("CLAIMED", detail.ownerClaimButtonText.text);
            Assert.True(detail.contributorClaimButton.interactable);
            host.Execute("click BossRaidController.ClaimTier Owner");
            Assert.Equal("No raid reward to claim.", Object.FindObjectOfType<AxieLobbyController>().errorText.text);
            Assert.Equal(chests + 1, BossRaid.Held("primal-chest"));
        }
    }

    /// <summary>
    /// IClassFixture gives this class a ServerProcess instance of its own, so the attempts spent
    /// here do not reach the other raid tests.
    /// </summary>
    public class BossRaidAttackTests : IClassFixture<ServerProcess>, IDisposable
    {
        private readonly Host host;

        public BossRaidAttackTests(ServerProcess server)
        {
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            host = new Host(new StringWriter());
        }

        public void Dispose()
        {
            BossRaid.LeaveRaidBattles();
        }

        [Fact]
        public void AnAttackStartsAtTheRaidsRemainingHpAndLowersItByTheDamageDealtUntilNoAttemptIsLeft()
        {
            BossRaid.SignIn(host);
            host.Execute("click BossRaidController.DisplayBossRaid");
            BossRaid.Rows().Single(row => row.bossNameText.text == "Chimera").rootButton.onClick.Invoke();
            host.Execute("frames 1");
            // The Chimera raid starts this test with 6800 of 8000 HP left.
            Assert.Equal("6800/8000", BossRaid.Controller.detailView.hpText.text);
            host.Execute("click BossRaidController.Battle");

            // A lost fight in which Fight takes 500 from the boss; Fight also checks that the
            // battle starts at the raid's remaining HP rather than at 8000.
            AxieBattleController battle = BossRaid.Fight(host, false);
            BattleState state = battle.battleState;
            Assert.Equal(6800, state.bossRaidStartingHealth);
            // The boss side is stage 10's enemy team, in the same order.
            Assert.Equal(AxieDatabaseHelper.GetAxieStage(10).enemies.Select(e => e.axie.id), state.player2.axies.Select(a => a.axie.id));
            // dealt is counted from 6800, so the 500 that Fight took is included. For example, a
            // boss left at 6200 gives 600, shown as "Boss damage 600" and as 6200/8000 on the
            // raid.
            int dealt = 6800 - state.player2.currentHealth;
            Assert.True(dealt >= 500);
            Assert.Equal("Boss damage " + dealt, battle.uiController.bossDamageText.text);
            host.Execute("click AxieBattleUIController.BackToLobby");

            host.Execute("click BossRaidController.DisplayBossRaid");
            host.Execute("click BossRaidController.ShowDetail raid-1");
            BossRaidDetailView detail = BossRaid.Controller.detailView;
            Assert.Equal((6800 - dealt) + "/8000", detail.hpText.text);
            Assert.Contains(detail.rankingContentRoot.GetComponentsInChildren<RaidRankNodeView>(),
                rank => rank.playerNameText.text == "Tester" && rank.damageText.text == dealt.ToString());
            // One attempt of three has been spent.
            Assert.Equal("Weekly attempts left 2", detail.weeklyAttemptsText.text);
            Assert.True(detail.battleButton.interactable);

            // Each Battle click spends an attempt. The test leaves the battle scene at once and
            // reopens the detail, so two passes spend the last two attempts.
            for (int i = 0; i < 2; i++)
            {
                host.Execute("click BossRaidController.Battle");
                host.Execute("scene Lobby");
                host.Execute("click BossRaidController.DisplayBossRaid");
                host.Execute("click BossRaidController.ShowDetail raid-1");
            }
            detail = BossRaid.Controller.detailView;
            // With no attempts left the button is off and the detail says so; a forced Battle
            // shows an error and keeps the lobby scene.
            Assert.False(detail.battleButton.interactable);
            Assert.Equal("No weekly attempts left.", detail.actionMessageText.text);
            host.Execute("click BossRaidController.Battle");
            Assert.Equal("No weekly attempts left.", detail.errorText.text);
            Assert.NotNull(Object.FindObjectOfType<AxieLobbyController>());
        }
    }

    internal static class BossRaid
    {
        /// <summary>
        /// Looked up again on every use, so it follows scene reloads.
        /// </summary>
        public static BossRaidController Controller => Object.FindObjectOfType<BossRaidController>();

        public static void SignIn(Host host)
        {
            Start.SignIn(host);
            // Choosing team 0 leads on to the lobby, where a BossRaidController must be present.
            host.Execute("click TeamSelectController.SelectTeam 0");
            Assert.NotNull(Controller);
        }

        public static BossRaidNodeView[] Rows()
        {
            // The raid rows are the node views under the lobby list's content root.
            return Controller.lobbyView.contentRoot.GetComponentsInChildren<BossRaidNodeView>();
        }

        public static string[] RowNames()
        {
            return Rows().Select(row => row.bossNameText.text).ToArray();
        }

        /// <summary>
        /// The session outlives a test: the next battle of another test is no raid.
        /// </summary>
        public static void LeaveRaidBattles()
        {
            AxieSessionHelper.SetBattleType(BattleType.WildHunt);
            AxieSessionHelper.SetBossRaidContext(null);
        }

        public static int Held(string itemBaseId)
        {
            // Quantities come from the client session, not from a fresh server fetch.
            return AxieSessionHelper.GetAccountItemQuantityByItemBaseId(itemBaseId);
        }

        /// <summary>
        /// Plays the raid battle on the computer for both sides: to a win, with the boss's life cut
        /// to 1; to a loss, with 500 of the boss's life taken for good and the player's cut to 1.
        /// </summary>
        public static AxieBattleController Fight(Host host, bool win)
        {
            AxieBattleController battle = Object.FindObjectOfType<AxieBattleController>();
            // The 60 frames let the battle set up before its sides are changed, and the boss must
            // start at the raid's remaining HP.
            host.Execute("frames 60");
            PlayerState player = battle.battleState.player1;
            PlayerState boss = battle.battleState.player2;
            Assert.Equal(battle.battleState.bossRaidStartingHealth, boss.currentHealth);
            // Max health is set together with current health, so a win leaves the boss at 1 of 1
            // and a loss leaves it 500 lower, for example 6800 becomes 6300 of 6300.
            boss.maxHealth = boss.currentHealth = win ? 1 : boss.currentHealth - 500;
            boss.currentShield = win ? 0 : boss.currentShield;
            // The player's side gets a million health for a win and 1 for a loss, with no shield
            // either way.
            player.maxHealth = player.currentHealth = win ? 1000000 : 1;
            player.currentShield = 0;
            player.inputController.isAuto = true;
            // At most 60 steps of "wait 5", then one more wait; the result text must start with
            // VICTORY or DEFEAT and fit on one line.
            for (int i = 0; i < 60 && !battle.isEnded; i++)
            {
                host.Execute("wait 5");
            }
            host.Execute("wait 1");
            Assert.StartsWith(win ? "VICTORY" : "DEFEAT", battle.uiController.resultText.text);
            Assert.DoesNotContain("\n", battle.uiController.resultText.text);
            return battle;
        }
    }
}
