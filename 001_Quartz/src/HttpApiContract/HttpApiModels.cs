using System.Globalization;
using System.Linq.Expressions;

namespace Quartz.HttpApiContract;

// Request DTOs.

/// <summary>
/// Selects jobs either by exact keys or by group pattern. Both members are nullable so a caller can
/// leave out the selector it does not use.
/// </summary>
public record JobKeySetRequest(IReadOnlyList<KeyDto>? Jobs, string? GroupMatch);

/// <summary>
/// Trigger-side twin of JobKeySetRequest: exact keys or a group pattern, each nullable.
/// </summary>
public record TriggerKeySetRequest(IReadOnlyList<KeyDto>? Triggers, string? GroupMatch);

/// <summary>Body of <c>POST /pause/jobs</c>.</summary>
/// <param name="Jobs">Exact jobs to pause. Use <c>null</c> with <paramref name="GroupMatch"/> to pause by group.</param>
/// <param name="GroupMatch">Glob pattern selecting job groups. Use <c>null</c> with <paramref name="Jobs"/> for exact jobs.</param>
public record JobKeySetPauseRequest(IReadOnlyList<KeyDto>? Jobs, string? GroupMatch);

public record TriggerKeySetPauseRequest(IReadOnlyList<KeyDto>? Triggers, string? GroupMatch);

public record DeleteJobsRequest(IReadOnlyList<KeyDto>? Jobs, string? GroupMatch);

public record PauseRequest(KeyDto Target);

/// <summary>Body of <c>POST /jobs/schedule</c>.</summary>
/// <param name="Job">Job detail to store.</param>
/// <param name="Trigger">Optional trigger to schedule with the job; omit for store-only.</param>
/// <param name="ReplaceExisting">When true, replace an existing job with the same key.</param>
/// <param name="StoreNonDurable">When true, store as a non-durable job.</param>
public record ScheduleJobRequest(JobDetailDto Job, ITrigger? Trigger, bool ReplaceExisting, bool StoreNonDurable);

public record RescheduleJobRequest(KeyDto TriggerKey, TriggerDto NewTrigger);

public record AddJobRequest(JobDetailDto Job, bool ReplaceExisting, bool StoreNonDurable);

/// <summary>
/// ReplaceExisting defaults to false, so a JSON body that leaves it out binds as false.
/// </summary>
public record ScheduleJobsRequest(IReadOnlyList<JobDetailDto> Jobs, IReadOnlyList<ITrigger> Triggers, bool ReplaceExisting = false);

public record AddCalendarRequest(string CalendarName, ICalendar? Calendar, bool ReplaceExisting, bool? UpdateTriggers);

public record UpdateTriggerDetailsRequest(KeyDto Trigger, ITrigger NewTrigger);

/// <summary>Body of <c>POST /jobs/unschedule</c>.</summary>
/// <param name="Triggers">Exact trigger keys to unschedule; may be empty.</param>
public record UnscheduleJobsRequest(KeyDto[] Triggers);

public record TriggerJobRequest(KeyDto Job, IDictionary<string, object?>? JobDataMap);

public record SetExecutionLimitsRequest(int? MaxConcurrent, int? MaxQueued);

/// <summary>Body of <c>POST /diagnostics/backfill</c>.</summary>
/// <param name="HistoricalWork">Target whose historical firings to replay.</param>
/// <param name="Start">Inclusive lower bound of the replay window.</param>
/// <param name="End">Inclusive upper bound of the replay window.</param>
/// <param name="Reason">Optional annotation stored on every historical firing recorded by one invocation.</param>
public record BackfillRequest(KeyDto HistoricalWork, DateTimeOffset Start, DateTimeOffset End, string? Reason);

// Response DTOs.

public record TriggerStateDto(TriggerState State, PauseDto? Pause = null, bool? DeclaredAtStartup = null);

public record TriggerRunStatusDto(
    KeyDto Trigger,
    DateTimeOffset LastFiredAtUtc,
    JobRunResult LastResult,
    TimeSpan LastDuration,
    string? LastSchedulerInstanceId,
    string? LastEntryId,
    string? LastSummary,
    DateTimeOffset? LastSucceededAtUtc,
    DateTimeOffset? LastFailedAtUtc,
    string? LastFailureMessage,
    int ConsecutiveFailures,
    long RunCount,
    long FailureCount,
    DateTimeOffset FirstFiredAtUtc);

/// <summary>Event record the server emits on its events channel.</summary>
public record SchedulerEvent(
    SchedulerEventKind Kind,
    string RequestRunId,
    DateTimeOffset OccurredAtUtc,
    Guid? CallerId = null,
    string? CallerName = null,
    string? SourceName = null,
    string? TriggerGroup = null,
    string? TriggerName = null,
    string? TriggerState = null,
    string? JobGroup = null,
    string? JobName = null,
    string? FailureSummary = null,
    IReadOnlyList<KeyDto>? AffectedTriggers = null,
    IReadOnlyList<FireTimeMappingDto>? FireTimeMappings = null,
    DateTimeOffset? PreviousFireTimeUtc = null,
    DateTimeOffset? NextFireTimeUtc = null,
    DateTimeOffset? ScheduledFireTimeUtc = null,
    DateTimeOffset? FireTimeUtc = null,
    DateTimeOffset? StartTimeUtc = null,
    DateTimeOffset? EndTimeUtc = null,
    DateTimeOffset? MisfireInstructionAssumedNowAt = null,
    int? MisfireInstruction = null,
    DateTimeOffset? NextFireTimeBeforeUtc = null,
    DateTimeOffset? NextFireTimeAfterUtc = null,
    int? ThreadPoolSize = null,
    string? ThreadPoolImplementation = null,
    int? MaxConcurrent = null,
    int? MaxQueued = null,
    IReadOnlyList<string>? Replayed = null,
    IReadOnlyList<string>? Skipped = null,
    int? TotalCount = null,
    int? SuccessCount = null,
    int? FailureCount = null)
{
    /// <summary>
    /// Get-only and not a constructor parameter, so System.Text.Json writes it but never assigns it
    /// from JSON. A deserialized event reports the reader's own ContractVersion.Current.Minor, not
    /// the sender's.
    /// </summary>
    public int Version { get; } = ContractVersion.Current.Minor;
}

/// <summary>Per-caller event filter keyed by job/trigger group pattern: administrators pass
/// unfiltered while non-administrators receive only events whose <see cref="SchedulerEvent.TriggerGroup"/> or
/// <see cref="SchedulerEvent.JobGroup"/> matches one of the caller's group filters.</summary>
public static partial class EventAccessPolicy
{
    /// <summary>
    /// Checks run in a fixed order and the first decisive one wins. Administrators pass first.
    /// Pause and resume by group admit on any of trigger group, job group or member trigger group.
    /// An empty-set unschedule admits on either group, or falls through. A non-null member list
    /// decides alone. Listener kinds are hidden. Last, every group present must match.
    /// </summary>
    public static bool IsVisibleTo(SchedulerEvent ev, bool isAdmin, IReadOnlyCollection<string> groupsFilter)
    {
        // Administrators skip every rule below, including the hiding of listener events.
        if (isAdmin) return true;

        // Group-keyed operation announcements carry SourceName (the operation) plus the group as
        // TriggerGroup or JobGroup; both are checked because unscheduling is keyed by triggers
        // while pausing/resuming is keyed by jobs. No members means a trigger-less job, whose
        // group is the job's group.
        if (ev.Kind is SchedulerEventKind.PauseJobsByGroup or SchedulerEventKind.ResumeJobsByGroup)
        {
            if (ev.TriggerGroup is not null && MatchesAny(ev.TriggerGroup, groupsFilter)) return true;
            if (ev.JobGroup is not null && MatchesAny(ev.JobGroup, groupsFilter)) return true;
            // Reached only when neither group matched. A null or empty member list yields false,
            // so these two kinds never reach the general rule at the end.
            return ev.AffectedTriggers?.Any(t => MatchesAny(t.Group, groupsFilter)) ?? false;
        }

        // Unlike the branch above, a miss here does not return false. It falls through to the
        // member-list and general rules.
        if (ev.Kind == SchedulerEventKind.UnscheduleJobsEmptySet)
        {
            // An empty-set announcement is keyed by the (non-matching) job group or has no job at
            // all, but its broadcast is the trigger-group enumeration, so admit on that.
            if (ev.TriggerGroup is not null && MatchesAny(ev.TriggerGroup, groupsFilter)) return true;
            if (ev.JobGroup is not null && MatchesAny(ev.JobGroup, groupsFilter)) return true;
        }

        // A per-key announcement may carry the affected-triggers member list. When present it is
        // the authoritative group concern: the announcement is visible iff ANY member group
        // matches, regardless of the announcement's primary TriggerGroup.
        if (ev.AffectedTriggers is not null)
            return ev.AffectedTriggers.Any(t => MatchesAny(t.Group, groupsFilter));

        // Listener announcements carry no group discriminator; they are administrative-only.
        if (ev.Kind is SchedulerEventKind.AddedJobListener or SchedulerEventKind.RemovedJobListener)
            return false;

        // A group the event does not carry places no restriction; a group it carries must match.
        var trigger = ev.TriggerGroup is null || MatchesAny(ev.TriggerGroup, groupsFilter);
        var job = ev.JobGroup is null || MatchesAny(ev.JobGroup, groupsFilter);
        // Both must hold. With TriggerGroup "reports", JobGroup "billing" and a filter that admits
        // only "reports", the event is hidden. With JobGroup null, it is visible.
        return trigger && job;
    }
}
