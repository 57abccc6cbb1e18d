/*
 * How long battle events take to play. Fast mode halves both durations; the events copy them when
 * they are built, so a change applies to the events built after it.
 */
public static class TimerConstants
{
    private const float ShortDuration = 0.3f;
    private const float MediumDuration = 0.6f;

    public static float SHORT_BATTLE_EVENT_DURATION = ShortDuration;
    public static float MEDIUM_BATTLE_EVENT_DURATION = MediumDuration;

    public static void UpdateSpeed(bool fast)
    {
        float factor = fast ? 0.5f : 1f;
        SHORT_BATTLE_EVENT_DURATION = ShortDuration * factor;
        MEDIUM_BATTLE_EVENT_DURATION = MediumDuration * factor;
    }
}
