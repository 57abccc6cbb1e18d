/*
 * Holds the live state of one battle as a Unity component: both players, the board, the
 * speed-ordered turn sequence, round and turn counters, the damage modifier and the per-turn logs.
 * InitializeBattle must run first, then NextAxie moves play one turn at a time. Each time the turn
 * index wraps past the end of the sequence, NextRound raises the damage modifier, adds power block
 * modifiers and applies the active modes. Skill casts go through InitiateSkillCast and
 * EndSkillCast, gated by isAnimating. LogStartTurn and LogEndTurn bracket every turn in
 * currentTurnState, and ConvertToStateData exports everything as a BattleStateHeader.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleState : MonoBehaviour
{
    public BattleStatus status;
    public PlayerState currentPlayer;
    public PlayerState targetPlayer;
    public AxieState currentAxie;
    public List<AxieState> turnSequence;
    public BoardState board;
    public PlayerState player1;
    public PlayerState player2;
    /// <summary>
    /// Set by InitiateSkillCast and cleared by EndSkillCast and NextAxie; while true, further skill
    /// casts are ignored.
    /// </summary>
    public bool isAnimating = false;
    public int roundCount = 0;
    public int turnCount = 0;
    /// <summary>
    /// Index into turnSequence of the entry that is acting now, not an axie id.
    /// </summary>
    public int turnSequenceIndex = 0;
    public int bossRaidStartingHealth = 0;
    /// <summary>
    /// Per-turn combo total, zeroed at the start of every turn in NextAxie.
    /// </summary>
    public int comboCounter = 0;
    public bool isEnded = false;
    public string type = "WildHunt";
    /// <summary>
    /// Recomputed each round as base plus per-turn step times (round - 1); with the defaults, round
    /// 3 gives 1.0 + 0.25 * 2 = 1.5.
    /// </summary>
    public float damageModifier = 1.0f;
    public float baseDamageModifier = 1.0f;
    public float damageModifierPerTurn = 0.25f;
    /// <summary>
    /// With these defaults, power block modifiers grow by 5 in each of rounds 1 through 20 and then
    /// stop.
    /// </summary>
    public int powerBlockModifierPerTurn = 5;
    public int maxPowerBlockModifierTurns = 20;
    /// <summary>
    /// Null between LogEndTurn and the next LogStartTurn; turn events are only recorded while it is
    /// set.
    /// </summary>
    public TurnStateLog currentTurnState;
    public List<TurnStateLog> turnStateLogs;
    public List<ModeBaseObj> gameModes;

    /// <summary>
    /// Board and both players receive the same list reference as this component.
    /// </summary>
    public void SetGameModes(List<ModeBaseObj> gameModes){
        this.gameModes = gameModes;
        board.SetGameModes(gameModes);
        player1.SetGameModes(gameModes);
        player2.SetGameModes(gameModes);
    }

    /// <summary>
    /// Adds every occupied slot of both teams, with each axie repeated once per configured turn,
    /// then orders the list by finalSpeed, fastest first.
    /// </summary>
    public void InitializeTurnSequence(){
        turnSequence = new List<AxieState>();
        for(int i=0; i < player1.axies.Count; i++){
            AxieState axieState = player1.axies[i];
            if(axieState.hasAxie){
                AddConfiguredTurns(axieState);
            }
        }
        for(int i=0; i < player2.axies.Count; i++){
            AxieState axieState = player2.axies[i];
            if(axieState.hasAxie){
                AddConfiguredTurns(axieState);
            }
        }
        // Equal speeds fall back to the numeric axie id, ascending: at speed 50, ids "7" and "12"
        // put "7" first. List.Sort is not stable, so entries that tie on both keys, such as
        // repeats of one axie, may land in any order among themselves.
        turnSequence.Sort((x,y) => {
            int result = y.finalSpeed.CompareTo(x.finalSpeed);
            if(result == 0){
                int a, b;
                // Ids that do not parse as integers rank as 1.
                if(!int.TryParse(x.axie.id, out a)){
                    a = 1;
                }
                if(!int.TryParse(y.axie.id, out b)){
                    b = 1;
                }
                return a.CompareTo(b);
            }
            else{
                return result;
            }
        });
    }

    private void AddConfiguredTurns(AxieState axieState){
        // Uses at least one turn, so turns of 0 or a missing axie still give one entry, and turns
        // of 3 gives three. This local count is separate from the turnCount field.
        int turnCount = axieState != null && axieState.axie != null ? Mathf.Max(1, axieState.axie.turns) : 1;
        for(int turnIndex = 0; turnIndex < turnCount; turnIndex++){
            // The same AxieState reference is added each time, so repeats share all state.
            turnSequence.Add(axieState);
        }
    }

    public void ResetComboCounter(){
        comboCounter = 0;
    }

    /// <summary>
    /// Needs currentPlayer to be set. The player's best streak rises whenever this turn's running
    /// total passes it.
    /// </summary>
    public void AddCombo(int comboCount){
        comboCounter += comboCount;
        if(currentPlayer.playerComboStreak < comboCounter){
            currentPlayer.playerComboStreak = comboCounter;
        }
    }

    public void NextRound(){
        roundCount++;
        // roundCount is 0 during the first pass of the sequence, so the first call here sets round
        // 1 and the damage modifier equals its base.
        damageModifier = baseDamageModifier + (damageModifierPerTurn * (roundCount-1));
        if(roundCount <= maxPowerBlockModifierTurns){
            board.AddPowerBlockModifiers(powerBlockModifierPerTurn);
        }
        // execute next round effects
        ExecuteNextRoundEffects();
    }

    /// <summary>
    /// Checks the modes in a fixed order: Nullshield, Bloodmoon, ManaVoid, ManaSwap. Each mode's
    /// factor is applied to both players alike.
    /// </summary>
    public void ExecuteNextRoundEffects(){
        if(ModeHelper.HasMode(gameModes, ModeType.Nullshield)){
            float percentReduction = ModeHelper.GetModeFactor(gameModes, ModeType.Nullshield);
            player1.RemoveShield(percentReduction);
            player2.RemoveShield(percentReduction);
        }
        if(ModeHelper.HasMode(gameModes, ModeType.Bloodmoon)){
            float modeModifierPerRound = ModeHelper.GetModeFactor(gameModes, ModeType.Bloodmoon);
            // A per-round factor of 0.05 in round 5 gives 1 - 0.05 * 4 = 0.8.
            float maxHealthModifier = 1- (modeModifierPerRound * (roundCount-1));
            player1.SetMaxHealthFactor(maxHealthModifier);
            player2.SetMaxHealthFactor(maxHealthModifier);
        }
        if(ModeHelper.HasMode(gameModes, ModeType.ManaVoid)){
            float percentReduction = ModeHelper.GetModeFactor(gameModes, ModeType.ManaVoid);
            player1.ManaVoid(percentReduction);
            player2.ManaVoid(percentReduction);
        }
        if(ModeHelper.HasMode(gameModes, ModeType.ManaSwap)){
            // Both players' first three resources are captured before either swap, so player2's
            // call still sees player1's values from before the swap. Each player gets the
            // opponent's snapshot first and its own second.
            BoardModifier resources1 = new BoardModifier(player1.resources[0],player1.resources[1],player1.resources[2]);
            BoardModifier resources2 = new BoardModifier(player2.resources[0],player2.resources[1],player2.resources[2]);
            player1.ManaSwap(resources2, resources1);
            player2.ManaSwap(resources1, resources2);
        }
    }

    /// <summary>
    /// Order matters. Each team's axies are set up with the opposing player's passive debuffs
    /// before the turn sequence is built from their speeds. Shields, modes and mana core start
    /// effects come next. Boss raid health is applied a second time after those steps, so whatever
    /// they did to player2's max and current health is overwritten by the shared raid values. Gem
    /// stats restart as five zeros.
    /// </summary>
    public void InitializeBattle(AxieBattleUIController uiController){
        currentTurnState = null;
        turnStateLogs = new List<TurnStateLog>();
        player1.playerIndex=1;
        player2.playerIndex=2;
        player1.ResetBurn();
        player2.ResetBurn();
        uiController.SyncBurnStatus();
        player1.InitializeAxies(player2.GetPassiveEnemyDebuffModifiers());
        player2.InitializeAxies(player1.GetPassiveEnemyDebuffModifiers());
        ApplyBossRaidRuntimeHealth();
        board.SetupBoardModifiers();
        InitializeTurnSequence();
        uiController.InitializeTurnDisplay(turnSequence);
        InitializeShield();
        InitializeGameModes();
        player1.ApplyManaCoreStartEffects();
        player2.ApplyManaCoreStartEffects();
        ApplyBossRaidRuntimeHealth();
        board.gemStats = new int[5];
        uiController.SyncDamageModifier();
        uiController.InitializeBossDamageCounter();
    }

    /// <summary>
    /// Does nothing outside boss raids. When the shared raid data is invalid, it only logs an error
    /// and the battle goes on.
    /// </summary>
    private void ApplyBossRaidRuntimeHealth() {
        if (AxieSessionHelper.GetBattleType() != BattleType.BossRaid) {
            return;
        }

        if (!ApplyBossRaidRuntimeHealth(AxieSessionHelper.GetBossRaidContext())) {
            Debug.LogError("Boss Raid battle cannot initialize without valid shared raid HP.");
        }
    }

    /// <summary>
    /// Returns false and leaves player2 unchanged when either argument is null or max HP is 0 or
    /// less.
    /// </summary>
    public bool ApplyBossRaidRuntimeHealth(BossRaidData raidData) {
        if (player2 == null || raidData == null) {
            return false;
        }

        int totalHp = raidData.GetMaxHp();
        if (totalHp <= 0) {
            return false;
        }

        // Remaining HP is held within the raid total: with a total of 10000, 12000 becomes 10000
        // and -5 becomes 0.
        int remainingHp = Mathf.Clamp(raidData.GetRemainingHp(), 0, totalHp);
        bossRaidStartingHealth = remainingHp;
        player2.originalMaxHealth = totalHp;
        player2.maxHealth = totalHp;
        player2.currentHealth = remainingHp;
        return true;
    }

    public void InitializeGameModes(){
        if(ModeHelper.HasMode(gameModes, ModeType.Headstrong)){
            // The mode factor is cut to an int and granted equally to the first three gem types,
            // with none of the fourth.
            int gemAmount = (int)ModeHelper.GetModeFactor(gameModes, ModeType.Headstrong);
            BoardModifier gemModifier = new BoardModifier();
            gemModifier.gemModifiers = new int[4] {gemAmount,gemAmount,gemAmount,0};
            player1.GainResources(gemModifier, false);
            player2.GainResources(gemModifier, false);
        }
        if(ModeHelper.HasMode(gameModes, ModeType.Weakstart)){
            float percentAmount = ModeHelper.GetModeFactor(gameModes, ModeType.Weakstart);
            player1.SetCurrentHealth(percentAmount);
            player2.SetCurrentHealth(percentAmount);
        }
    }

    /// <summary>
    /// Sums the shieldAmount reported by each AxieState on a team and grants the total only when it
    /// is positive.
    /// </summary>
    public void InitializeShield(){
        int player1Shield = 0;
        int player2Shield = 0;
        // get shield from unit
        foreach(AxieState axieState in player1.axies){
            BattleActionResult shieldResult = axieState.CalculateShieldEffect();
            player1Shield += shieldResult.shieldAmount;
        }
        foreach(AxieState axieState in player2.axies){
            BattleActionResult shieldResult = axieState.CalculateShieldEffect();
            player2Shield += shieldResult.shieldAmount;
        }
        if(player1Shield > 0){
            player1.GainShield(player1Shield);
        }
        if(player2Shield > 0){
            player2.GainShield(player2Shield);
        }
    }

    public int NextTurnIndex(){
        turnCount++;
        turnSequenceIndex++;
        // With six entries, index 5 steps to 6, wraps to 0 and starts a new round. turnCount
        // itself never resets.
        if(turnSequenceIndex >= turnSequence.Count){
            turnSequenceIndex=0;
            NextRound();
        }
        return turnSequenceIndex;
    }

    public void NextAxie(AxieBattleUIController uiController){
        isAnimating = false;
        // Closes the previous turn's log before the index moves.
        LogEndTurn();
        // currentPlayer is null only before the first turn, so the first turn stays at index 0
        // without counting a turn.
        if(currentPlayer!=null){
            NextTurnIndex();
        }
        uiController.SetCurrentTurnIndicator(turnSequenceIndex);
        uiController.SyncDamageModifier();

        currentAxie = turnSequence[turnSequenceIndex];
        currentPlayer = currentAxie.playerState;
        targetPlayer = currentPlayer == player1? player2: player1;
        uiController.SetAxieTurnIndicator(currentAxie);

        // Both sides lose input while skill state is reset for both players; only the active side
        // may get it back below.
        targetPlayer.inputController.SetActive(false);
        currentPlayer.inputController.SetActive(false);
        player1.ResetSkill();
        player2.ResetSkill();
        player1.ResetSkillCastCount();
        player2.ResetSkillCastCount();
        player1.RefreshSkillReady();
        player2.RefreshSkillReady();

        ResetComboCounter();

        ///Log
        LogStartTurn();

        // ResolveTick runs only when the current player is burning. Input comes back only when the
        // player is not burning or ResolveTick returns false.
        if(!currentPlayer.IsBurning || !BurnEvent.ResolveTick(currentPlayer.battleController, targetPlayer, currentPlayer)){
            currentPlayer.inputController.SetActive(true);   
        }
    }

    /// <summary>
    /// Combines both players' passive board modifiers into a new modifier.
    /// </summary>
    public BoardModifier GetPassiveBoardModifiers(){
        BoardModifier boardModifier = new BoardModifier();
        boardModifier.MergeModifier(player1.GetPassiveBoardModifiers());
        boardModifier.MergeModifier(player2.GetPassiveBoardModifiers());
        return boardModifier;
    }

    public void InitiateSkillCast(AxieState axieState){
        // Ignored while an animation runs, while the board refuses input, or when the axie is not
        // the one whose turn it is.
        if(isAnimating || !board.CanAcceptInput || axieState != currentAxie){
            return;
        }
        // Readiness is checked again against the current player's resources. A cast that fails the
        // check only gives input back through EndSkillCast.
        axieState.CheckSkillReady(currentPlayer.resources);
        if(!axieState.skillReady){
            EndSkillCast();
            return;   
        }
        player2.inputController.SetActive(false);
        player1.inputController.SetActive(false);
        isAnimating = true;
        currentPlayer.playerUseSkill++;
        // consume skill resources
        BattleEventHelper.EnqueueEvent(new ConsumeResourcesEvent(axieState.realTimeSkillRequirement));
        // skill cast
        currentPlayer.InitiateSkillCast(axieState);
    }

    /// <summary>
    /// Gives input back to the acting player only and clears the animation lock.
    /// </summary>
    public void EndSkillCast(){
        currentPlayer.inputController.SetActive(true);
        targetPlayer.inputController.SetActive(false);
        isAnimating = false;
    }

    public void LogStartTurn(){
        currentTurnState = new TurnStateLog();
        currentTurnState.turnCount = turnCount;
        currentTurnState.roundCount = roundCount;
        currentTurnState.playerTurn = currentPlayer.playerIndex;
        currentTurnState.axieTurn = turnSequenceIndex;
        // Each summary is [health, shield, resource 0, resource 1, resource 2], and the end
        // summary uses the same layout.
        currentTurnState.player1StartSummary = new int[] {
            player1.currentHealth,
            player1.currentShield,
            player1.resources[0],
            player1.resources[1],
            player1.resources[2]};
        currentTurnState.player2StartSummary = new int[] {
            player2.currentHealth,
            player2.currentShield,
            player2.resources[0],
            player2.resources[1],
            player2.resources[2]};
    }
    /// <summary>
    /// Events arriving while no turn is open are dropped. The event list is created on the first
    /// event.
    /// </summary>
    public void LogTurnEvent(EventStateLog eventStateLog){
        if(currentTurnState != null){
            if(currentTurnState.events == null){
                currentTurnState.events = new List<EventStateLog>();
            }
            currentTurnState.events.Add(eventStateLog);
        }
    }
    /// <summary>
    /// Does nothing when no turn is open, so calling it twice never adds a turn to the log twice.
    /// </summary>
    public void LogEndTurn(){
        if(currentTurnState != null){
            currentTurnState.player1EndSummary = new int[] {
                player1.currentHealth,
                player1.currentShield,
                player1.resources[0],
                player1.resources[1],
                player1.resources[2]};
            currentTurnState.player2EndSummary = new int[] {
                player2.currentHealth,
                player2.currentShield,
                player2.resources[0],
                player2.resources[1],
                player2.resources[2]};
            turnStateLogs.Add(currentTurnState);
            currentTurnState = null;
        }
    }


    public BattleStateHeader ConvertToStateData(){
        // An open turn that already holds a Burn event is closed and added, so the export includes
        // it; any other open turn is left out.
        if(currentTurnState?.events?.Exists(battleEvent => battleEvent.eventType == "Burn") == true){
            LogEndTurn();
        }
        BattleStateHeader battleData = new BattleStateHeader();
        battleData.type = type;
        battleData.player1 = player1.ConvertToStateData();
        battleData.player2 = player2.ConvertToStateData();
        battleData.turnSequence = ConvertTurnSequenceToAxieIds();
        battleData.gemStats = board.gemStats;
        BoardModifier boardModifier = board.boardModifier;
        // Copies the first four gem modifier values of the board.
        battleData.gemProbability = new int[] {
            boardModifier.gemModifiers[0],
            boardModifier.gemModifiers[1],
            boardModifier.gemModifiers[2],
            boardModifier.gemModifiers[3]};
        battleData.turns = turnStateLogs;
        return battleData;
    }

    private string[] ConvertTurnSequenceToAxieIds() {
        if (turnSequence == null || turnSequence.Count == 0) {
            return new string[0];
        }

        string[] axieIds = new string[turnSequence.Count];
        for (int i = 0; i < turnSequence.Count; i++) {
            AxieState state = turnSequence[i];
            // Null entries become empty strings so the array lines up with turnSequence, and axies
            // with extra turns repeat.
            axieIds[i] = state != null && state.axie != null ? state.axie.id : "";
        }

        return axieIds;
    }
    
}
