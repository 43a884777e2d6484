/*
 * Unix timestamps (seconds since 1970-01-01 UTC) to and from DateTime, and a short "time ago" text.
 */
using System;

public static class DateTimeExtention
{
    private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary> The UTC time of the timestamp; the DateTime it is called on is not used. </summary>
    public static DateTime NewDateTimeFromUnixTimestamp(this DateTime self, long unixTimestamp)
    {
        return NewDateTimeFromUnixTimestamp(unixTimestamp);
    }

    public static DateTime NewDateTimeFromUnixTimestamp(long unixTimestamp)
    {
        return epoch.AddSeconds(unixTimestamp);
    }

    public static long toUnixTimestamp(this DateTime self)
    {
        return (long)(self.ToUniversalTime() - epoch).TotalSeconds;
    }

    /// <summary> The two largest units of the time since then, e.g. "3 days 4 hours ago" or "5 minutes 10 seconds ago". </summary>
    public static string timeAgoDualString(this DateTime self)
    {
        TimeSpan ago = DateTime.UtcNow - self.ToUniversalTime();
        if (ago < TimeSpan.Zero) ago = TimeSpan.Zero;
        string text;
        if (ago.TotalDays >= 365) text = unit((int)(ago.TotalDays / 365), "year") + " " + unit((int)(ago.TotalDays % 365 / 30), "month");
        else if (ago.TotalDays >= 30) text = unit((int)(ago.TotalDays / 30), "month") + " " + unit((int)(ago.TotalDays % 30), "day");
        else if (ago.TotalDays >= 1) text = unit(ago.Days, "day") + " " + unit(ago.Hours, "hour");
        else if (ago.TotalHours >= 1) text = unit(ago.Hours, "hour") + " " + unit(ago.Minutes, "minute");
        else text = unit(ago.Minutes, "minute") + " " + unit(ago.Seconds, "second");
        return text + " ago";
    }

    private static string unit(int n, string name)
    {
        return n + " " + name + (n == 1 ? "" : "s");
    }
}
