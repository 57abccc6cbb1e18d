/*
 * Runs the Battle scene: the player's team (the team being edited, else the account's first team)
 * against the enemies of the chosen stage, or in a boss raid those of the boss's stage. At start
 * it wires the board, the two sides and their inputs (the player by hand, the enemy by the stage's
 * AI), fills both teams and the stage's modes and queues the battle's set-up and first board.
 * Each frame it plays the event queue: the head event is taken off the queue, started once,
 * progressed on later frames until it reports done, then ended, logged and dropped once it is
 * completed; instant events run on in the same frame.
 * While the board moves and nothing else is queued, it checks each frame whether the gems have
 * landed. When one side's health reaches 0 the battle ends, the result panel names the winner and
 * the result (in a boss raid, the damage dealt to the boss) is sent to the server, whose refusal
 * the panel shows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AxieBattleController : MonoBehaviour
{
    public BattleState battleState;
    public AxieBattleUIController uiController;
    public SpeedController speedController;
    public BattleTimer battleTimer = new BattleTimer();
    public bool isEnded;
    public int winnerPlayerIndex;
    /// <summary>
    /// The battle as exported when it ended, with the winner; null until then.
    /// </summary>
    [NonSerialized] public BattleStateHeader battleResult;
    [NonSerialized] public List<BattleEvent> eventQueue = new List<BattleEvent>();
    private BattleEvent currentEvent;
    private bool currentStarted;
    private bool currentDone;

    private void Start()
    {
        BoardState board = battleState.board;
        PlayerState player1 = battleState.player1;
        PlayerState player2 = battleState.player2;
        bool bossRaid = AxieSessionHelper.GetBattleType() == BattleType.BossRaid && AxieSessionHelper.GetBossRaidContext() != null;
        AxieStage stage = AxieDatabaseHelper.GetAxieStage(bossRaid ? AxieSessionHelper.GetBossRaidContext().stageNo : AxieSessionHelper.GetSelectedStageNo());

        board.battleState = battleState;
        foreach (PlayerState player in new[] { player1, player2 })
        {
            player.battleController = this;
            player.inputController.board = board;
            player.inputController.player = player;
            player.inputController.uiController = uiController;
        }
        player1.inputController.isAuto = false;
        player2.inputController.isAuto = true;
        player2.inputController.aiType = stage != null && Enum.TryParse(stage.aiType, out AIType aiType) ? aiType : AIType.Easy;
        BattleEventHelper.SetQueue(eventQueue);

        speedController.Reload();

        battleState.type = AxieSessionHelper.GetBattleType().ToString();
        player1.axies = CreateTeamAxies();
        player2.axies = CreateStageAxies(stage);

        battleState.SetGameModes(stage != null ? stage.modes : null);

        player1.inputController.SetActive(false);
        player2.inputController.SetActive(false);

        battleState.status = BattleStatus.Started;
        BattleEventHelper.EnqueueEvent(new InitializeBattleEvent());
        BattleEventHelper.EnqueueEvent(new SpawnGemsEvent());
    }

    private void Update()
    {
        battleTimer.Tick(Time.deltaTime);
        BoardState board = battleState.board;
        if (eventQueue.Count == 0 && currentEvent == null && !isEnded && board.isAnimating && !board.isReady)
        {
            eventQueue.Add(new CheckGemFlooredEvent());
        }
        while (currentEvent != null || eventQueue.Count > 0)
        {
            if (currentEvent == null)
            {
                currentEvent = eventQueue[0];
                eventQueue.RemoveAt(0);
                currentStarted = false;
                currentDone = false;
            }
            if (!currentStarted)
            {
                currentStarted = true;
                currentDone = currentEvent.StartEvent(this);
            }
            else if (!currentDone)
            {
                currentDone = currentEvent.ProgressEvent(this);
            }
            if (!currentDone)
            {
                return;
            }
            currentEvent.EndEvent(this);
            if (currentEvent.status != BattleEventStatus.Completed)
            {
                return;
            }
            EventStateLog eventStateLog = currentEvent.ConvertToEventStateLog();
            if (eventStateLog != null)
            {
                battleState.LogTurnEvent(eventStateLog);
            }
            currentEvent = null;
        }
    }

    /// <summary>
    /// Ends the battle once, with the other side as the winner: play stops and the end is queued.
    /// </summary>
    public void InitiateEndGame(PlayerState loser)
    {
        if (isEnded)
        {
            return;
        }
        isEnded = true;
        battleState.isEnded = true;
        battleState.status = BattleStatus.End;
        battleState.board.isEnded = true;
        battleState.player1.inputController.SetActive(false);
        battleState.player2.inputController.SetActive(false);
        winnerPlayerIndex = loser == battleState.player1 ? battleState.player2.playerIndex : battleState.player1.playerIndex;
        BattleEventHelper.EnqueueEvent(new BattleEndGameEvent());
    }

    public void EndGame()
    {
        battleResult = battleState.ConvertToStateData();
        battleResult.winnerPlayerIndex = winnerPlayerIndex;
        uiController.DisplayResult(winnerPlayerIndex);
        AccountWalletObj wallet = AxieSessionHelper.GetAccountWallet();
        if (AxieSessionHelper.GetBattleType() == BattleType.BossRaid && AxieSessionHelper.GetBossRaidContext() != null)
        {
            EndBossRaidAttack(wallet);
            return;
        }
        BattleResultRequest request = new BattleResultRequest();
        request.data = new BattleResultRequestData(wallet != null ? wallet.id : null, AxieSessionHelper.GetSelectedStageNo(), battleResult);
        APIHelper.SubmitBattleResult(request, () =>
        {
            BattleResultResponse response = APIHelper.instance.submitBattleResultResponse;
            if (response == null || response.resultCode != "0")
            {
                uiController.resultText.text += "\n" + (response != null ? response.resultMessage : "The result could not be sent.");
            }
        });
    }

    /// <summary>
    /// Sends the damage dealt to the raid's boss in this battle.
    /// </summary>
    private void EndBossRaidAttack(AccountWalletObj wallet)
    {
        BossRaidEndAttackRequest request = new BossRaidEndAttackRequest();
        request.data = new BossRaidRequestData(wallet != null ? wallet.id : null, AxieSessionHelper.GetBossRaidContext().id);
        request.data.damage = battleState.bossRaidStartingHealth - battleState.player2.currentHealth;
        IBossRaidApi bossRaidApi = APIHelper.GetInstance();
        bossRaidApi.End(request, () =>
        {
            BossRaidEndAttackResponse response = bossRaidApi.EndResponse;
            if (response == null || response.resultCode != "0")
            {
                uiController.resultText.text += "\n" + (response != null ? response.resultMessage : "The result could not be sent.");
            }
        });
    }

    /// <summary>
    /// One slot per creature id of the team, with the primal core, meta crystal and mana core of
    /// that slot; an id the account does not hold leaves the slot empty.
    /// </summary>
    private List<AxieState> CreateTeamAxies()
    {
        List<string> axieIds = AxieSessionHelper.GetCurrentEditTeamAxieIds();
        List<string> primalCoreIds = AxieSessionHelper.GetCurrentEditTeamPrimalCoreIds();
        List<string> metaIds = AxieSessionHelper.GetCurrentEditTeamMetaIds();
        List<string> manaCoreIds = AxieSessionHelper.GetCurrentEditTeamManaCoreIds();
        List<TeamObj> teams = AxieSessionHelper.instance.teamList;
        if (axieIds.Count == 0 && teams.Count > 0 && teams[0] != null)
        {
            axieIds = teams[0].axieIds ?? new List<string>();
            primalCoreIds = teams[0].primalCoreIds ?? new List<string>();
            metaIds = teams[0].metaIds ?? new List<string>();
            manaCoreIds = teams[0].manaCoreIds ?? new List<string>();
        }

        List<AxieState> axieStates = new List<AxieState>();
        for (int i = 0; i < axieIds.Count; i++)
        {
            Axie owned = AxieSessionHelper.GetAxieList().Find(a => a != null && a.id == axieIds[i]);
            AxieState axieState = new AxieState { axieIndex = i, hasAxie = owned != null };
            if (owned != null)
            {
                string primalCoreId = SlotId(primalCoreIds, i), metaId = SlotId(metaIds, i), manaCoreId = SlotId(manaCoreIds, i);
                axieState.axie = CopyForBattle(owned);
                axieState.axie.primalCore = new AxiePrimalCore { primalCoreObj = AxieSessionHelper.GetPrimalCoreList().Find(core => core.accountItemObj.id == primalCoreId) };
                axieState.meta = AxieSessionHelper.GetMetaList().Find(meta => meta.accountItemObj.id == metaId);
                axieState.manaCore = AxieSessionHelper.GetManaCoreList().Find(core => core.accountItemObj.id == manaCoreId);
            }
            axieStates.Add(axieState);
        }
        return axieStates;
    }

    private static List<AxieState> CreateStageAxies(AxieStage stage)
    {
        List<AxieState> axieStates = new List<AxieState>();
        if (stage != null && stage.enemies != null)
        {
            foreach (AxieStageEnemy enemy in stage.enemies)
            {
                Axie monster = CopyForBattle(enemy.axie);
                monster.isMonster = true;
                axieStates.Add(new AxieState { axie = monster, axieIndex = axieStates.Count, hasAxie = true, config = enemy.config });
            }
        }
        return axieStates;
    }

    /// <summary>
    /// A copy with parts of its own, so that the battle's cooldowns stay in the battle.
    /// </summary>
    private static Axie CopyForBattle(Axie source)
    {
        Axie axie = source.Clone();
        axie.parts = Array.ConvertAll(source.parts ?? new Part[0], part => new Part
        {
            id = part.id,
            type = part.type,
            level = part.level,
            evoLevel = part.evoLevel,
            morphPartId = part.morphPartId,
            partBase = part.partBase ?? AxieDatabaseHelper.GetPartBase(part.id)
        });
        return axie;
    }

    private static string SlotId(List<string> ids, int index)
    {
        return index < ids.Count ? ids[index] : null;
    }
}
