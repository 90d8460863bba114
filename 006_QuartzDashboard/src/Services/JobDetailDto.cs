using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Services;

/// <summary>
/// Job detail data transfer object, flattened from <see cref="IJobDetail" />.
/// </summary>
public sealed record JobDetailDto(
    string Name,
    string Group,
    string JobType,
    string? Description,
    bool Durable,
    bool RequestsRecovery,
    bool? ConcurrentExecutionDisallowed,
    bool? PersistJobDataAfterExecution,
    JobDataMap? JobDataMap);
