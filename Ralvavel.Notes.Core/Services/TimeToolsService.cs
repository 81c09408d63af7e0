/*
 * Parses date-time text, converts between instants and Julian day numbers, converts dates between
 * Gregorian and several System.Globalization calendars chosen by name, and formats time spans.
 * ResolveCalendar accepts only the names listed in AvailableCalendars, so the two must change
 * together. Bad input surfaces as InvalidOperationException with a user-facing message.
 */
using System.Globalization;

namespace Ralvavel.Notes.Core.Services;

public sealed class TimeToolsService
{
    public IReadOnlyList<string> AvailableCalendars { get; } =
    [
        "Gregorian",
        "Julian",
        "Hebrew",
        "Hijri",
        "Persian",
        "Japanese",
        "Korean",
        "Taiwan",
        "Thai Buddhist",
        "Um Al Qura"
    ];

    /// <summary>
    /// Tries the current culture first and the invariant culture second, and assumeUtc sets the
    /// offset for text that has none. Blank or unparseable text throws.
    /// </summary>
    public DateTimeOffset ParseDateTime(string value, bool assumeUtc = false)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new InvalidOperationException("Enter a date and time value first.");
        }

        if (DateTimeOffset.TryParse(value, CultureInfo.CurrentCulture, assumeUtc
                ? DateTimeStyles.AssumeUniversal
                : DateTimeStyles.AssumeLocal, out var parsed)
            || DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, assumeUtc
                ? DateTimeStyles.AssumeUniversal
                : DateTimeStyles.AssumeLocal, out parsed))
        {
            return parsed;
        }

        throw new InvalidOperationException("The date and time could not be parsed. Try something like 2026-03-29 14:30:00.");
    }

    /// <summary>
    /// Converts to UTC and applies the standard Julian day formula, treating January and February
    /// as months 13 and 14 of the previous year, with b as the Gregorian century correction.
    /// Example: 2000-01-01 12:00 UTC gives year 1999, month 13, day 1.5 and b = -13, so 2452653 +
    /// 428 + 1.5 - 13 - 1524.5 = 2451545.
    /// </summary>
    public double ToJulianDay(DateTimeOffset dateTime)
    {
        var utc = dateTime.ToUniversalTime();
        var year = utc.Year;
        var month = utc.Month;
        var day = utc.Day + (utc.TimeOfDay.TotalSeconds / 86400d);

        if (month <= 2)
        {
            year--;
            month += 12;
        }

        var a = year / 100;
        var b = 2 - a + (a / 4);

        return Math.Floor(365.25 * (year + 4716))
               + Math.Floor(30.6001 * (month + 1))
               + day
               + b
               - 1524.5;
    }

    public DateTimeOffset FromJulianDay(double julianDay)
    {
        if (double.IsNaN(julianDay) || double.IsInfinity(julianDay))
        {
            throw new InvalidOperationException("Julian day must be a real number.");
        }

        // Julian days begin at noon, so adding 0.5 aligns z with the civil date and leaves f as
        // the fraction of that day.
        var z = Math.Floor(julianDay + 0.5);
        var f = julianDay + 0.5 - z;
        // ToJulianDay counts on the proleptic Gregorian calendar, as DateTime does, so the
        // Gregorian leap-year correction applies to every day number, before 1582 too.
        var alpha = Math.Floor((z - 1867216.25) / 36524.25);
        var a = z + 1 + alpha - Math.Floor(alpha / 4);

        var b = a + 1524;
        var c = Math.Floor((b - 122.1) / 365.25);
        var d = Math.Floor(365.25 * c);
        var e = Math.Floor((b - d) / 30.6001);

        var day = b - d - Math.Floor(30.6001 * e) + f;
        // Values of e from 4 to 13 map to March through December and 14 or 15 to January or
        // February, which belong to the following year and so use a different year offset.
        var month = e < 14
            ? e - 1
            : e - 13;
        var year = month > 2
            ? c - 4716
            : c - 4715;

        var dayInteger = (int)Math.Floor(day);
        var dayFraction = day - dayInteger;
        // The day fraction is rounded to whole seconds and added after construction, so rounding
        // up to 86400 rolls into the next day instead of failing.
        var seconds = (int)Math.Round(dayFraction * 86400d);
        var dateTime = new DateTime((int)year, (int)month, dayInteger, 0, 0, 0, DateTimeKind.Utc)
            .AddSeconds(seconds);

        return new DateTimeOffset(dateTime);
    }

    /// <summary>
    /// Reads the date through the chosen calendar and formats it as name: yyyy-MM-dd; a date the
    /// calendar cannot represent becomes an InvalidOperationException.
    /// </summary>
    public string ConvertGregorianToCalendar(DateTime date, string calendarName)
    {
        var calendar = ResolveCalendar(calendarName);
        try
        {
            var year = calendar.GetYear(date);
            var month = calendar.GetMonth(date);
            var day = calendar.GetDayOfMonth(date);
            return $"{calendarName}: {year:D4}-{month:D2}-{day:D2}";
        }
        catch (ArgumentOutOfRangeException)
        {
            throw new InvalidOperationException($"{date:yyyy-MM-dd} is outside the {calendarName} calendar.");
        }
    }

    public DateTime ConvertCalendarToGregorian(string calendarName, int year, int month, int day)
    {
        var calendar = ResolveCalendar(calendarName);
        try
        {
            // Uses the first era the calendar lists, or 0 when it lists none.
            return calendar.ToDateTime(year, month, day, 0, 0, 0, 0, GetEra(calendar));
        }
        catch (ArgumentOutOfRangeException)
        {
            throw new InvalidOperationException($"{calendarName} date {year:D4}-{month:D2}-{day:D2} is not valid.");
        }
    }

    /// <summary>
    /// Drops the sign, then shows the span as total days, hours, minutes and seconds with up to
    /// four decimals in the current culture; 90 minutes gives 0.0625 days, 1.5 hours, 90 minutes
    /// and 5400 seconds.
    /// </summary>
    public string FormatDuration(TimeSpan difference)
    {
        var absolute = difference.Duration();
        return $"{absolute.TotalDays:0.####} days | {absolute.TotalHours:0.####} hours | {absolute.TotalMinutes:0.####} minutes | {absolute.TotalSeconds:0.####} seconds";
    }

    /// <summary>
    /// Matches the trimmed name case-sensitively and builds a new calendar on each call.
    /// </summary>
    private static Calendar ResolveCalendar(string calendarName)
    {
        return calendarName.Trim() switch
        {
            "Gregorian" => new GregorianCalendar(),
            "Julian" => new JulianCalendar(),
            "Hebrew" => new HebrewCalendar(),
            "Hijri" => new HijriCalendar(),
            "Persian" => new PersianCalendar(),
            "Japanese" => new JapaneseCalendar(),
            "Korean" => new KoreanCalendar(),
            "Taiwan" => new TaiwanCalendar(),
            "Thai Buddhist" => new ThaiBuddhistCalendar(),
            "Um Al Qura" => new UmAlQuraCalendar(),
            _ => throw new InvalidOperationException("Choose a supported calendar first.")
        };
    }

    private static int GetEra(Calendar calendar)
    {
        var eras = calendar.Eras;
        return eras.Length == 0 ? 0 : eras[0];
    }
}
