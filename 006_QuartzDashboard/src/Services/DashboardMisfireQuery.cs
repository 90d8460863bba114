namespace Quartz.Dashboard.Services;

/// <summary>
/// The newest misfires of a scheduler.
/// </summary>
public sealed record DashboardMisfireQuery
{
    public string? SchedulerName { get; init; }

    public string? SchedulerInstanceId { get; init; }

    /// <summary>
    /// Part of the trigger's "group.name" text.
    /// </summary>
    public string? TriggerFilter { get; init; }

    public int Take { get; init; }
}
