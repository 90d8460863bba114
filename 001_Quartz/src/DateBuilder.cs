namespace Quartz;

/// <summary>
/// Units of time for <see cref="DateBuilder"/>.
/// </summary>
public enum IntervalUnit
{
    Millisecond,
    Second,
    Minute,
    Hour,
    Day,
    Week,
    Month,
    Year
}

/// <summary>
/// Helpers for the times triggers start at.
/// </summary>
public static class DateBuilder
{
    /// <summary>
    /// The time the given interval from now.
    /// </summary>
    public static DateTimeOffset FutureDate(int interval, IntervalUnit unit)
    {
        var now = DateTimeOffset.Now;
        return unit switch
        {
            IntervalUnit.Millisecond => now.AddMilliseconds(interval),
            IntervalUnit.Second => now.AddSeconds(interval),
            IntervalUnit.Minute => now.AddMinutes(interval),
            IntervalUnit.Hour => now.AddHours(interval),
            IntervalUnit.Day => now.AddDays(interval),
            IntervalUnit.Week => now.AddDays(7 * interval),
            IntervalUnit.Month => now.AddMonths(interval),
            _ => now.AddYears(interval)
        };
    }
}
