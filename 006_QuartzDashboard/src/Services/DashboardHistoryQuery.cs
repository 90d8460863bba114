namespace Quartz.Dashboard.Services;

/// <summary>
/// A page of a scheduler's execution history, newest first.
/// </summary>
public sealed record DashboardHistoryQuery
{
    public string? SchedulerName { get; init; }

    /// <summary>
    /// Only runs on this node.
    /// </summary>
    public string? SchedulerInstanceId { get; init; }

    /// <summary>
    /// Part of the job's "group.name" text.
    /// </summary>
    public string? JobFilter { get; init; }

    /// <summary>
    /// Part of the trigger's "group.name" text.
    /// </summary>
    public string? TriggerFilter { get; init; }

    /// <summary>
    /// True: only runs that failed with no retry to come.
    /// </summary>
    public bool? FailedFinally { get; init; }

    public int Skip { get; init; }

    public int Take { get; init; }

    public bool IncludeTotalCount { get; init; }
}
