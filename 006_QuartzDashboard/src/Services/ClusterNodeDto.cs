namespace Quartz.Dashboard.Services;

/// <summary>
/// Cluster node data transfer object, flattened from <see cref="ISchedulerInstanceInfo" />.
/// </summary>
public sealed record ClusterNodeDto(
    string InstanceId,
    DateTimeOffset? LastCheckInUtc,
    TimeSpan? CheckInInterval,
    ClusterNodeState State,
    bool IsCurrentNode);
