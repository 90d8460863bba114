namespace Quartz.Impl.Triggers;

/// <summary>
/// What every trigger holds, and how it moves from one fire time to the next.
/// </summary>
public abstract partial class AbstractTrigger : ITrigger
{
    /// <summary>
    /// Fire times past this year are not looked for.
    /// </summary>
    private const int YearToGiveUpSchedulingAt = 2299;

    protected AbstractTrigger(TriggerKey key, JobKey jobKey, DateTimeOffset startTimeUtc)
    {
        Key = key;
        JobKey = jobKey;
        StartTimeUtc = startTimeUtc;
    }

    public TriggerKey Key { get; internal set; }

    public JobKey JobKey { get; internal set; }

    public string? Description { get; set; }

    public string? CalendarName { get; set; }

    public JobDataMap JobDataMap { get; set; } = new();

    public DateTimeOffset StartTimeUtc { get; set; }

    public int Priority { get; set; } = 5;

    public DateTimeOffset? NextFireTimeUtc { get; set; }

    public DateTimeOffset? PreviousFireTimeUtc { get; set; }

    public bool MayFireAgain => NextFireTimeUtc.HasValue;

    public int MisfireInstruction { get; set; }

    public string? ExecutionGroup { get; set; }

    public RetryPolicy? RetryPolicy { get; set; }

    public int RetryAttempt { get; internal set; }

    public PreferredNode PreferredNode { get; set; }

    public OverlapPolicy OverlapPolicy { get; set; }

    public TriggerContinuation Continuation { get; internal set; }

    public abstract DateTimeOffset? GetFireTimeAfter(DateTimeOffset? afterTime);

    /// <summary>
    /// Sets the first fire time, at or after the start time, that the calendar includes.
    /// </summary>
    internal DateTimeOffset? ComputeFirstFireTimeUtc(ICalendar? calendar)
    {
        NextFireTimeUtc = SkipExcluded(GetFireTimeAfter(StartTimeUtc.AddTicks(-1)), calendar);
        return NextFireTimeUtc;
    }

    /// <summary>
    /// Called when the trigger fires: the fire time becomes the previous one, unless a retry fires, and the next is
    /// computed, not before <paramref name="now"/>, so times missed while the scheduler could not fire are skipped.
    /// </summary>
    internal void Triggered(ICalendar? calendar, DateTimeOffset now)
    {
        if (RetryAttempt == 0)
        {
            PreviousFireTimeUtc = NextFireTimeUtc;
        }
        var after = NextFireTimeUtc > now ? NextFireTimeUtc : now;
        NextFireTimeUtc = SkipExcluded(GetFireTimeAfter(after), calendar);
    }

    /// <summary>
    /// A copy to change apart from this one; the copy has its own data map.
    /// </summary>
    internal AbstractTrigger Clone()
    {
        var copy = (AbstractTrigger) MemberwiseClone();
        copy.JobDataMap = new JobDataMap(JobDataMap);
        return copy;
    }

    internal DateTimeOffset? SkipExcluded(DateTimeOffset? time, ICalendar? calendar)
    {
        while (time is { } t && calendar is not null && !calendar.IsTimeIncluded(t))
        {
            time = t.Year > YearToGiveUpSchedulingAt ? null : GetFireTimeAfter(t);
        }
        return time;
    }
}
