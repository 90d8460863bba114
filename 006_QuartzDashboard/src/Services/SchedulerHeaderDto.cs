namespace Quartz.Dashboard.Services;

/// <summary>
/// Where a listed scheduler lives.
/// </summary>
public enum SchedulerOrigin
{
    Local,
    Remote,
    Window
}

/// <summary>
/// One scheduler in the scheduler list. Status is null when the scheduler is not created.
/// </summary>
public sealed record SchedulerHeaderDto(
    string SchedulerName,
    string DisplayName,
    string? SchedulerInstanceId,
    SchedulerOrigin Origin,
    SchedulerStatus? Status,
    bool IsCreated,
    bool IsWindow,
    string? Target);
