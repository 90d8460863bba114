namespace Quartz;

/// <summary>
/// Decides when its job fires.
/// </summary>
public interface ITrigger
{
    TriggerKey Key { get; }

    JobKey JobKey { get; }

    string? Description { get; }

    /// <summary>
    /// The calendar whose excluded times the trigger skips.
    /// </summary>
    string? CalendarName { get; }

    JobDataMap JobDataMap { get; }

    DateTimeOffset StartTimeUtc { get; }

    /// <summary>
    /// Among triggers due at the same time, the higher fires first.
    /// </summary>
    int Priority { get; }

    DateTimeOffset? NextFireTimeUtc { get; }

    DateTimeOffset? PreviousFireTimeUtc { get; }

    /// <summary>
    /// False once the trigger has no further fire time.
    /// </summary>
    bool MayFireAgain { get; }

    /// <summary>
    /// What the scheduler does with a fire time it missed; 0 lets the trigger's type choose.
    /// </summary>
    int MisfireInstruction { get; }

    /// <summary>
    /// The group whose concurrency limits its firings count against; null for none.
    /// </summary>
    string? ExecutionGroup { get; }

    /// <summary>
    /// How a failed firing is tried again; null for no retries.
    /// </summary>
    RetryPolicy? RetryPolicy { get; }

    /// <summary>
    /// Which retry of a failed firing this trigger fires; 0 for a regular fire.
    /// </summary>
    int RetryAttempt { get; }

    PreferredNode PreferredNode { get; }

    OverlapPolicy OverlapPolicy { get; }

    /// <summary>
    /// The trigger this one continues after; no parent for a trigger on its own schedule.
    /// </summary>
    TriggerContinuation Continuation { get; }

    /// <summary>
    /// The first time after the given one (or after now) the schedule fires, regardless of calendars.
    /// </summary>
    DateTimeOffset? GetFireTimeAfter(DateTimeOffset? afterTime);
}

/// <summary>
/// Fires at a start time, then at a fixed interval, a number of times or forever.
/// </summary>
public interface ISimpleTrigger : ITrigger
{
    /// <summary>
    /// How often it fires after the first time; -1 repeats forever.
    /// </summary>
    int RepeatCount { get; }

    TimeSpan RepeatInterval { get; }
}

/// <summary>
/// Fires at the times a <see cref="CronExpression"/> names.
/// </summary>
public interface ICronTrigger : ITrigger
{
    string CronExpressionString { get; }

    TimeZoneInfo TimeZone { get; }
}
