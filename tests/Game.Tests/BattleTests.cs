/*
 * The battle, played in the host's Battle scene against the server stand-in's account: a whole
 * battle to its result, a swap through the pointer, a skill cast from its button, the burn,
 * trigger and round rules, and the order of the event queue.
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
    /// <summary>
    /// Every test builds its own battle through StartBattle against the shared server; output
    /// collects all the text the host prints, which the result-panel check and Board read back.
    /// </summary>
    public class BattleTests : IClassFixture<ServerProcess>
    {
        private readonly StringWriter output = new StringWriter();
        private readonly Host host;
        private AxieBattleController controller;
        private BattleState battle;

        public BattleTests(ServerProcess server)
        {
            Environment.SetEnvironmentVariable("GAME_API_URL", server.Url);
            host = new Host(output);
        }

        [Fact]
        public void ABattleOfTwoComputerSidesEndsWithTheResultPanelNamingTheWinner()
        {
            StartBattle();
            // With player1 on the computer as well, both sides play themselves.
            battle.player1.inputController.isAuto = true;
            // At most 120 steps of "wait 5", so a battle that never ends fails the assertion below
            // instead of hanging; the extra "wait 1" lets the end of the battle play out before
            // the checks.
            for (int i = 0; i < 120 && !controller.isEnded; i++)
            {
                host.Execute("wait 5");
            }
            host.Execute("wait 1");

            Assert.True(controller.isEnded);
            // winnerPlayerIndex is 1 when player1 wins; any other value names player2, so a winner
            // of 2 makes player1 the loser, who must be at 0 health.
            PlayerState loser = controller.winnerPlayerIndex == 1 ? battle.player2 : battle.player1;
            Assert.Equal(0, loser.currentHealth);
            Assert.Equal(controller.winnerPlayerIndex, controller.battleResult.winnerPlayerIndex);
            Assert.NotEmpty(controller.battleResult.turns);
            // The text command prints the UI's texts as "path: text" lines into output, which the
            // next assertion searches.
            host.Execute("text AxieBattleUIController");
            Assert.Contains("resultPanel/resultText: " + (controller.winnerPlayerIndex == 1 ? "VICTORY! The Player wins." : "DEFEAT! The Enemy wins."), output.ToString());

            // The lobby scene must be back after the button, found by its controller.
            host.Execute("click AxieBattleUIController.BackToLobby");
            Assert.NotNull(Object.FindObjectOfType<AxieLobbyController>());
        }

        [Fact]
        public void AValidSwapThroughThePointerBreaksGemsAndPassesTheTurnAndAnInvalidOneDoesNothing()
        {
            StartBattle();
            BoardState board = battle.board;
            // The board is compared as printed text, before and after each swap.
            string before = Board();
            (int x, int y, int toX, int toY) invalid = Moves(board).First(m => !board.CheckValidMove(m.x, m.y, m.toX, m.toY));
            Swap(invalid);
            // The frames give a rejected swap time to play out before the board is compared; the
            // unchanged turn count and still-active input show the turn was not spent.
            host.Execute("frames 30");
            Assert.Equal(before, Board());
            Assert.Equal(0, battle.turnCount);
            Assert.True(battle.player1.inputController.isActive);

            (int x, int y, int toX, int toY) valid = Moves(board).First(m => board.CheckValidMove(m.x, m.y, m.toX, m.toY));
            Swap(valid);
            // Input is switched off as soon as the valid swap lands; WaitForTurn(1) then waits
            // until the turn count reaches 1 with the current side able to move.
            Assert.False(battle.player1.inputController.isActive);
            WaitForTurn(1);
            Assert.NotEqual(before, Board());
            // A match breaks at least three gems, so player1's four match counters together reach
            // at least 3.
            Assert.True(battle.player1.playerMatchMoon + battle.player1.playerMatchStar + battle.player1.playerMatchSun + battle.player1.playerMatchPower >= 3);
        }

        [Fact]
        public void AReadySkillCastFromItsButtonSpendsItsCostAndAppliesItsEffects()
        {
            StartBattle();
            PlayerState player = battle.player1;
            AxieState caster = battle.currentAxie;
            // CastSkill takes the caster's slot in the team list.
            int slot = player.axies.IndexOf(caster);
            host.Execute("click AxieBattleUIController.CastSkill " + slot);
            // The first click uses the starting resources, and no cast may follow from it.
            Assert.Equal(0, player.playerUseSkill);

            // Twenty of each of the first three resources and none of the fourth;
            // RefreshSkillReady is called so skillReady reflects the new amounts.
            player.resources = new[] { 20, 20, 20, 0 };
            player.RefreshSkillReady();
            // The cost is copied before the cast, so the checks below compare against what the
            // skill asked for at the moment it was cast.
            int[] cost = caster.realTimeSkillRequirement.gemModifiers.ToArray();
            int enemyLife = battle.player2.currentHealth + battle.player2.currentShield;
            int shield = player.currentShield;
            host.Execute("click AxieBattleUIController.CastSkill " + slot);
            host.Execute("wait 8");

            Assert.Equal(1, player.playerUseSkill);
            // Resources player1 gained during the wait are counted from its GainResources events.
            // For example, with a cost of 5 and 2 gained, the first three resources total 60 - 5 +
            // 2 = 57.
            int gained = battle.currentTurnState.events.Where(e => e.eventType == "GainResources" && e.sourcePlayerIndex == 1).Sum(e => e.resultPositiveSource.Take(3).Sum());
            Assert.True(gained >= 1);
            Assert.Equal(60 - cost.Sum() + gained, player.resources.Take(3).Sum());
            Assert.True(player.currentShield > shield);
            Assert.True(battle.player2.currentHealth + battle.player2.currentShield < enemyLife);
            // The ConsumeResources event must record exactly the copied cost.
            Assert.Contains(battle.currentTurnState.events, e => e.eventType == "ConsumeResources" && e.resultNegativeSource.SequenceEqual(cost));
            // Casting does not end the turn, so input stays active, but the caster's skill is no
            // longer ready.
            Assert.True(player.inputController.isActive);
            Assert.False(caster.skillReady);
        }

        [Fact]
        public void AComputerSideWithARandomSkillTypeFlipsOnceATurnNotEachFrameOfItsMoveDelay()
        {
            StartBattle();
            PlayerState player = battle.player1;
            AxieBattleInputController ai = player.inputController;
            // Hard AI with priorityCalculated reset, so the AI works out its choices again after
            // the config change below.
            ai.aiType = AIType.Hard;
            ai.priorityCalculated = false;
            // Every axie gets the same config string, set by the test.
            player.axies.ForEach(a => a.config = "0:0:0:0:2");
            ai.isAuto = true;
            int turns = 20, casts = 0;
            for (int i = 0; i < turns; i++)
            {
                // Each loop pass resets the cast counts, refills 20 of each of the first three
                // resources and raises the enemy's health so the battle cannot end.
                player.axies.ForEach(a => a.skillCastCount = 0);
                player.resources = new[] { 20, 20, 20, 0 };
                player.RefreshSkillReady();
                battle.player2.currentHealth = 100000;
                int used = player.playerUseSkill;
                // SetActive(true) hands the move back to the AI. The 30 frames cover its move
                // delay, then single frames run until the AI is active again or 300 have passed.
                ai.SetActive(true);
                host.Execute("frames 30");
                for (int f = 0; f < 300 && !ai.isActive; f++)
                {
                    host.Execute("frames 1");
                }
                casts += player.playerUseSkill - used;
            }

            // With 20 turns the count must fall between 1 and 19, so some turns cast and some do
            // not.
            Assert.InRange(casts, 1, turns - 1);
        }

        [Fact]
        public void BurnTicksTriggersFireOncePerTurnAndRoundsRaiseTheDamageModifier()
        {
            StartBattle();
            PlayerState player = battle.player1;
            PlayerState enemy = battle.player2;

            // With 30 burn added, a tick takes 10: burnDamage falls to 20, the 10 comes off the
            // shield, health is untouched, and the last logged event records the tick.
            enemy.AddBurn(30);
            int shield = enemy.currentShield, health = enemy.currentHealth;
            Assert.False(BurnEvent.ResolveTick(controller, player, enemy));
            Assert.Equal(20, enemy.burnDamage);
            Assert.Equal(shield - 10, enemy.currentShield);
            Assert.Equal(health, enemy.currentHealth);
            Assert.Equal(new[] { 10, 10, 0 }, battle.currentTurnState.events.Last().resultNegativeTarget);

            // Health is set to 100 so the heal from the end-turn trigger shows as a rise.
            player.currentHealth = 100;
            BattleEventHelper.EnqueueEvent(new TriggerEvent(TriggerEventType.EndTurn, player, enemy));
            host.Execute("wait 3");
            int healed = player.currentHealth;
            Assert.True(healed > 100);
            // Each present axie's Tail skill goes on cooldown once it fires.
            Assert.All(player.axies.Where(a => a.hasAxie), a => Assert.True(a.axie.parts.Single(p => p.type == "Tail").axieSkill.onCooldown));
            // A second end-turn trigger in the same turn must not heal again.
            BattleEventHelper.EnqueueEvent(new TriggerEvent(TriggerEventType.EndTurn, player, enemy));
            host.Execute("wait 3");
            Assert.Equal(healed, player.currentHealth);

            // The board's fourth gem weight is read before the rounds change.
            int powerWeight = battle.board.boardModifier.gemModifiers[3];
            Assert.StartsWith("Round 1  Damage x", controller.uiController.roundText.text);
            // NextRound is called directly, so SyncDamageModifier is run to refresh the text. Two
            // rounds take round 1 to 3, the damage modifier to 1.25 and the fourth gem weight up
            // by 10.
            battle.NextRound();
            battle.NextRound();
            controller.uiController.SyncDamageModifier();
            Assert.Equal("Round 3  Damage x1.25", controller.uiController.roundText.text);
            Assert.Equal(1.25f, battle.damageModifier);
            Assert.Equal(powerWeight + 10, battle.board.boardModifier.gemModifiers[3]);
            // 100 damage at modifier 1.25 gives 100 × 1.25 = 125.
            Assert.Equal(125, enemy.CalculateReceiveDamage(100, 1f, 0f, battle.damageModifier).attackDamage);
        }

        [Fact]
        public void ImmediateEventsRunBeforeQueuedOnesTheLastPutFirst()
        {
            StartBattle();
            // Events already logged are skipped, and the count is 0 while the list is still null.
            int logged = battle.currentTurnState.events?.Count ?? 0;
            // One queued event, then two immediate ones. Immediate events run first, the later one
            // first, giving the order 2, 1, 0.
            BattleEventHelper.EnqueueEvent(Gain(0));
            BattleEventHelper.EnqueueImmediateEvent(Gain(1));
            BattleEventHelper.EnqueueImmediateEvent(Gain(2));
            host.Execute("wait 3");

            // The assertion takes resultPositiveSource to hold a 1 at the index gained: Gain(2)
            // sets gemModifiers[2] to 1, so IndexOf gives 2.
            Assert.Equal(new[] { 2, 1, 0 }, battle.currentTurnState.events.Skip(logged).Select(e => Array.IndexOf(e.resultPositiveSource, 1)));
        }

        private GainResourcesEvent Gain(int resource)
        {
            // A BoardModifier with a single 1 marks which resource this event gains.
            BoardModifier gain = new BoardModifier();
            gain.gemModifiers[resource] = 1;
            return new GainResourcesEvent(new BattleActionResult { gainResources = gain, sourcePlayer = battle.player1, targetPlayer = battle.player2 }, false);
        }

        /// <summary>
        /// Signs in, opens the battle with the account's first team (another test may have chosen
        /// another) and waits for the player's first turn.
        /// </summary>
        private void StartBattle()
        {
            Start.SignIn(host);
            host.Execute("click TeamSelectController.SelectTeam 0");
            host.Execute("scene Battle");
            controller = Object.FindObjectOfType<AxieBattleController>();
            battle = controller.battleState;
            WaitForTurn(0);
            // The player moves first in a new battle.
            Assert.Same(battle.player1, battle.currentPlayer);
        }

        private void WaitForTurn(int turnCount)
        {
            // Up to 60 steps of ten frames, until the turn count matches and both the current side
            // and the board accept input; only the turn count is asserted.
            for (int i = 0; i < 60 && !(battle.turnCount == turnCount && battle.currentPlayer != null && battle.currentPlayer.inputController.isActive && battle.board.CanAcceptInput); i++)
            {
                host.Execute("frames 10");
            }
            Assert.Equal(turnCount, battle.turnCount);
        }

        private string Board()
        {
            // Only the text printed by this board command is returned, so earlier output stays out
            // of the comparison.
            int start = output.ToString().Length;
            host.Execute("board");
            return output.ToString().Substring(start);
        }

        private void Swap((int x, int y, int toX, int toY) move)
        {
            // A tap on the gem, then a tap on its neighbour: pressed and released on each cell in
            // turn.
            host.Execute($"pointer {move.x} {move.y} down");
            host.Execute($"pointer {move.x} {move.y} up");
            host.Execute($"pointer {move.toX} {move.toY} down");
            host.Execute($"pointer {move.toX} {move.toY} up");
        }

        /// <summary>
        /// Each swap of a gem with its right or upper neighbour of another type.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<(int x, int y, int toX, int toY)> Moves(BoardState board)
        {
            // The gems as a grid indexed [x, y].
            GemState[,] cells = board.GetGemStatesInArray(board.gems);
            for (int x = 0; x < board.xCount; x++)
            {
                for (int y = 0; y < board.yCount; y++)
                {
                    // The bound checks keep the right and upper neighbours on the board; pairs of
                    // the same type are left out, since swapping them leaves the board as it was.
                    if (x + 1 < board.xCount && cells[x, y].gemObject.gemType != cells[x + 1, y].gemObject.gemType)
                        yield return (x, y, x + 1, y);
                    if (y + 1 < board.yCount && cells[x, y].gemObject.gemType != cells[x, y + 1].gemObject.gemType)
                        yield return (x, y, x, y + 1);
                }
            }
        }
    }
}
