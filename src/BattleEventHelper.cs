/*
 * Puts battle events on the queue of the running battle: at its end, or, for an event that must
 * come next, at its head, so that the last one put there runs first.
 */
using System.Collections.Generic;

public static class BattleEventHelper
{
    private static List<BattleEvent> queue = new List<BattleEvent>();

    public static void SetQueue(List<BattleEvent> eventQueue)
    {
        queue = eventQueue;
    }

    public static void EnqueueEvent(BattleEvent battleEvent)
    {
        queue.Add(battleEvent);
    }

    public static void EnqueueImmediateEvent(BattleEvent battleEvent)
    {
        queue.Insert(0, battleEvent);
    }
}
