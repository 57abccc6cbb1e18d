/*
 * Serializable battle records. BattleStateData is a snapshot of status, current player, both
 * players, turn count, damage modifier and event log. BattleStateHeader is the summary filled by
 * BattleState.ConvertToStateData, and BattleStateLog collects snapshots in order.
 */
using System;
using System.Collections.Generic;


[Serializable]
public class BattleStateData {
    public BattleStatus status;
    public int currPlayerIndex;
    public PlayerStateData player1;
    public PlayerStateData player2;
    public int turnCount;
    public float damageModifier;
    public BattleEventLog battleEventLog;
    public string type;
}

[Serializable]
public class BattleStateHeader {
    public string type;
    public int winnerPlayerIndex;

    /// <summary>
    /// Axie ids in turn order, repeated for extra turns, with an empty string for a missing axie.
    /// </summary>
    public string[] turnSequence;

    public PlayerStateHeader player1;
    public PlayerStateHeader player2;

    public int[] gemStats;           
    public int[] gemProbability;

    public List<TurnStateLog> turns;
}

[Serializable]
public class BattleStateLog {
    public List<BattleStateData> data = new List<BattleStateData>();
    public void Add(BattleStateData battleStateData){
        data.Add(battleStateData);
    }
}
