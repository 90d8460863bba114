namespace Quartz.Impl.Calendar;

/// <summary>
/// Excludes the times its cron expression matches (to the second); every other time is included,
/// unless a base calendar excludes it.
/// </summary>
public class CronCalendar : ICalendar
{
    public CronCalendar(ICalendar? baseCalendar, string expression, TimeZoneInfo timeZone)
    {
        CalendarBase = baseCalendar;
        CronExpression = new CronExpression(expression) { TimeZone = timeZone };
    }

    public string? Description { get; set; }

    public ICalendar? CalendarBase { get; set; }

    /// <summary>
    /// The expression whose times are excluded.
    /// </summary>
    public CronExpression CronExpression { get; }

    public TimeZoneInfo TimeZone => CronExpression.TimeZone;

    public bool IsTimeIncluded(DateTimeOffset timeUtc)
    {
        if (CalendarBase is not null && !CalendarBase.IsTimeIncluded(timeUtc))
        {
            return false;
        }
        return !CronExpression.IsSatisfiedBy(timeUtc);
    }

    /// <summary>
    /// The first included time after <paramref name="timeUtc"/>; an excluded second is left for the
    /// start of the next one.
    /// </summary>
    public DateTimeOffset GetNextIncludedTimeUtc(DateTimeOffset timeUtc)
    {
        var next = timeUtc.AddMilliseconds(1);
        while (!IsTimeIncluded(next))
        {
            if (CalendarBase is not null && !CalendarBase.IsTimeIncluded(next))
            {
                next = CalendarBase.GetNextIncludedTimeUtc(next);
                continue;
            }
            next = next.AddTicks(TimeSpan.TicksPerSecond - next.Ticks % TimeSpan.TicksPerSecond);
        }
        return next;
    }

    public ICalendar Clone()
        => new CronCalendar(CalendarBase?.Clone(), CronExpression.CronExpressionString, CronExpression.TimeZone)
        {
            Description = Description
        };
}
