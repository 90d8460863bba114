/*
 * Carries out the dashboard's lifecycle, in-flight firing, history, misfire and execution-limit
 * calls against a StdScheduler of this process, each resolved by name through Find. Find also
 * passes the held service provider to the scheduler's RecordExecutionHistory through Recording.
 * Lifecycle calls run synchronously and return completed tasks. Queries filter the scheduler's
 * live firings, or the entries of its InMemoryExecutionHistoryStore, map them to dashboard records
 * and hand the list to PagedResult.Of. Every history call goes through HistoryOf, which throws
 * NotSupportedException when the scheduler keeps its history in any other store.
 */
using Quartz.Impl;

namespace Quartz.Dashboard.Services;

/// <summary>
/// Lifecycle, firings in flight, history and execution groups of the schedulers of this process. Each
/// scheduler the dashboard finds records its runs into the history the services hold.
/// </summary>
public partial class InProcessQuartzApiClient
{
    /// <summary>
    /// The service provider handed to RecordExecutionHistory each time Find resolves a scheduler.
    /// </summary>
    private readonly IServiceProvider _services;

    public InProcessQuartzApiClient(IServiceProvider services)
    {
        _services = services;
    }

    public ValueTask Start(string schedulerName)
    {
        // Find throws SchedulerException for an unknown name, so each of these calls throws for a
        // missing scheduler, as the interface expects of methods that return a plain ValueTask.
        Find(schedulerName).Start();
        return ValueTask.CompletedTask;
    }

    public ValueTask Standby(string schedulerName)
    {
        Find(schedulerName).Standby();
        return ValueTask.CompletedTask;
    }

    public ValueTask Shutdown(string schedulerName)
    {
        Find(schedulerName).Shutdown();
        return ValueTask.CompletedTask;
    }

    public ValueTask PauseAllWith(string schedulerName, PauseDetails details)
    {
        // The pause is stamped with the current UTC time. Reason and requester come from the
        // caller's details, for example those built by DashboardActionLog.PauseDetailsFor.
        Find(schedulerName).PauseAll(new PauseInfo(details.Reason, details.RequestedBy, DateTimeOffset.UtcNow));
        return ValueTask.CompletedTask;
    }

    public ValueTask ResumeAll(string schedulerName)
    {
        Find(schedulerName).ResumeAll();
        return ValueTask.CompletedTask;
    }

    public ValueTask<PagedResult<FireInstanceDto>> QueryFireInstances(string schedulerName, DashboardFireInstanceQuery query)
    {
        // A null State keeps firings in every state. A firing with no execution group gets an
        // empty string rather than null.
        var firings = Find(schedulerName).QueryFireInstances()
            .Where(firing => query.State is null || firing.State == query.State)
            .Select(firing => new FireInstanceDto(
                firing.FireInstanceId,
                new TriggerKeyDto(firing.TriggerKey.Group, firing.TriggerKey.Name),
                new JobKeyDto(firing.JobKey.Group, firing.JobKey.Name),
                firing.SchedulerInstanceId,
                firing.State,
                firing.FireTimeUtc,
                firing.ScheduledFireTimeUtc,
                firing.ExecutionGroup ?? string.Empty)
            {
                Progress = firing.Progress,
                ProgressMessage = firing.ProgressMessage
            })
            .ToList();
        // The query has no Skip, so the page always starts at the first firing and only Take
        // limits it.
        return ValueTask.FromResult(PagedResult<FireInstanceDto>.Of(firings, 0, query.Take));
    }

    public ValueTask<bool> InterruptFireInstance(string schedulerName, string fireInstanceId)
        => ValueTask.FromResult(Find(schedulerName).InterruptFireInstance(fireInstanceId));

    public ValueTask<PagedResult<DashboardHistoryEntry>> QueryExecutions(DashboardHistoryQuery query)
    {
        // Filters run in sequence. The instance id must match exactly when one is given. The job
        // and trigger filters match part of the key's display text, ignoring case. FailedFinally
        // true keeps only runs whose Succeeded is false, while null or false keeps every run.
        var entries = HistoryOf(query.SchedulerName!).Executions(query.SchedulerName!)
            .Where(entry => (query.SchedulerInstanceId is null || entry.SchedulerInstanceId == query.SchedulerInstanceId)
                            && KeyContains(entry.JobKey.Group, entry.JobKey.Name, query.JobFilter)
                            && KeyContains(entry.TriggerKey.Group, entry.TriggerKey.Name, query.TriggerFilter)
                            && (query.FailedFinally is not true || !entry.Succeeded))
            .Select(ToDashboardEntry)
            .ToList();
        var page = PagedResult<DashboardHistoryEntry>.Of(entries, query.Skip, query.Take);
        // When the caller did not ask for a total, the page is copied with TotalCount cleared.
        return ValueTask.FromResult(query.IncludeTotalCount ? page : page with { TotalCount = null });
    }

    public ValueTask<DashboardHistoryEntry?> GetExecution(string schedulerName, string entryId)
    {
        // A linear search through the scheduler's whole history by EntryId, giving null when no
        // entry has that id.
        var entry = HistoryOf(schedulerName).Executions(schedulerName).FirstOrDefault(entry => entry.EntryId == entryId);
        return ValueTask.FromResult(entry is null ? null : ToDashboardEntry(entry));
    }

    public ValueTask<PagedResult<DashboardMisfireEntry>> QueryMisfires(DashboardMisfireQuery query)
    {
        // The same instance and trigger filters as for executions. The misfire query has no Skip,
        // so paging starts at the first entry.
        var misfires = HistoryOf(query.SchedulerName!).Misfires(query.SchedulerName!)
            .Where(misfire => (query.SchedulerInstanceId is null || misfire.SchedulerInstanceId == query.SchedulerInstanceId)
                              && KeyContains(misfire.TriggerGroup, misfire.TriggerName, query.TriggerFilter))
            .Select(misfire => new DashboardMisfireEntry(
                misfire.TriggerGroup,
                misfire.TriggerName,
                new JobKeyDto(misfire.JobKey.Group, misfire.JobKey.Name),
                misfire.SchedulerInstanceId,
                misfire.ScheduledFireTimeUtc,
                misfire.MisfiredAtUtc,
                misfire.Reason))
            .ToList();
        return ValueTask.FromResult(PagedResult<DashboardMisfireEntry>.Of(misfires, 0, query.Take));
    }

    public ValueTask<int> CountMisfires(string schedulerName, DateTimeOffset sinceUtc)
        => ValueTask.FromResult(HistoryOf(schedulerName).Misfires(schedulerName).Count(misfire => misfire.MisfiredAtUtc >= sinceUtc));

    /// <summary>
    /// The in-memory scheduler runs every group without a limit.
    /// </summary>
    public ValueTask<ExecutionLimitsDto> GetExecutionLimits(string schedulerName)
    {
        // Called only so that an unknown name throws and the scheduler starts recording. The
        // answer is an empty limit map, no trigger-group fallback, and CanReport true.
        Find(schedulerName);
        return ValueTask.FromResult(new ExecutionLimitsDto(new Dictionary<string, DashboardExecutionLimit>(), false, true));
    }

    /// <summary>
    /// Has the scheduler record its runs, once the dashboard has found it.
    /// </summary>
    private StdScheduler Recording(StdScheduler scheduler)
    {
        // Runs on every Find, so every call that resolves a scheduler passes through here before
        // it touches the scheduler.
        scheduler.RecordExecutionHistory(_services);
        return scheduler;
    }

    private InMemoryExecutionHistoryStore HistoryOf(string schedulerName)
        => Find(schedulerName).ExecutionHistory as InMemoryExecutionHistoryStore
           ?? throw new NotSupportedException($"Scheduler '{schedulerName}' keeps no execution history.");

    private static bool KeyContains(string group, string name, string? part)
        => Contains(DisplayValueHelper.FormatKey(group, name), part);

    private static DashboardHistoryEntry ToDashboardEntry(ExecutionHistoryEntry entry)
        => new(
            entry.EntryId,
            entry.JobKey.Group,
            entry.JobKey.Name,
            entry.TriggerKey.Group,
            entry.TriggerKey.Name,
            entry.SchedulerInstanceId,
            entry.FiredAtUtc,
            entry.RunTime,
            entry.Succeeded,
            entry.ExceptionMessage)
        {
            RetryScheduled = entry.RetryScheduled,
            RetryAttempt = entry.RetryAttempt
        };
}
