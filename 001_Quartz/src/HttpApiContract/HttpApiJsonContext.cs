/*
 * Declares compile-time JSON metadata for the types the HTTP API exchanges: request bodies,
 * responses, paged results, agent messages, and the scheduler's calendar and trigger interfaces.
 * The System.Text.Json source generator completes this partial class with one JsonTypeInfo
 * property per listed type and a Default instance. Serialization code can then pass this context
 * to JsonSerializer instead of relying on runtime reflection. A type that is not listed here has
 * no metadata in this context, so adding a new DTO to the contract also means adding an attribute
 * line for it below. The class is internal, so only code in this assembly can use it directly.
 */
using System.Text.Json.Serialization;

namespace Quartz.HttpApiContract
{
    // Metadata mode makes the generator emit type descriptions only, with no fast-path writer
    // methods, so both serializing and deserializing go through JsonSerializer using those
    // descriptions. The generator cannot handle an open generic, so each closed generic needs its
    // own entry; that is why PagedResultDto appears once for each item type, including string.
    // Array roots such as JobDetailDto[] and TriggerRunStatusDto[] are listed beside their element
    // types, which gives each its own typed property for payloads whose top-level value is an
    // array. Keeping the list alphabetical within requests, then responses, then agent messages
    // makes a missing entry easier to spot.
    [JsonSourceGenerationOptions(GenerationMode = global::System.Text.Json.Serialization.JsonSourceGenerationMode.Metadata)]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.AddCalendarRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.AddJobRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.BackfillRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.DeleteJobsRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.JobKeySetPauseRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.JobKeySetRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.KeyDto[]))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.PauseRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.RescheduleJobRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.ScheduleJobRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.ScheduleJobsRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.SetExecutionLimitsRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.TriggerJobRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.TriggerKeySetPauseRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.TriggerKeySetRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.UnscheduleJobsRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.UpdateTriggerDetailsRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.AffectedGroupsResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.AppliedJobKeysResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.AppliedTriggerKeysResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.BackfillResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.ClusterNodeDto[]))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.ExecutionHistoryEntryDto))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.ExecutionLimitsResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.ExecutionStatisticsDto))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.ExistsResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.FireInstanceLogResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.GroupPausedResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.JobDetailDto))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.JobDetailDto[]))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.JobRunStatusDto))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.JobRunStatusDto[]))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.MisfireCountResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.OperationAppliedResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.ExecutionHistoryEntryDto>))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.FireInstanceDto>))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.JobGroupDto>))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.JobHeaderDto>))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.JobRunStatusDto>))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.MisfireHistoryEntryDto>))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.PagedResultDto<string>))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerGroupDto>))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerHeaderDto>))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.PagedResultDto<global::Quartz.HttpApiContract.TriggerRunStatusDto>))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.ProblemDetailsDto))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.RescheduleJobResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.ScheduleJobResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.SchedulerContextDto))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.SchedulerDto))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.SchedulerEvent))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.SchedulerEventKind))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.SchedulerHeaderDto[]))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.TriggerFireTimesResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.TriggerRunStatusDto))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.TriggerRunStatusDto[]))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.TriggerStateDto))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.UpcomingFiresResponse))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.AgentRegistration))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.AgentRegistered))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.AgentHeartbeat))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.AgentRequest))]
    [JsonSerializable(typeof(global::Quartz.HttpApiContract.AgentAnswer))]
    [JsonSerializable(typeof(global::Quartz.ICalendar))]
    [JsonSerializable(typeof(global::Quartz.ITrigger))]
    [JsonSerializable(typeof(global::System.Collections.Generic.List<global::Quartz.ITrigger>))]
    internal sealed partial class HttpApiJsonContext : JsonSerializerContext
    {
    }
}
