/*
 * Defines the immutable records that travel as JSON between a host and its agents: operation
 * requests, agent registration and request envelopes, result wrappers, error shapes, paging,
 * catalog and status views, scheduler snapshots and scheduler events. An agent registers with an
 * AgentRegistration and afterwards sends AgentHeartbeat and receives AgentRequest messages, all
 * carrying an AgentId field. Each AgentRequest holds an operation's request record pre-serialized
 * in PayloadJson, and an AgentAnswer returns a result payload or an error message the same way.
 * ExecutionLimitsResponse is the one type with behaviour, converting to and from ExecutionLimits.
 * Positional records bind by parameter order, so reordering parameters changes every constructor
 * call.
 */
using System.Text.Json.Serialization;

namespace Quartz.HttpApiContract;

// ------------------------------------------------------------------
//  Request models  (Host → Agent JSON body)
// ------------------------------------------------------------------

// ── schedule ──

public sealed record ScheduleJobRequest(JobDetailDto JobDetail, ITrigger Trigger);

/// <summary>
/// Groups triggers under the job detail they belong to, so one request can carry several jobs, each
/// with any number of triggers.
/// </summary>
public sealed record ScheduleJobsRequest(Dictionary<JobDetailDto, List<ITrigger>> TriggersAndJobs, bool Replace);

// ── reschedule ──

public sealed record RescheduleJobRequest(TriggerKey TriggerKey, ITrigger NewTrigger);

/// <summary>
/// The key of the trigger to update travels beside the new trigger instead of being read from it.
/// </summary>
public sealed record UpdateTriggerDetailsRequest(TriggerKey Key, ITrigger Trigger);

// ── job / trigger operations ──

public sealed record UnscheduleJobsRequest(TriggerKey[] TriggerKeys);

public sealed record DeleteJobsRequest(JobKey[] Keys);

/// <summary>
/// Data defaults to null, so a request built with only a job key is valid.
/// </summary>
public sealed record TriggerJobRequest(JobKey JobKey, JobDataMap? Data = null);

/// <summary>
/// Kind is a raw byte with no enum attached, so sender and receiver must agree on what each value
/// means.
/// </summary>
public sealed record PauseRequest(byte Kind, string OwnerKind, string OwnerName);

public sealed record AddJobRequest(JobDetailDto JobDetail, bool Replace, bool StoreNonDurable);

/// <summary>
/// The calendar is carried as the ICalendar interface itself, next to two independent flags.
/// </summary>
public sealed record AddCalendarRequest(string Name, ICalendar CalendarInstance, bool Replace, bool UpdateTriggers);

/// <summary>
/// Both bounds are DateTimeOffset values, so each carries its own UTC offset.
/// </summary>
public sealed record BackfillRequest(string GroupName, DateTimeOffset From, DateTimeOffset To);

public sealed record JobKeySetRequest(List<JobKey> JobKeys);

public sealed record TriggerKeySetRequest(List<TriggerKey> TriggerKeys);

/// <summary>
/// A single Pause flag chooses between the two actions, so pausing and resuming share one body
/// shape; the trigger variant below works the same way.
/// </summary>
public sealed record JobKeySetPauseRequest(List<JobKey> JobKeys, bool Pause);

public sealed record TriggerKeySetPauseRequest(List<TriggerKey> TriggerKeys, bool Pause);

/// <summary>
/// Reuses the response record as its payload, so limits have the same two-field shape in both
/// directions.
/// </summary>
public sealed record SetExecutionLimitsRequest(ExecutionLimitsResponse Limits);

// ------------------------------------------------------------------
//  Host-level request models
// ------------------------------------------------------------------

public sealed record AgentRegistration(string ApplicationId, string SchedulerId, string? Address, Version FrameworkVersion, List<ServiceContractFingerprint> Fingerprints);

/// <summary>
/// Returns the AgentId that heartbeats and agent requests carry in their own AgentId field.
/// </summary>
public sealed record AgentRegistered(string AgentId);

public sealed record AgentHeartbeat(string AgentId);

/// <summary>
/// PayloadJson is JSON held as a string inside this JSON envelope, so an operation's request is
/// serialized once into the string and again as a string field here.
/// </summary>
public sealed record AgentRequest(string AgentId, string RequestId, string Service, string Operation, string PayloadJson);

// ------------------------------------------------------------------
//  Response models  (Agent → Host JSON body, Host un-wraps on client side)
// ------------------------------------------------------------------

// ── single-value wrappers ──

public sealed record ScheduleJobResponse(JobKey JobKey, DateTimeOffset FirstFireTimeUtc);

/// <summary>
/// NextFire is nullable, so an answer can report that no next fire time exists.
/// </summary>
public sealed record RescheduleJobResponse(DateTimeOffset? NextFire);

public sealed record ExistsResponse(bool Exists);

public sealed record BackfillResponse(KeyDto[] TriggerKeys);

/// <summary>
/// Entries can be null, so the array length is not the number of real times: for example, [t1,
/// null] has length 2 but only one time.
/// </summary>
public sealed record TriggerFireTimesResponse(DateTimeOffset?[] Times);

public sealed record MisfireCountResponse(int Count);

public sealed record UpcomingFiresResponse(DateTimeOffset?[] Times);

/// <summary>
/// System.Text.Json writes a byte array as a base64 string, so the log is opaque text on the wire.
/// </summary>
public sealed record FireInstanceLogResponse(byte[] Log);

public sealed record GroupPausedResponse(bool Paused);

public sealed record AppliedJobKeysResponse(JobKey[] Keys);

public sealed record AppliedTriggerKeysResponse(TriggerKey[] Keys);

public sealed record AffectedGroupsResponse(string[] Groups);

/// <summary>
/// Mirrors ExecutionLimits as a serializable record with the same two values.
/// </summary>
public sealed record ExecutionLimitsResponse(int MaxConcurrentJobs, TimeSpan DefaultJobExecutionTimeout)
{
    public static ExecutionLimitsResponse From(ExecutionLimits limits)
    {
        // Reads both values straight from the source limits, one to one.
        return new ExecutionLimitsResponse(limits.MaxConcurrentJobs, limits.DefaultJobExecutionTimeout);
    }

    public ExecutionLimits ToExecutionLimits()
    {
        // Passes the same two values back to the ExecutionLimits constructor, so From followed by
        // this gives the constructor what From read.
        return new ExecutionLimits(MaxConcurrentJobs, DefaultJobExecutionTimeout);
    }
}

public sealed record OperationAppliedResponse(bool Applied);

// ------------------------------------------------------------------
//  Host-level response models
// ------------------------------------------------------------------

public sealed record AgentAnswer
{
    /// <summary>
    /// Nullable, so an answer can carry no request id at all.
    /// </summary>
    public string? RequestId { get; init; }

    /// <summary>
    /// A ulong that reads 0 when not set, so 0 cannot be told apart from an unset value.
    /// </summary>
    public ulong ExecutionId { get; init; }

    /// <summary>
    /// Nullable, unlike a plain enum, so an answer with no kind differs from one holding the enum's
    /// first value.
    /// </summary>
    public AgentAnswerKind? Kind { get; init; }

    /// <summary>
    /// A raw byte; SchedulerEventKind below is also byte-based, with values 0 to 70.
    /// </summary>
    public byte EventKind { get; init; }

    /// <summary>
    /// PayloadJson and ErrorMessage are both optional, so an answer may carry either, both or
    /// neither.
    /// </summary>
    public string? PayloadJson { get; init; }

    public string? ErrorMessage { get; init; }

    public string? ServiceId { get; init; }
}

// ------------------------------------------------------------------
//  Error response models
// ------------------------------------------------------------------

/// <summary>
///     A strictly-typed failure from a service call.
///     Retryable is derived from HTTP status: 5xx is retryable; 4xx and 2xx are not.
/// </summary>
/// <param name="statusCode">The HTTP status code returned by the agent.</param>
/// <param name="message">The human-readable failure reason.</param>
public sealed class ServiceCallFailure(int statusCode, string? message) : Exception($"Service call failed with status {statusCode}: {message}")
{
    /// <summary>The HTTP status code returned by the agent.</summary>
    public int StatusCode { get; } = statusCode;

    /// <summary>The human-readable failure reason.</summary>
    public string? FailureMessage { get; } = message;

    /// <summary>True when the status is 5xx — transient; the caller may retry.</summary>
    public bool IsRetryable => StatusCode >= 500 && StatusCode < 600;
}

/// <summary>
/// Carries the fields of an HTTP problem-details body: type, title, numeric status and optional
/// detail.
/// </summary>
public sealed record ProblemDetailsDto(string Type, string Title, int Status, string? Detail);

// ------------------------------------------------------------------
//  Paging
// ------------------------------------------------------------------

public sealed record PagedResultDto<T>(T[] Items, bool HasMore, int? TotalCount);

// ------------------------------------------------------------------
//  Catalog models
// ------------------------------------------------------------------

public sealed record JobGroupDto(string Group, string? Description, int JobCount);

public sealed record TriggerGroupDto(string Group, string? Description, int TriggerCount);

/// <summary>
/// LastReportedDurationMs is a count of milliseconds, while the other time fields are timestamps.
/// </summary>
public sealed record JobRunStatusDto(JobKey Key, bool Running, int Concurrency, string ExecutionState, bool Paused, bool Blocked, bool AtMaxConcurrency, DateTimeOffset? CurrentStartedUtc, DateTimeOffset? LastQueueStartUtc, string? LastResult, string? LastError, DateTimeOffset? LastCompletedUtc, long? LastReportedDurationMs);

public sealed record TriggerRunStatusDto(TriggerKey Key, string State, bool Paused, bool Blocked, bool HasFired, bool Repeats, DateTimeOffset? NextFireTimeUtc, DateTimeOffset? LastFireTimeUtc, int? TimesTriggered, DateTimeOffset? NextMisfireTimeUtc, int? MisfireCount);

/// <summary>
/// ExecutionId has the same ulong type as AgentAnswer.ExecutionId and
/// ExecutionHistoryEntryDto.ExecutionId.
/// </summary>
public sealed record FireInstanceDto(string FireInstanceId, JobKey? JobKey, TriggerKey? TriggerKey, ulong ExecutionId, string Source, DateTimeOffset? FireTimeUtc, DateTimeOffset? ScheduledFireTimeUtc, DateTimeOffset EnqueuedTimeUtc, DateTimeOffset? StartTimeUtc, int ConcurrencySlot, int RecoverCount);

public sealed record MisfireHistoryEntryDto(TriggerKey? TriggerKey, JobKey? JobKey, string? Calendar, string? RuleName, string? RuleKind, DateTimeOffset ScheduledFireTimeUtc, DateTimeOffset ObservedUtc, DateTimeOffset? RescheduledNextFireTimeUtc);

public sealed record ExecutionHistoryEntryDto(ulong ExecutionId, string FireInstanceId, JobKey? JobKey, TriggerKey? TriggerKey, string Phase, string? State, string? Reason, DateTimeOffset Timestamp);

public sealed record JobHeaderDto(JobKey Key, string? Description, Type JobType, bool Durable, bool Recoverable, bool ConcurrentExecutionDisallowed, bool PersistJobDataAfterExecution, JobDataMap? JobDataMap, TriggerKey[] JobTriggerKeys);

/// <summary>
/// Carries the full trigger in Trigger beside its flattened fields; Priority and State are strings
/// here rather than numbers.
/// </summary>
public sealed record TriggerHeaderDto(TriggerKey Key, JobKey JobKey, string? Description, string Priority, string State, DateTimeOffset? StartTimeUtc, DateTimeOffset? EndTimeUtc, DateTimeOffset? NextFireTimeUtc, DateTimeOffset? PreviousFireTimeUtc, int? MisfireInstruction, bool Paused, bool Blocked, string? CalendarName, JobDataMap? JobDataMap, ITrigger Trigger);

// ------------------------------------------------------------------
//  Host models
// ------------------------------------------------------------------

public sealed record ClusterNodeDto(
    string InstanceName,
    string? UpdateCheckUrl,
    int ActiveAgentCount,
    List<ServiceContractSummaryDto> ServiceContracts);

/// <summary>
/// Has the fields of ClusterNodeDto, with InstanceName replaced by Name and InstanceId, plus a node
/// count.
/// </summary>
public sealed record SchedulerHeaderDto(
    string Name,
    string InstanceId,
    string? UpdateCheckUrl,
    int ActiveAgentCount,
    int ActiveNodeCount,
    List<ServiceContractSummaryDto> ServiceContracts);

// ------------------------------------------------------------------
//  Scheduler-level models
// ------------------------------------------------------------------

public sealed record SchedulerDto(string InstanceId, SchedulerContextDto? SchedulerContext, ExecutionLimitsResponse? ExecutionLimits, string[] JobGroupNames,
    string[] TriggerGroupNames, string[] PausedTriggerGroupNames, string[]? PausedJobGroupNames,
    int CalendarCount, int[] TriggerStateCounts, int[] JobStateCounts,
    int MisfireCount, ExecutionStatisticsDto Statistics, SchedulerEvent[]? RecentEvents);

/// <summary>
/// Values are typed object?, so any value, including null, can sit under a key.
/// </summary>
public sealed record SchedulerContextDto(Dictionary<string, object?> Items);

/// <summary>
/// The counters are unsigned 64-bit values, while the three duration fields are nullable and stay
/// empty when unset.
/// </summary>
public sealed record ExecutionStatisticsDto(
    ulong ExecutionsQueued,
    ulong ExecutionsStarted,
    ulong ExecutionsCompleted,
    ulong ExecutionsFailed,
    ulong ExecutionsVetoed,
    TimeSpan? AverageExecutionTime,
    TimeSpan? FastestExecutionTime,
    TimeSpan? SlowestExecutionTime,
    int CurrentBatchSize,
    DateTimeOffset? CollectionPeriodStart);

/// <summary>
/// Members take values in declaration order from 0, so inserting or reordering one shifts every
/// later value; any stored or sent number would then be read as a different kind.
/// </summary>
public enum SchedulerEventKind : byte
{
    /// <summary>
    /// Value 0, which is also the default of any SchedulerEventKind field left unset.
    /// </summary>
    Started,
    StandbyChanged,
    ShuttingDownChanged,
    SchedulingDataCleared,
    DataChanged,
    Shutdown,
    CompletedWaitingForJobs,
    TriggerFinalized,
    Paused,
    Resumed,
    TriggersPaused,
    TriggersResumed,
    JobsPaused,
    JobsResumed,
    BackfillCompleted,
    MisfireDetected,
    TriggerRescheduledByMisfire,
    JobScheduled,
    TriggerAlreadyExists,
    TriggerExpired,
    TriggerFinalizeErrorCleared,
    TriggerFinalizeParseError,
    TriggerFinalizeFailed,
    TriggerFinalizeJobLoadError,
    /// <summary>
    /// A separate member from TriggerFinalized: 24 here against 7 there.
    /// </summary>
    TriggerFinalized2,
    TriggerNotCompleted,
    TriggerCompleted,
    OldTriggerUnscheduled,
    JobBlockedOnSchedule,
    JobCompleted,
    TriggerConsistencyMismatch,
    TriggerInvalidState,
    TriggerFinalizeDurableJobNotFound,
    TriggerFinalizeGenericParseError,
    TriggerFinalizeMisconfiguredJob,
    /// <summary>
    /// Distinct from TriggerCompleted: 35 here against 26.
    /// </summary>
    TriggerComplete,
    RecoveringJobs,
    JobRecovering,
    JobRecovered,
    JobDurabilityFixAborted,
    JobFixed,
    JobDataDeserializationFailed,
    JobHistoryRejected,
    JobHistoryFailed,
    JobStore,
    TriggerSelectionFailed,
    DataChangeHandlerError,
    MisfireHandlerError,
    IncompleteJobCleanupError,
    MisfiredTriggerHistoryRejected,
    MisfiredTriggerHistoryFailed,
    TriggerStateUpdateAfterStoreMiss,
    TriggerStateUpdateAfterCorruption,
    RecoveringTriggers,
    MisfiredSchedulingFailed,
    MisfireEvent,
    TriggerRecoveringSkipped,
    Rescheduled,
    NoTriggerToFire,
    TriggerFired,
    JobVetoed,
    JobToBeExecuted,
    JobExecutionVetoed,
    JobWasVetoed,
    JobExecFailed,
    JobLifecycleFailed,
    JobDecisionFailed,
    JobInterruptRejected,
    JobInterruptFailed,
    SchedulerError,
    /// <summary>
    /// The last member, value 70, well within the byte range; members appended after it keep all
    /// earlier values.
    /// </summary>
    CustomEvent,
}

/// <summary>
/// Only Kind is non-nullable; each event fills just the optional fields that apply, and one built
/// without setting Kind reads as Started.
/// </summary>
public sealed record SchedulerEvent
{
    public SchedulerEventKind Kind { get; init; }

    public string? Reason { get; init; }

    public string? Category { get; init; }

    public string? Name { get; init; }

    public string? Group { get; init; }

    public JobKey? JobKey { get; init; }

    public TriggerKey? TriggerKey { get; init; }

    public Type? JobType { get; init; }

    public bool? Requeue { get; init; }

    public bool? Paused { get; init; }

    public bool? StackTraceIncluded { get; init; }

    public bool? Recoverable { get; init; }

    public bool? PersistenceEnabled { get; init; }

    public string? ShutdownClassification { get; init; }

    public string? ExceptionType { get; init; }

    public string? ExceptionMessage { get; init; }

    public string? ExceptionCauseType { get; init; }

    public string? ExceptionCauseMessage { get; init; }

    public string? AffectedTriggerState { get; init; }

    /// <summary>
    /// Nullable, so a missing row count is distinct from 0.
    /// </summary>
    public int? DataAffectedRows { get; init; }

    /// <summary>
    /// Both bounds of a backfill range are optional and set independently.
    /// </summary>
    public DateTimeOffset? BackfillFromUtc { get; init; }

    public DateTimeOffset? BackfillToUtc { get; init; }

    public string? WrappedExceptionType { get; init; }

    public string? RejectedRulePolicyCode { get; init; }

    public string? RuleName { get; init; }

    public string? RuleKind { get; init; }

    public string? RuleSource { get; init; }

    public ITrigger? Trigger { get; init; }

    /// <summary>
    /// Trigger and NewTrigger let one event carry both a previous and a replacement trigger.
    /// </summary>
    public ITrigger? NewTrigger { get; init; }

    public DateTimeOffset? ExecutionTimeUtc { get; init; }

    /// <summary>
    /// Kept separate from ExecutionTimeUtc, so an event can hold both the planned fire time and the
    /// actual run time.
    /// </summary>
    public DateTimeOffset? ScheduledFireTimeUtc { get; init; }
}

// ------------------------------------------------------------------
//  Polymorphic types — serialized once at the boundary
// ------------------------------------------------------------------

public sealed record JobDetailDto : JsonContractRecord;
