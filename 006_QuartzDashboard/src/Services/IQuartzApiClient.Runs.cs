namespace Quartz.Dashboard.Services;

/// <summary>
/// The scheduler's lifecycle, its firings in flight, its history and its execution groups.
/// </summary>
public partial interface IQuartzApiClient
{
    ValueTask Start(string schedulerName);

    ValueTask Standby(string schedulerName);

    ValueTask Shutdown(string schedulerName);

    /// <summary>
    /// Pauses every trigger and keeps the details with each.
    /// </summary>
    ValueTask PauseAllWith(string schedulerName, PauseDetails details);

    ValueTask ResumeAll(string schedulerName);

    ValueTask<PagedResult<FireInstanceDto>> QueryFireInstances(string schedulerName, DashboardFireInstanceQuery query);

    /// <summary>
    /// Cancels a running firing; false when it no longer runs on this node.
    /// </summary>
    ValueTask<bool> InterruptFireInstance(string schedulerName, string fireInstanceId);

    /// <summary>
    /// Throws <see cref="NotSupportedException"/> when the scheduler keeps no history.
    /// </summary>
    ValueTask<PagedResult<DashboardHistoryEntry>> QueryExecutions(DashboardHistoryQuery query);

    ValueTask<DashboardHistoryEntry?> GetExecution(string schedulerName, string entryId);

    ValueTask<PagedResult<DashboardMisfireEntry>> QueryMisfires(DashboardMisfireQuery query);

    ValueTask<int> CountMisfires(string schedulerName, DateTimeOffset sinceUtc);

    ValueTask<ExecutionLimitsDto> GetExecutionLimits(string schedulerName);
}
