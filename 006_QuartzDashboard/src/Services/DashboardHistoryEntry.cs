namespace Quartz.Dashboard.Services;

/// <summary>
/// One run of a job in the execution history.
/// </summary>
public sealed record DashboardHistoryEntry(
    string? EntryId,
    string JobGroup,
    string JobName,
    string TriggerGroup,
    string TriggerName,
    string? SchedulerInstanceId,
    DateTimeOffset? FiredAtUtc,
    TimeSpan Duration,
    bool Succeeded,
    string? ExceptionMessage)
{
    /// <summary>
    /// A failed run whose retry is scheduled.
    /// </summary>
    public bool RetryScheduled { get; init; }

    /// <summary>
    /// 0 for the regular fire, else the number of the retry.
    /// </summary>
    public int RetryAttempt { get; init; }

    /// <summary>
    /// Log lines captured while the job ran.
    /// </summary>
    public string? Log { get; init; }
}
