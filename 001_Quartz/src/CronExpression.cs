namespace Quartz;

/// <summary>
/// A cron expression in the form with seconds: "second minute hour day-of-month month day-of-week [year]".
/// </summary>
/// <remarks>
/// Each field takes <c>*</c>, a value, a range <c>a-b</c>, a list <c>a,b</c> and a step <c>a/n</c> or <c>*/n</c>;
/// months also take JAN-DEC and days of the week SUN-SAT (1 is Sunday). One of day-of-month and day-of-week
/// is <c>?</c> (no specific value) unless both are <c>*</c>: "0 15 10 * * ?" is every day at 10:15,
/// "0 0/5 * * * ?" every five minutes.
/// </remarks>
public class CronExpression
{
    private const int MaxYear = 2199;

    private static readonly string[] MonthNames = ["JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC"];
    private static readonly string[] DayNames = ["SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT"];

    private readonly HashSet<int> seconds;
    private readonly HashSet<int> minutes;
    private readonly HashSet<int> hours;
    private readonly HashSet<int> daysOfMonth;
    private readonly HashSet<int> months;
    private readonly HashSet<int> daysOfWeek;
    private readonly HashSet<int> years;

    /// <exception cref="FormatException">The expression is malformed.</exception>
    public CronExpression(string cronExpression)
    {
        CronExpressionString = cronExpression;

        var fields = cronExpression.ToUpperInvariant().Split((char[]?) null, StringSplitOptions.RemoveEmptyEntries);
        if (fields.Length is < 6 or > 7)
        {
            throw new FormatException($"Cron expression '{cronExpression}' must have 6 or 7 fields.");
        }

        seconds = ParseField(fields[0], 0, 59, null);
        minutes = ParseField(fields[1], 0, 59, null);
        hours = ParseField(fields[2], 0, 23, null);
        months = ParseField(fields[4], 1, 12, MonthNames);
        years = fields.Length == 7 ? ParseField(fields[6], 1970, MaxYear, null) : ParseField("*", 1970, MaxYear, null);

        var dayOfMonth = fields[3];
        var dayOfWeek = fields[5];
        if (dayOfMonth == "?" && dayOfWeek == "?")
        {
            throw new FormatException("'?' can be given for day-of-month or day-of-week, not both.");
        }
        if (dayOfMonth is not ("?" or "*") && dayOfWeek is not ("?" or "*"))
        {
            throw new FormatException("Specifying both a day-of-month and a day-of-week is not supported; use '?' for one.");
        }
        daysOfMonth = ParseField(dayOfMonth == "?" ? "*" : dayOfMonth, 1, 31, null);
        daysOfWeek = ParseField(dayOfWeek == "?" ? "*" : dayOfWeek, 1, 7, DayNames);
    }

    public string CronExpressionString { get; }

    /// <summary>
    /// The zone the fields are read in; the machine's local zone unless set.
    /// </summary>
    public TimeZoneInfo TimeZone { get; set; } = TimeZoneInfo.Local;

    /// <summary>
    /// The first time after the given one that the expression matches, to the second; null when there is none.
    /// </summary>
    public DateTimeOffset? GetNextValidTimeAfter(DateTimeOffset afterTime)
    {
        var local = TimeZoneInfo.ConvertTime(afterTime, TimeZone).DateTime;
        var t = new DateTime(local.Ticks - local.Ticks % TimeSpan.TicksPerSecond).AddSeconds(1);

        while (t.Year <= MaxYear)
        {
            if (!years.Contains(t.Year))
            {
                t = new DateTime(t.Year + 1, 1, 1);
            }
            else if (!months.Contains(t.Month))
            {
                t = new DateTime(t.Year, t.Month, 1).AddMonths(1);
            }
            else if (!daysOfMonth.Contains(t.Day) || !daysOfWeek.Contains((int) t.DayOfWeek + 1))
            {
                t = t.Date.AddDays(1);
            }
            else if (!hours.Contains(t.Hour))
            {
                t = t.Date.AddHours(t.Hour + 1);
            }
            else if (!minutes.Contains(t.Minute))
            {
                t = t.Date.AddHours(t.Hour).AddMinutes(t.Minute + 1);
            }
            else if (!seconds.Contains(t.Second) || TimeZone.IsInvalidTime(t))
            {
                // A wall-clock time skipped by a daylight-saving change does not exist, so it never fires.
                t = t.AddSeconds(1);
            }
            else
            {
                return new DateTimeOffset(t, TimeZone.GetUtcOffset(t));
            }
        }

        return null;
    }

    /// <summary>
    /// Whether the expression matches the given time, to the second.
    /// </summary>
    public bool IsSatisfiedBy(DateTimeOffset time)
    {
        var second = time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond));
        return GetNextValidTimeAfter(second.AddSeconds(-1)) == second;
    }

    public override string ToString() => CronExpressionString;

    private static HashSet<int> ParseField(string field, int min, int max, string[]? names)
    {
        var values = new HashSet<int>();
        foreach (var part in field.Split(','))
        {
            var slash = part.IndexOf('/');
            var range = slash < 0 ? part : part[..slash];
            var step = 1;
            if (slash >= 0 && (!int.TryParse(part[(slash + 1)..], out step) || step <= 0 || step > max))
            {
                throw new FormatException($"Bad step in '{part}'.");
            }

            int from, to;
            if (range == "*")
            {
                (from, to) = (min, max);
            }
            else if (range.IndexOf('-') is var dash and > 0)
            {
                from = ParseValue(range[..dash], min, max, names);
                to = ParseValue(range[(dash + 1)..], min, max, names);
            }
            else
            {
                from = ParseValue(range, min, max, names);
                // "10/5" runs from 10 to the end of the field.
                to = slash >= 0 ? max : from;
            }

            // A range that wraps, such as FRI-MON or 22-2, runs past the end of the field and on from its start.
            var count = (to >= from ? to - from : to - from + max - min + 1) + 1;
            for (var i = 0; i < count; i += step)
            {
                values.Add(min + (from - min + i) % (max - min + 1));
            }
        }

        return values;
    }

    private static int ParseValue(string text, int min, int max, string[]? names)
    {
        var index = names is null ? -1 : Array.IndexOf(names, text);
        if (index >= 0)
        {
            return index + min;
        }
        if (!int.TryParse(text, out var value) || value < min || value > max)
        {
            throw new FormatException($"'{text}' is not a value from {min} to {max}.");
        }
        return value;
    }
}
