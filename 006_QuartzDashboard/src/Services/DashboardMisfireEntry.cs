namespace Quartz.Dashboard.Services;

/// <summary>
/// One firing that did not run when it was due.
/// </summary>
public sealed record DashboardMisfireEntry(
    string TriggerGroup,
    string TriggerName,
    JobKeyDto? JobKey,
    string? SchedulerInstanceId,
    DateTimeOffset? ScheduledFireTimeUtc,
    DateTimeOffset? MisfiredAtUtc,
    MisfireReason Reason);
