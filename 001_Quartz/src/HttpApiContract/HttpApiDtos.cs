/*
 * Data contracts for a scheduler's HTTP API: the request bodies it accepts, the payloads it
 * returns, and an event type with its kind enum. None of the types has behavior, and every
 * property is init-only, so an instance is filled once by an object initializer or a deserializer
 * and then only read. Members marked required must be supplied when the object is built. Members
 * defaulted to null! or [] may be left out and then read as null or as an empty list. Keys appear
 * either as KeyDto lists or as separate name and group strings, depending on the request.
 */
using System.Text.Json.Serialization;

namespace Quartz.HttpApiContract;

// ---- Request bodies ----

public sealed class AddJobRequest
{
    /// <summary>
    /// Required, so a request built without a job detail does not compile, unlike the optional
    /// ReplaceExisting, which falls back to false.
    /// </summary>
    public required IJobDetail JobDetail { get; init; }
    public bool ReplaceExisting { get; init; }
}

public sealed class ScheduleJobRequest
{
    public required IJobDetail JobDetail { get; init; }
    /// <summary>
    /// Nullable, so null (trigger list left out) and an empty list are two distinct inputs.
    /// </summary>
    public IReadOnlyList<ITrigger>? Triggers { get; init; }
    public bool ReplaceExisting { get; init; }
}

/// <summary>
/// Batch form that nests one ScheduleJobRequest per job, so each entry keeps its own Triggers and
/// ReplaceExisting.
/// </summary>
public sealed class ScheduleJobsRequest
{
    public required IReadOnlyList<ScheduleJobRequest> Jobs { get; init; }
}

public sealed class UnscheduleJobsRequest
{
    public required IReadOnlyList<KeyDto> TriggerKeys { get; init; }
}

/// <summary>
/// Names the trigger to replace as separate name and group strings rather than a KeyDto.
/// </summary>
public sealed class RescheduleJobRequest
{
    public required string TriggerName { get; init; }
    public required string TriggerGroup { get; init; }
    public required ITrigger NewTrigger { get; init; }
}

public sealed class UpdateTriggerDetailsRequest
{
    public required ITrigger NewTrigger { get; init; }
}

public sealed class DeleteJobsRequest
{
    public required IReadOnlyList<KeyDto> JobKeys { get; init; }
}

/// <summary>
/// Names the job as separate name and group strings, like RescheduleJobRequest.
/// </summary>
public sealed class TriggerJobRequest
{
    public required string JobName { get; init; }
    public required string JobGroup { get; init; }
    /// <summary>
    /// Optional string-to-string map whose values may be null; a null map and an empty map are
    /// different inputs.
    /// </summary>
    public IReadOnlyDictionary<string, string?>? JobDataMap { get; init; }
}

public sealed class PauseRequest
{
    public required string Kind { get; init; } // "trigger" | "job"
    public required string Name { get; init; }
    public required string Group { get; init; }
}

public sealed class TriggerKeySetRequest
{
    public required IReadOnlyList<KeyDto> Keys { get; init; }
}

public sealed class JobKeySetRequest
{
    public required IReadOnlyList<KeyDto> Keys { get; init; }
}

/// <summary>
/// Same shape as TriggerKeySetRequest; only the type name separates the pause form.
/// </summary>
public sealed class TriggerKeySetPauseRequest
{
    public required IReadOnlyList<KeyDto> Keys { get; init; }
}

public sealed class JobKeySetPauseRequest
{
    public required IReadOnlyList<KeyDto> Keys { get; init; }
}

public sealed class AddCalendarRequest
{
    public required string Name { get; init; }
    public required ICalendar Calendar { get; init; }
    /// <summary>
    /// Both flags default to false when left out.
    /// </summary>
    public bool Replace { get; init; }
    public bool UpdateTriggers { get; init; }
}

public sealed class BackfillRequest
{
    public required string Kind { get; init; } // "trigger" | "job"
    public required string Name { get; init; }
    public required string Group { get; init; }
    /// <summary>
    /// Both bounds are required, but nothing in this type checks that the start comes before the
    /// end.
    /// </summary>
    public required DateTimeOffset StartFireTimeUtc { get; init; }
    public required DateTimeOffset EndFireTimeUtc { get; init; }
}

public sealed class SetExecutionLimitsRequest
{
    public required string Kind { get; init; }
    /// <summary>
    /// Each limit is nullable so a request can leave it out. ExecutionLimitsResponse uses
    /// non-nullable TimeSpans, so a response always carries all four.
    /// </summary>
    public TimeSpan? Misfire { get; init; }
    public TimeSpan? StaleClaim { get; init; }
    public TimeSpan? ExecutionTimeout { get; init; }
    public TimeSpan? GracePeriod { get; init; }
}

// ---- Response payloads ----

public sealed class TriggerFireTimesResponse
{
    public DateTimeOffset? NextFireTimeUtc { get; init; }
    /// <summary>
    /// Starts as an empty list. Its elements are nullable, so one entry can be null while others
    /// hold times.
    /// </summary>
    public IReadOnlyList<DateTimeOffset?> FireTimesUtc { get; init; } = [];
}

public sealed class ScheduleJobResponse
{
    /// <summary>
    /// Not required; null! only silences the nullability warning, so a JobKey that was never set
    /// reads as null.
    /// </summary>
    public JobKey JobKey { get; init; } = null!;
    public TriggerKey? NextFireTrigger { get; init; }
    public DateTimeOffset? NextFireTimeUtc { get; init; }
}

public sealed class RescheduleJobResponse
{
    /// <summary>
    /// Null when no fire time is reported.
    /// </summary>
    public DateTimeOffset? FireTimeUtc { get; init; }
}

public sealed class OperationAppliedResponse
{
    public bool Applied { get; init; }
}

public sealed class ExistsResponse
{
    public bool Exists { get; init; }
}

public sealed class MisfireCountResponse
{
    public int Count { get; init; }
}

public sealed class GroupPausedResponse
{
    public bool Paused { get; init; }
}

public sealed class ExecutionLimitsResponse
{
    public TimeSpan Misfire { get; init; }
    public TimeSpan StaleClaim { get; init; }
    public TimeSpan ExecutionTimeout { get; init; }
    public TimeSpan GracePeriod { get; init; }
}

/// <summary>Paging envelope returned by scheduler query endpoints.</summary>
public sealed class PagedResultDto<T>
{
    /// <summary>
    /// Items defaults to empty. Total is a nullable long, so a page can leave the total count
    /// unset.
    /// </summary>
    public IReadOnlyList<T> Items { get; init; } = [];
    public long? Total { get; init; }
}

/// <summary>A fire currently in flight.</summary>
public sealed class FireInstanceDto
{
    /// <summary>
    /// Uses null! rather than required, unlike the two keys below, so an initializer may omit it.
    /// </summary>
    public string FireInstanceId { get; init; } = null!;
    public required TriggerKey TriggerKey { get; init; }
    public required JobKey JobKey { get; init; }
    public string? SchedulerInstanceId { get; init; }
    public string? WorkerId { get; init; }
    public DateTimeOffset? ScheduledFireTimeUtc { get; init; }
    public DateTimeOffset FiredAtUtc { get; init; }
    public TimeSpan MaxRunTime { get; init; }
}

/// <summary>Id of a durable fire log.</summary>
public sealed class FireInstanceLogResponse
{
    public string? Id { get; init; }
}

/// <summary>The middleware stack the scheduler runs with.</summary>
public sealed class SchedulerContextDto
{
    /// <summary>
    /// Both lists are required; the element types come from elsewhere in the program.
    /// </summary>
    public required IReadOnlyList<JobMiddlewareContribution> Job { get; init; }
    public required IReadOnlyList<TriggerMiddlewareContribution> Trigger { get; init; }
}

/// <summary>Cluster membership view of a single node.</summary>
public sealed class ClusterNodeDto
{
    public required string InstanceId { get; init; }
    public required bool IsLocal { get; init; }
    /// <summary>
    /// InstanceId, IsLocal and ReportedAtUtc must be set. Every other member is optional and keeps
    /// its default, for example Concurrency 0 or a null PollingInterval.
    /// </summary>
    public required DateTimeOffset ReportedAtUtc { get; init; }
    public int Concurrency { get; init; }
    public TimeSpan? PollingInterval { get; init; }
    public TimeSpan? StateStorageRefreshInterval { get; init; }
    public string? QuartzVersion { get; init; }
    public string? Environment { get; init; }
    public string? HostName { get; init; }
}

/// <summary>
/// One flat shape for every event kind. Each member other than Kind is optional, and this type does
/// not tie any member to any kind.
/// </summary>
public sealed class SchedulerEvent
{
    /// <summary>
    /// An enum field left unset holds 0, which is JobAdded.
    /// </summary>
    public SchedulerEventKind Kind { get; init; }
    public string? JobName { get; init; }
    public string? JobGroup { get; init; }
    public string? TriggerName { get; init; }
    public string? TriggerGroup { get; init; }
    public bool? JobDurable { get; init; }
    public bool? JobConcurrent { get; init; }
    public IReadOnlyList<KeyDto>? JobKeys { get; init; }
    /// <summary>
    /// Per their summaries, these two snapshots belong to the FilteredExecutingJobsQueried and
    /// FilteredExecutingTriggersQueried kinds.
    /// </summary>
    public FilteredExecutingJobsSnapshot? FilteredExecutingJobs { get; init; }
    public FilteredExecutingTriggersSnapshot? FilteredExecutingTriggers { get; init; }
}

/// <summary>Wire projection of an <see cref="IJobExecutionContext"/>.</summary>
public sealed class JobExecutionContextSnapshot
{
    public string? FireInstanceId { get; init; }
    public string? TriggerFireInstanceId { get; init; }
    public TriggerKey? TriggerKey { get; init; }
    public ITrigger? TriggerRecord { get; init; }
    /// <summary>
    /// Only the run count and the two fire times are non-nullable; the keys and records may be
    /// absent.
    /// </summary>
    public int TriggerRunCount { get; init; }
    public DateTimeOffset ScheduledFireTimeUtc { get; init; }
    public DateTimeOffset FireTimeUtc { get; init; }
    public DateTimeOffset? NextFireTimeUtc { get; init; }
    public JobKey? JobKey { get; init; }
    public IJobDetail? JobRecord { get; init; }
}

/// <summary>Wire payload for <see cref="SchedulerEventKind.FilteredExecutingJobsQueried"/>.</summary>
public sealed class FilteredExecutingJobsSnapshot
{
    /// <summary>
    /// Either matcher may be null, while Items defaults to an empty list.
    /// </summary>
    public GroupMatcherSpec? JobGroupMatcher { get; init; }
    public GroupMatcherSpec? TriggerGroupMatcher { get; init; }
    public IReadOnlyList<JobExecutionContextSnapshot> Items { get; init; } = [];
}

/// <summary>Wire payload for <see cref="SchedulerEventKind.FilteredExecutingTriggersQueried"/>.</summary>
public sealed class FilteredExecutingTriggersSnapshot
{
    public GroupMatcherSpec? TriggerGroupMatcher { get; init; }
    public GroupMatcherSpec? JobGroupMatcher { get; init; }
    /// <summary>
    /// The trigger form orders its matchers trigger-first and holds TriggerFiredResult items
    /// instead of context snapshots.
    /// </summary>
    public IReadOnlyList<TriggerFiredResult> Items { get; init; } = [];
}

/// <summary>
/// Members take their numbers from their position, so inserting or reordering names changes the
/// number behind every member after that point.
/// </summary>
public enum SchedulerEventKind
{
    JobAdded, JobUpdated, JobRemoved, JobsRemoved, TriggerPaused, TriggersPaused,
    JobPaused, JobsPaused, TriggerResumed, TriggersResumed, JobResumed, JobsResumed,
    JobInterrupted, JobsInterrupted, SchedulePaused, ScheduleResumed,
    FilteredExecutingJobsQueried, FilteredExecutingTriggersQueried
}

// ---- Responses ----

/// <summary>A trigger's state as returned by a query.</summary>
public sealed class TriggerStateDto
{
    /// <summary>
    /// Set to null! rather than required, so an unset Trigger reads as null.
    /// </summary>
    public KeyDto Trigger { get; init; } = null!;
    public TriggerState State { get; init; }
}

/// <summary>Run status of a single trigger.</summary>
public sealed class TriggerRunStatusDto
{
    public KeyDto Trigger { get; init; } = null!;
    /// <summary>
    /// LastFiredAtUtc is non-nullable, unlike the success and failure timestamps below, which stay
    /// null until a run of that outcome is recorded.
    /// </summary>
    public DateTimeOffset LastFiredAtUtc { get; init; }
    public JobRunResult LastResult { get; init; }
    public TimeSpan LastDuration { get; init; }
    public string? LastSchedulerInstanceId { get; init; }
    public string? LastEntryId { get; init; }
    public string? LastSummary { get; init; }
    public DateTimeOffset? LastSucceededAtUtc { get; init; }
    public DateTimeOffset? LastFailedAtUtc { get; init; }
    public string? LastFailureMessage { get; init; }
    /// <summary>
    /// ConsecutiveFailures is an int, while RunCount and FailureCount are longs.
    /// </summary>
    public int ConsecutiveFailures { get; init; }
    public long RunCount { get; init; }
    public long FailureCount { get; init; }
    public DateTimeOffset FirstFiredAtUtc { get; init; }
}

public sealed class SchedulerDto
{
    /// <summary>
    /// Both names use null! rather than required, so an initializer can leave them unset and they
    /// read as null.
    /// </summary>
    public string InstanceName { get; init; } = null!;
    public string InstanceId { get; init; } = null!;
    public string? VersionString { get; init; }
    public string? Environment { get; init; }
    public string? HostName { get; init; }
    public string? ProcessId { get; init; }
    public bool InStandbyMode { get; init; }
    public bool Shutdown { get; init; }
    public int AwaitingTermination { get; init; }
    public int InterruptWaiters { get; init; }
    public bool SupportsPersistence { get; init; }
    public bool Clustered { get; init; }
    public int MisfireCount { get; init; }
    public int Concurrency { get; init; }
    public TimeSpan? PollingInterval { get; init; }
    public TimeSpan? StateStorageRefreshInterval { get; init; }
    public int MaxBatchSize { get; init; }
    public TimeSpan BatchTimeWindow { get; init; }
    public TimeSpan MisfireThreshold { get; init; }
    public TimeSpan StaleScheduleDataClaimTimeout { get; init; }
    /// <summary>
    /// Defaults to an empty list, so an unset value reads as empty rather than null.
    /// </summary>
    public IReadOnlyList<string> ThreadPoolForcedShutdownWaiterGroupNames { get; init; } = [];
}

/// <summary>Response shape for errors reported by the HTTP API.</summary>
public sealed class ProblemDetailsDto
{
    public string? Type { get; init; }
    /// <summary>
    /// Title uses null! and Status defaults to 0, so neither is enforced when the object is built.
    /// </summary>
    public string Title { get; init; } = null!;
    public int Status { get; init; }
    public string? Detail { get; init; }
}
