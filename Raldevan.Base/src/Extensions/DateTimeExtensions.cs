using System;
using System.Globalization;

namespace Raldevan.Base.Extensions;

/// <summary>
/// Date and duration texts used in logs, analytics and the logged-in window.
/// </summary>
public static class DateTimeExtensions
{
    public static string FormattedStringFromSeconds(double seconds)
    {
        var span = TimeSpan.FromSeconds(seconds);
        return $"{span.Days} days, {span.Hours} hours, {span.Minutes} minutes, {span.Seconds} seconds, {span.Milliseconds} ms";
    }

    public static string FormattedDateTime(this DateTime dateTime)
    {
        return dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
    }

    public static string NowToLoggedString()
    {
        return DateTime.UtcNow.FormattedDateTime();
    }

    /// <summary>
    /// The English ordinal ending of the day number: st, nd, rd or th (11th to 13th included).
    /// </summary>
    public static string DaySuffix(this DateTime dateTime)
    {
        var day = dateTime.Day;
        if (day is >= 11 and <= 13)
        {
            return "th";
        }

        return (day % 10) switch
        {
            1 => "st",
            2 => "nd",
            3 => "rd",
            _ => "th"
        };
    }
}
