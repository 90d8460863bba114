using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Quartz.HttpApiContract;

/// <summary>
/// Source-generated <see cref="JsonSerializerContext"/> for the HTTP API contract DTOs.
/// </summary>
[JsonSourceGenerationOptions(
    GenerationMode = JsonSourceGenerationMode.Metadata)]
// Request DTOs
[JsonSerializable(typeof(ScheduleJobRequest))]
[JsonSerializable(typeof(ScheduleJobsRequest))]
[JsonSerializable(typeof(UnscheduleJobsRequest))]
[JsonSerializable(typeof(TriggerJobRequest))]
[JsonSerializable(typeof(PauseRequest))]
[JsonSerializable(typeof(JobKeySetRequest))]
[JsonSerializable(typeof(TriggerKeySetRequest))]
[JsonSerializable(typeof(JobKeySetPauseRequest))]
[JsonSerializable(typeof(TriggerKeySetPauseRequest))]
[JsonSerializable(typeof(AddJobRequest))]
[JsonSerializable(typeof(DeleteJobsRequest))]
[JsonSerializable(typeof(AddCalendarRequest))]
[JsonSerializable(typeof(SetExecutionLimitsRequest))]
[JsonSerializable(typeof(RescheduleJobRequest))]
[JsonSerializable(typeof(UpdateTriggerDetailsRequest))]
[JsonSerializable(typeof(BackfillRequest))]
// Response DTOs
[JsonSerializable(typeof(ScheduleJobResponse))]
[JsonSerializable(typeof(RescheduleJobResponse))]
[JsonSerializable(typeof(BackfillResponse))]
[JsonSerializable(typeof(GroupPausedResponse))]
[JsonSerializable(typeof(TriggerFireTimesResponse))]
[JsonSerializable(typeof(ExistsResponse))]
[JsonSerializable(typeof(UpcomingFiresResponse))]
[JsonSerializable(typeof(MisfireCountResponse))]
[JsonSerializable(typeof(OperationAppliedResponse))]
[JsonSerializable(typeof(AffectedGroupsResponse))]
[JsonSerializable(typeof(AppliedJobKeysResponse))]
[JsonSerializable(typeof(AppliedTriggerKeysResponse))]
[JsonSerializable(typeof(FireInstanceLogResponse))]
[JsonSerializable(typeof(ExecutionLimitsResponse))]
[JsonSerializable(typeof(ProblemDetailsDto))]
[JsonSerializable(typeof(SchedulerContextDto))]
[JsonSerializable(typeof(ClusterNodeDto[]))]
// Scheduler DTOs
[JsonSerializable(typeof(SchedulerDto))]
[JsonSerializable(typeof(SchedulerHeaderDto[]))]
[JsonSerializable(typeof(JobDetailDto))]
[JsonSerializable(typeof(JobDetailDto[]))]
[JsonSerializable(typeof(TriggerStateDto))]
[JsonSerializable(typeof(JobRunStatusDto))]
[JsonSerializable(typeof(JobRunStatusDto[]))]
[JsonSerializable(typeof(TriggerRunStatusDto))]
[JsonSerializable(typeof(TriggerRunStatusDto[]))]
[JsonSerializable(typeof(ExecutionHistoryEntryDto))]
[JsonSerializable(typeof(ExecutionStatisticsDto))]
[JsonSerializable(typeof(SchedulerEvent))]
[JsonSerializable(typeof(SchedulerEventKind))]
[JsonSerializable(typeof(KeyDto[]))]
// Paged results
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
// Triggers and calendars
[JsonSerializable(typeof(ICalendar))]
[JsonSerializable(typeof(ITrigger))]
[JsonSerializable(typeof(List<ITrigger>))]
// Process agents
[JsonSerializable(typeof(AgentRegistration))]
[JsonSerializable(typeof(AgentRegistered))]
[JsonSerializable(typeof(AgentHeartbeat))]
[JsonSerializable(typeof(AgentRequest))]
[JsonSerializable(typeof(AgentAnswer))]
internal sealed partial class HttpApiJsonContext : JsonSerializerContext;
