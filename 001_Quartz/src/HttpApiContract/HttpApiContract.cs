/*
 * Defines the JSON request and response shapes for an HTTP API that drives a job scheduler, plus
 * an envelope for agent requests. Request types carry jobs, triggers and calendars as plain
 * strings beside flags and key lists. Response types wrap single values, key arrays or paged
 * lists. The partial HttpApiJsonContext at the end registers every type that crosses the wire,
 * including each array and each closed PagedResultDto<T>, so System.Text.Json can serialize them
 * from source-generated metadata; a new shape must be added there too.
 */
using System.Text.Json.Serialization;

namespace Quartz.HttpApiContract;

/// <summary>
/// Name and Calendar are C# required members, so System.Text.Json rejects a body that lacks either.
/// Replace and UpdateTriggers fall back to false when omitted.
/// </summary>
public sealed class AddCalendarRequest
{
    public required string Name { get; set; }

    public required string Calendar { get; set; }

    public bool Replace { get; set; }

    public bool UpdateTriggers { get; set; }
}

/// <summary>
/// Carries one job and one trigger as strings, and both are required, so a body with only one of
/// them fails deserialization.
/// </summary>
public sealed class AddJobRequest
{
    public required string Job { get; set; }
    public required string Trigger { get; set; }
}

public sealed class BackfillRequest
{
    /// <summary>
    /// With no parameterless constructor, System.Text.Json binds the JSON through this constructor,
    /// matching the from and to parameters to From and To by name. A missing bound arrives as null.
    /// </summary>
    public BackfillRequest(DateTimeOffset? from, DateTimeOffset? to)
    {
        From = from;
        To = to;
    }

    public DateTimeOffset? From { get; set; }
    public DateTimeOffset? To { get; set; }
}

public sealed class DeleteJobsRequest
{
    /// <summary>
    /// A null list and an empty list are distinct states here, so code reading JobKeys must handle
    /// both.
    /// </summary>
    public IReadOnlyCollection<KeyDto>? JobKeys { get; set; }
}

public sealed class JobKeySetPauseRequest
{
    /// <summary>
    /// Matcher and JobKeys are both optional, and nothing in this type checks that either one is
    /// present or that they don't conflict.
    /// </summary>
    public string? Matcher { get; set; }
    public IReadOnlyCollection<KeyDto>? JobKeys { get; set; }
}

public sealed class JobKeySetRequest
{
    public string? Matcher { get; set; }
    public IReadOnlyCollection<KeyDto>? JobKeys { get; set; }
    /// <summary>
    /// Extends the pause form with Groups. All three selectors can be null at once.
    /// </summary>
    public IReadOnlyCollection<string>? Groups { get; set; }
}

public sealed class PauseRequest
{
    /// <summary>
    /// Both fields are value types, so an omitted field reads as false or 0 rather than failing.
    /// </summary>
    public bool ImmediatelyIfCurrentlyRunning { get; set; }
    public int Grace { get; set; }
}

public sealed class RescheduleJobRequest
{
    public required string Trigger { get; set; }
}

public sealed class ScheduleJobRequest
{
    public required string Job { get; set; }
    public required string Trigger { get; set; }
}

public sealed class ScheduleJobsRequest
{
    /// <summary>
    /// Schedule must be present and non-null, and each entry must carry both Job and Trigger.
    /// Replace defaults to false.
    /// </summary>
    public required IReadOnlyCollection<ScheduleJobRequest> Schedule { get; set; }
    public bool Replace { get; set; }
}

public sealed class SetExecutionLimitsRequest
{
    /// <summary>
    /// An omitted limit deserializes as 0, the same as an explicit 0.
    /// </summary>
    public int MaxConcurrentExecutions { get; set; }
    public int MaxConcurrentExecutionsPerJob { get; set; }
}

public sealed class TriggerJobRequest
{
    public string? Job { get; set; }
    /// <summary>
    /// Values in JobDataMap may be null, and the whole map may be absent, so both cases need
    /// handling.
    /// </summary>
    public IDictionary<string, string?>? JobDataMap { get; set; }
}

public sealed class TriggerKeySetPauseRequest
{
    public string? Matcher { get; set; }
    public IReadOnlyCollection<KeyDto>? TriggerKeys { get; set; }
}

public sealed class TriggerKeySetRequest
{
    public string? Matcher { get; set; }
    public IReadOnlyCollection<KeyDto>? TriggerKeys { get; set; }
    public IReadOnlyCollection<string>? Groups { get; set; }
}

public sealed class UnscheduleJobsRequest
{
    public IReadOnlyCollection<KeyDto>? TriggerKeys { get; set; }
}

public sealed class UpdateTriggerDetailsRequest
{
    public required string Trigger { get; set; }

    /// <summary>
    /// OriginalKey travels alongside the new trigger text, so the trigger's key can change in the
    /// same request.
    /// </summary>
    public required string OriginalKey { get; set; }
}

public sealed class AffectedGroupsResponse
{
    public required IReadOnlyCollection<string> Groups { get; set; }
}

/// <summary>
/// Positional record: System.Text.Json fills Jobs through the primary constructor, so the JSON
/// property must match the parameter name.
/// </summary>
public sealed record AppliedJobKeysResponse(KeyDto[] Jobs);

public sealed record AppliedTriggerKeysResponse(KeyDto[] Triggers);

public sealed class BackfillResponse
{
    public required bool Backfilled { get; set; }
}

public sealed class ClusterNodeDto
{
    public required string Id { get; set; }
    /// <summary>
    /// All three fields are required, so a node entry without a leader flag or a check-in time is
    /// rejected.
    /// </summary>
    public required bool IsLeader { get; set; }
    public required DateTimeOffset LastCheckin { get; set; }
}

public sealed class ExecutionHistoryEntryDto
{
    public required string FireInstanceId { get; set; }

    public required string Outcome { get; set; }

    public required DateTimeOffset ScheduledFireTimeUtc { get; set; }
    public required DateTimeOffset FireTimeUtc { get; set; }
    public required DateTimeOffset JobRunTimeUtc { get; set; }
    /// <summary>
    /// JobRunTime is a TimeSpan, which System.Text.Json writes as a constant-format string such as
    /// "00:00:01.5000000" and not as a number.
    /// </summary>
    public required TimeSpan JobRunTime { get; set; }

    /// <summary>
    /// The exception and cancellation fields are nullable and may be absent, while every timing
    /// field above is required.
    /// </summary>
    public string? ExceptionMessage { get; set; }
    public string? ExceptionDetails { get; set; }
    public string? CancellationReason { get; set; }
}

public sealed class ExecutionLimitsResponse
{
    public required int MaxConcurrentExecutions { get; set; }
    public required int MaxConcurrentExecutionsPerJob { get; set; }
}

public sealed class ExecutionStatisticsDto
{
    public required long SuccessCount { get; set; }
    public required long FailureCount { get; set; }
    public required long CancelledCount { get; set; }
    public required long CurrentlyExecutingCount { get; set; }
    public required TimeSpan LongestJobRunTime { get; set; }
}

public sealed class ExistsResponse
{
    public required bool Exists { get; set; }
}

public sealed class FireInstanceLogResponse
{
    /// <summary>
    /// All three are required, so Succeeded and Reason must still be sent when ResultAvailable is
    /// false.
    /// </summary>
    public required bool ResultAvailable { get; set; }
    public required bool Succeeded { get; set; }
    public required string Reason { get; set; }
}

public sealed class GroupPausedResponse
{
    public required bool Paused { get; set; }
}

public sealed class JobDetailDto
{
    public required string Id { get; set; }
    public required string JobType { get; set; }

    public required string Serialized { get; set; }
}

public sealed class JobRunStatusDto
{
    public required string Id { get; set; }
    public required string GroupName { get; set; }
    /// <summary>
    /// OperationalState serializes using whatever converter that type carries, or as its number if
    /// it has none.
    /// </summary>
    public required OperationalState State { get; set; }
}

public sealed class MisfireHistoryEntryDto
{
    public required string TriggerName { get; set; }
    public required string TriggerGroup { get; set; }

    public required string Outcome { get; set; }

    public required DateTimeOffset MisfiredAt { get; set; }
    /// <summary>
    /// RecoveredAt and NextFireTime may be null, while MisfiredAt must always be present.
    /// </summary>
    public DateTimeOffset? RecoveredAt { get; set; }
    public DateTimeOffset? NextFireTime { get; set; }
}

public sealed class MisfireCountResponse
{
    public required long Count { get; set; }
}

public sealed class OperationAppliedResponse
{
    public required bool Applied { get; set; }
}

/// <summary>
/// TotalItemCount counts every matching item, independent of Items.Length, which holds only the
/// returned slice. For example, 250 matches fetched 50 at a time give TotalItemCount 250 and 50
/// Items. Each closed T needs its own entry on the context below.
/// </summary>
public sealed class PagedResultDto<T>
{
    public required int TotalItemCount { get; set; }
    public required T[] Items { get; set; }
}

public sealed class ProblemDetailsDto
{
    public string? Type { get; set; }
    public string? Title { get; set; }
    public int? Status { get; set; }
    public string? Detail { get; set; }
    public string? Instance { get; set; }
    /// <summary>
    /// Extensions gathers extra members. On deserialization, System.Text.Json turns each object
    /// value into a JsonElement rather than a CLR primitive.
    /// </summary>
    public IDictionary<string, object?>? Extensions { get; set; }
}

public sealed class RescheduleJobResponse
{
    /// <summary>
    /// required on a nullable type means the property must appear in the JSON, but its value may be
    /// null.
    /// </summary>
    public required DateTimeOffset? FirstFireTime { get; set; }
}

public sealed class ScheduleJobResponse
{
    public required string TriggerName { get; set; }
    public required string TriggerGroup { get; set; }
    /// <summary>
    /// The trigger name and group are required strings, while FirstFireTime must be present but may
    /// be null.
    /// </summary>
    public required DateTimeOffset? FirstFireTime { get; set; }
}

public sealed class SchedulerContextDto
{
    /// <summary>
    /// Values behaves like Extensions: deserialized object entries become JsonElement instances.
    /// </summary>
    public required IDictionary<string, object?> Values { get; set; }
}

public sealed class SchedulerDto
{
    public required string SchedulerInstanceId { get; set; }
    public required string SchedulerName { get; set; }
    public required DateTimeOffset CurrentTimeUtc { get; set; }
    public required bool IsStarted { get; set; }
    public required bool IsClustered { get; set; }
    public required string JobFactoryType { get; set; }
    public required bool SupportsPersistence { get; set; }
    public required int ThreadPoolSize { get; set; }
    public required string ThreadPoolType { get; set; }
    public required string Version { get; set; }
}

public sealed class SchedulerEvent
{
    /// <summary>
    /// Kind is an object, not an enum. Its string Kind holds the discriminator, and the nullable
    /// fields there and here hold only the details relevant to that kind.
    /// </summary>
    public required SchedulerEventKind Kind { get; set; }
    public string? JobKey { get; set; }
    public string? TriggerKey { get; set; }
    public string? CalendarName { get; set; }
    public string? Group { get; set; }
    public string? Target { get; set; }
    public string? TriggerState { get; set; }
    public string? JobState { get; set; }
}

public sealed class SchedulerEventKind
{
    /// <summary>
    /// The only required field. Job, Trigger, Misfire, Status and CalendarName are filled only when
    /// they apply.
    /// </summary>
    public required string Kind { get; set; }

    public string? Job { get; set; }
    public string? Trigger { get; set; }
    public string? Misfire { get; set; }
    public string? Status { get; set; }
    public string? CalendarName { get; set; }
}

public sealed class SchedulerHeaderDto
{
    public required string SchedulerInstanceId { get; set; }
    public required string SchedulerName { get; set; }
    public required bool IsRemote { get; set; }
}

public sealed class TriggerFireTimesResponse
{
    /// <summary>
    /// Entries are nullable, so a null slot can appear inside the array.
    /// </summary>
    public required DateTimeOffset?[] FireTimes { get; set; }
}

public sealed class TriggerRunStatusDto
{
    public required string Name { get; set; }
    public required string GroupName { get; set; }
    public required string JobType { get; set; }
    public required OperationalState State { get; set; }
    public required DateTimeOffset? NextFireTimeUtc { get; set; }
    public required DateTimeOffset? PreviousFireTimeUtc { get; set; }
}

public sealed class UpcomingFiresResponse
{
    /// <summary>
    /// Same element shape as TriggerFireTimesResponse, kept as a separate type with its own
    /// registration.
    /// </summary>
    public required DateTimeOffset?[] FireTimes { get; set; }
}

public sealed class AgentRequest
{
    /// <summary>
    /// All members are init-only, so a request is fixed once built. Id, Method and Path must be set
    /// in the initializer.
    /// </summary>
    public required string Id { get; init; }
    public required string Method { get; init; }
    public required string Path { get; init; }
    /// <summary>
    /// A byte[] is written as a base64 string in JSON. A null Body stays null.
    /// </summary>
    public byte[]? Body { get; init; }
    /// <summary>
    /// Timeout defaults to TimeSpan.Zero when not set.
    /// </summary>
    public TimeSpan Timeout { get; init; }
}

[JsonSerializable(typeof(AddCalendarRequest))]
[JsonSerializable(typeof(AddJobRequest))]
[JsonSerializable(typeof(BackfillRequest))]
[JsonSerializable(typeof(DeleteJobsRequest))]
[JsonSerializable(typeof(JobKeySetPauseRequest))]
[JsonSerializable(typeof(JobKeySetRequest))]
[JsonSerializable(typeof(KeyDto[]))]
[JsonSerializable(typeof(PauseRequest))]
[JsonSerializable(typeof(RescheduleJobRequest))]
[JsonSerializable(typeof(ScheduleJobRequest))]
[JsonSerializable(typeof(ScheduleJobsRequest))]
[JsonSerializable(typeof(SetExecutionLimitsRequest))]
[JsonSerializable(typeof(TriggerJobRequest))]
[JsonSerializable(typeof(TriggerKeySetPauseRequest))]
[JsonSerializable(typeof(TriggerKeySetRequest))]
[JsonSerializable(typeof(UnscheduleJobsRequest))]
[JsonSerializable(typeof(UpdateTriggerDetailsRequest))]
[JsonSerializable(typeof(AffectedGroupsResponse))]
[JsonSerializable(typeof(AppliedJobKeysResponse))]
[JsonSerializable(typeof(AppliedTriggerKeysResponse))]
[JsonSerializable(typeof(BackfillResponse))]
[JsonSerializable(typeof(ClusterNodeDto[]))]
[JsonSerializable(typeof(ExecutionHistoryEntryDto))]
[JsonSerializable(typeof(ExecutionLimitsResponse))]
[JsonSerializable(typeof(ExecutionStatisticsDto))]
[JsonSerializable(typeof(ExistsResponse))]
[JsonSerializable(typeof(FireInstanceLogResponse))]
[JsonSerializable(typeof(GroupPausedResponse))]
[JsonSerializable(typeof(JobDetailDto))]
[JsonSerializable(typeof(JobDetailDto[]))]
[JsonSerializable(typeof(JobRunStatusDto))]
[JsonSerializable(typeof(JobRunStatusDto[]))]
[JsonSerializable(typeof(MisfireCountResponse))]
[JsonSerializable(typeof(OperationAppliedResponse))]
[JsonSerializable(typeof(PagedResultDto<ExecutionHistoryEntryDto>))]
[JsonSerializable(typeof(PagedResultDto<FireInstanceDto>))]
[JsonSerializable(typeof(PagedResultDto<JobGroupDto>))]
[JsonSerializable(typeof(PagedResultDto<JobHeaderDto>))]
[JsonSerializable(typeof(PagedResultDto<JobRunStatusDto>))]
[JsonSerializable(typeof(PagedResultDto<MisfireHistoryEntryDto>))]
[JsonSerializable(typeof(PagedResultDto<string>))]
[JsonSerializable(typeof(PagedResultDto<TriggerGroupDto>))]
[JsonSerializable(typeof(PagedResultDto<TriggerHeaderDto>))]
[JsonSerializable(typeof(PagedResultDto<TriggerRunStatusDto>))]
[JsonSerializable(typeof(ProblemDetailsDto))]
[JsonSerializable(typeof(RescheduleJobResponse))]
[JsonSerializable(typeof(ScheduleJobResponse))]
[JsonSerializable(typeof(SchedulerContextDto))]
[JsonSerializable(typeof(SchedulerDto))]
[JsonSerializable(typeof(SchedulerEvent))]
[JsonSerializable(typeof(SchedulerEventKind))]
[JsonSerializable(typeof(SchedulerHeaderDto[]))]
[JsonSerializable(typeof(TriggerFireTimesResponse))]
[JsonSerializable(typeof(TriggerRunStatusDto))]
[JsonSerializable(typeof(TriggerRunStatusDto[]))]
[JsonSerializable(typeof(TriggerStateDto))]
[JsonSerializable(typeof(UpcomingFiresResponse))]
[JsonSerializable(typeof(AgentRegistration))]
[JsonSerializable(typeof(AgentRegistered))]
[JsonSerializable(typeof(AgentHeartbeat))]
[JsonSerializable(typeof(AgentRequest))]
[JsonSerializable(typeof(AgentAnswer))]
[JsonSerializable(typeof(ICalendar))]
[JsonSerializable(typeof(ITrigger))]
[JsonSerializable(typeof(List<ITrigger>))]
[JsonSourceGenerationOptions(GenerationMode = JsonSourceGenerationMode.Metadata)]
internal sealed partial class HttpApiJsonContext : JsonSerializerContext;
