/*
 * Log entry of one battle event: its type (a BattleEventType name), the players it went from and
 * to, and what the source gained and lost and the target lost.
 */
using System;

[Serializable]
public class EventStateLog
{
	public string eventType;
	public int sourcePlayerIndex;
	public int targetPlayerIndex;
	public int[] resultPositiveSource;
	public int[] resultNegativeSource;
	public int[] resultNegativeTarget;
}
