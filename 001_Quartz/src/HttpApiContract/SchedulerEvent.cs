namespace Quartz.HttpApiContract;

/// <summary>
/// What happened in a scheduler, as its event stream reports it.
/// </summary>
public enum SchedulerEventKind
{
    /// <summary>The stream is alive; nothing happened.</summary>
    Heartbeat,
    JobToBeExecuted,
    JobWasExecuted,
    JobInterrupted,
    JobScheduled,
    JobUnscheduled,
    TriggerVetoed,
    TriggerFired,
    TriggerMisfired,
    TriggerComplete,
    TriggerPaused,
    TriggerResumed,
    SchedulerStateChanged,
    SchedulerError
}

/// <summary>
/// One event of a scheduler; the members that do not apply to its kind stay null.
/// </summary>
public sealed record SchedulerEvent(SchedulerEventKind Kind, DateTimeOffset OccurredAtUtc, string? SchedulerInstanceId)
{
    public KeyDto? JobKey { get; init; }

    public KeyDto? TriggerKey { get; init; }

    public string? FireInstanceId { get; init; }

    /// <summary>The scheduler's new status, for <see cref="SchedulerEventKind.SchedulerStateChanged"/>.</summary>
    public SchedulerStatus? Status { get; init; }

    /// <summary>The message of the exception a job ended with.</summary>
    public string? ExceptionMessage { get; init; }

    /// <summary>True when a listener vetoed the run, so the job did not run.</summary>
    public bool? Vetoed { get; init; }

    public TimeSpan? RunTime { get; init; }

    public string? Message { get; init; }

    public string? Cause { get; init; }
}
