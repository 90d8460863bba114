namespace Quartz.Dashboard.Services;

/// <summary>
/// Status and make-up of one scheduler.
/// </summary>
public sealed record SchedulerDetailDto(
    SchedulerStatus Status,
    bool Persistent,
    bool Clustered,
    string JobStoreTypeName,
    string? ThreadPoolTypeName,
    int ThreadPoolSize,
    DateTimeOffset? RunningSince,
    long? JobsExecuted,
    string Version,
    string? SchedulerInstanceId);
