/*
 * Log of one turn: its count and round, the acting player and the index of the acting creature in
 * the turn order, each player's health, shield and three resources at its start and end, and its
 * events.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TurnStateLog
{
	public int turnCount;
	public int roundCount;
	public int playerTurn;
	public int axieTurn;
	public int[] player1StartSummary;
	public int[] player2StartSummary;
	public int[] player1EndSummary;
	public int[] player2EndSummary;
	public List<EventStateLog> events;
}
