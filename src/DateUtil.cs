/*
 * Converts between Unix timestamps in seconds and local dates, and formats a remaining time as a
 * short countdown. The conversions are extension methods, so they can be called either as
 * DateUtil.UnixTimeStampToDateTime(ts) or as ts.UnixTimeStampToDateTime().
 */
using System;

public static class DateUtil
{
    /// <summary>
    /// Seconds since 1970-01-01 UTC, the unit of the server's start and end dates.
    /// </summary>
    public static long GetCurrentUnixTimestamp()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>
    /// Returns local time, so the result can be compared with DateTime.Now: 0 gives the local
    /// time of 1970-01-01 00:00 UTC.
    /// </summary>
    public static DateTime UnixTimeStampToDateTime(this long unixTimeStamp)
    {
        return DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp).LocalDateTime;
    }

    /// <summary>
    /// Shows the two largest units: 2 days 5 hours gives "2d 5h", 3 hours 4 minutes "3h 4m",
    /// 7 minutes 9 seconds "7m 9s" and 42 seconds "42s". Fractions of a second are dropped, and a
    /// negative span, for a date already passed, gives "0s".
    /// </summary>
    public static string GetDurationShort(this TimeSpan duration)
    {
        if (duration < TimeSpan.Zero)
        {
            duration = TimeSpan.Zero;
        }

        if (duration.Days > 0)
        {
            return duration.Days + "d " + duration.Hours + "h";
        }
        else if (duration.Hours > 0)
        {
            return duration.Hours + "h " + duration.Minutes + "m";
        }
        else if (duration.Minutes > 0)
        {
            return duration.Minutes + "m " + duration.Seconds + "s";
        }
        else
        {
            return duration.Seconds + "s";
        }
    }
}
