using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Services;

/// <summary>
/// Fire instance data transfer object, flattened from <see cref="IFireInstanceRecord" />.
/// Extended with ExecutionGroup, Progress, and ProgressMessage fields.
/// </summary>
public sealed record FireInstanceDto(
    string FireInstanceId,
    TriggerKeyDto TriggerKey,
    JobKeyDto JobKey,
    string SchedulerInstanceId,
    FireInstanceState State,
    DateTimeOffset FireTimeUtc,
    DateTimeOffset? ScheduledFireTimeUtc,
    string ExecutionGroup)
{
    /// <summary>
    /// Gets the progress percentage (0-100) if the job has reported progress, otherwise null.
    /// </summary>
    public int? Progress { get; init; }

    /// <summary>
    /// Gets the human-readable progress message if the job has reported progress, otherwise null.
    /// </summary>
    public string? ProgressMessage { get; init; }
}
