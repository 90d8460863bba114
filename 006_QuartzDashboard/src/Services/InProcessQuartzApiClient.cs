/*
 * Resolves schedulers of this process by name through SchedulerRepository and answers the
 * dashboard's scheduler, cluster, job, job group and calendar calls from them. Find is the path
 * most calls share: it looks up the name, throws SchedulerException when none matches, casts the
 * result to StdScheduler and passes it through Recording before use. Key and group lists are
 * sorted ordinally and filtered, then handed to PagedResult.Of with the query's Skip and Take. A
 * job group's pause state comes from the triggers of all its jobs, collected by TriggersOf and
 * judged by IsPaused. Complete triggers are ignored in that judgement.
 */
using Quartz.Impl;

namespace Quartz.Dashboard.Services;

/// <summary>
/// <see cref="IQuartzApiClient"/> over the schedulers of this process, found by name in the
/// <see cref="SchedulerRepository"/>.
/// </summary>
public partial class InProcessQuartzApiClient : IQuartzApiClient
{
    /// <summary>
    /// Read once from the assembly that declares IScheduler, falling back to "unknown" when it
    /// carries no version.
    /// </summary>
    private static readonly string Version = typeof(IScheduler).Assembly.GetName().Version?.ToString() ?? "unknown";

    public ValueTask<List<SchedulerHeaderDto>> GetSchedulers()
    {
        // Listing uses LookupAll directly instead of Find, so it does not start recording on the
        // schedulers it lists. Each scheduler's name fills both of the first two fields of its
        // header.
        var schedulers = SchedulerRepository.Instance.LookupAll()
            .OrderBy(scheduler => scheduler.SchedulerName, StringComparer.Ordinal)
            .Select(scheduler => new SchedulerHeaderDto(
                scheduler.SchedulerName,
                scheduler.SchedulerName,
                scheduler.SchedulerInstanceId,
                SchedulerOrigin.Local,
                StatusOf(scheduler),
                IsCreated: true,
                IsWindow: false,
                Target: null))
            .ToList();
        return ValueTask.FromResult(schedulers);
    }

    public ValueTask<SchedulerDetailDto> GetScheduler(string schedulerName)
    {
        var scheduler = Find(schedulerName);
        // The job store type reported here is the scheduler's own type, using the
        // assembly-qualified name and falling back to the short name.
        var detail = new SchedulerDetailDto(
            StatusOf(scheduler),
            Persistent: false,
            Clustered: false,
            JobStoreTypeName: scheduler.GetType().AssemblyQualifiedName ?? scheduler.GetType().Name,
            ThreadPoolTypeName: scheduler.ThreadPoolType.AssemblyQualifiedName,
            ThreadPoolSize: scheduler.ThreadPoolSize,
            scheduler.RunningSince,
            scheduler.JobsExecuted,
            Version,
            scheduler.SchedulerInstanceId);
        return ValueTask.FromResult(detail);
    }

    /// <summary>
    /// A scheduler without a clustered store is one node: itself.
    /// </summary>
    public ValueTask<IReadOnlyList<ClusterNodeDto>> QueryClusterNodes(string schedulerName)
    {
        var scheduler = Find(schedulerName);
        // The single node's check-in time is the moment of this call, and its state is always OK.
        IReadOnlyList<ClusterNodeDto> nodes =
            [new ClusterNodeDto(scheduler.SchedulerInstanceId, DateTimeOffset.UtcNow, null, ClusterNodeState.OK, IsCurrentNode: true)];
        return ValueTask.FromResult(nodes);
    }

    public ValueTask<PagedResult<JobKeyDto>> QueryJobs(string schedulerName, DashboardJobQuery query)
    {
        // Both filters ignore case and match everything when null or empty. Sorting by group, then
        // name, fixes the order that Skip and Take count through.
        var keys = Find(schedulerName).GetJobKeys()
            .Where(key => Contains(key.Group, query.GroupContains) && Contains(key.Name, query.NameContains))
            .OrderBy(key => key.Group, StringComparer.Ordinal)
            .ThenBy(key => key.Name, StringComparer.Ordinal)
            .Select(key => new JobKeyDto(key.Group, key.Name))
            .ToList();
        return ValueTask.FromResult(PagedResult<JobKeyDto>.Of(keys, query.Skip, query.Take));
    }

    /// <summary>
    /// A group counts as paused when all of its triggers that may still fire are paused.
    /// </summary>
    public ValueTask<PagedResult<GroupDto>> QueryJobGroups(string schedulerName, DashboardGroupQuery query)
    {
        var scheduler = Find(schedulerName);
        // Each group's pause state is judged over the triggers of all its jobs. A group with no
        // triggers, or only complete ones, is reported as not paused.
        var groups = scheduler.GetJobKeys()
            .GroupBy(key => key.Group, StringComparer.Ordinal)
            .OrderBy(group => group.Key, StringComparer.Ordinal)
            .Select(group => new GroupDto(group.Key, IsPaused(scheduler, TriggersOf(scheduler, group))))
            .Where(group => query.Paused is null || group.Paused == query.Paused)
            .ToList();
        return ValueTask.FromResult(PagedResult<GroupDto>.Of(groups, query.Skip, query.Take));
    }

    /// <summary>
    /// The newest pause kept for the triggers of a paused group.
    /// </summary>
    public ValueTask<PauseInfo?> GetJobGroupPause(string schedulerName, string group)
    {
        var scheduler = Find(schedulerName);
        // The group name must match exactly. The trigger list is built once and reused for both
        // the pause check and the pause lookup.
        var triggers = TriggersOf(scheduler, scheduler.GetJobKeys().Where(key => key.Group == group));
        PauseInfo? pause = null;
        if (IsPaused(scheduler, triggers))
        {
            // Triggers without stored pause info are skipped. Among the rest, the one with the
            // latest PausedAtUtc wins, and the result is null when none has pause info.
            pause = triggers.Select(trigger => scheduler.GetTriggerPause(trigger.Key))
                .OfType<PauseInfo>()
                .MaxBy(info => info.PausedAtUtc);
        }
        return ValueTask.FromResult(pause);
    }

    public ValueTask<bool> PauseJobWith(string schedulerName, JobKeyDto job, PauseDetails details)
    {
        var scheduler = Find(schedulerName);
        var key = new JobKey(job.Name, job.Group);
        // A missing job gives false, matching the interface's rule for methods that return a bool.
        if (!scheduler.CheckExists(key))
        {
            return ValueTask.FromResult(false);
        }

        // The pause is stamped with the current UTC time and the caller's reason and requester.
        scheduler.PauseJob(key, new PauseInfo(details.Reason, details.RequestedBy, DateTimeOffset.UtcNow));
        return ValueTask.FromResult(true);
    }

    public ValueTask<bool> ResumeJob(string schedulerName, JobKeyDto job)
    {
        var scheduler = Find(schedulerName);
        var key = new JobKey(job.Name, job.Group);
        if (!scheduler.CheckExists(key))
        {
            return ValueTask.FromResult(false);
        }

        scheduler.ResumeJob(key);
        return ValueTask.FromResult(true);
    }

    public ValueTask TriggerJob(string schedulerName, JobKeyDto job, JobDataMap? data = null)
    {
        // A null data map is passed through unchanged.
        Find(schedulerName).TriggerJob(new JobKey(job.Name, job.Group), data);
        return ValueTask.CompletedTask;
    }

    public ValueTask<bool> DeleteJob(string schedulerName, JobKeyDto job)
        => ValueTask.FromResult(Find(schedulerName).DeleteJob(new JobKey(job.Name, job.Group)));

    public ValueTask<JobDetailDto?> GetJobDetail(string schedulerName, JobKeyDto job)
    {
        var detail = Find(schedulerName).GetJobDetail(new JobKey(job.Name, job.Group));
        // A missing job gives null. RequestsRecovery is reported as false for every job, and the
        // job's data is placed in a new JobDataMap.
        var dto = detail is null
            ? null
            : new JobDetailDto(
                detail.Key.Name,
                detail.Key.Group,
                detail.JobType.FullName ?? detail.JobType.Name,
                detail.Description,
                detail.Durable,
                RequestsRecovery: false,
                detail.ConcurrentExecutionDisallowed,
                detail.PersistJobDataAfterExecution,
                new JobDataMap(detail.JobDataMap));
        return ValueTask.FromResult(dto);
    }

    public ValueTask<IEnumerable<TriggerHeaderDto>> GetTriggersOfJob(string schedulerName, JobKeyDto job)
    {
        var scheduler = Find(schedulerName);
        // Sorted by group, then name, ordinally. Each trigger's state is read separately while its
        // header is built.
        var headers = scheduler.GetTriggersOfJob(new JobKey(job.Name, job.Group))
            .OrderBy(trigger => trigger.Key.Group, StringComparer.Ordinal)
            .ThenBy(trigger => trigger.Key.Name, StringComparer.Ordinal)
            .Select(trigger => HeaderOf(scheduler, trigger, scheduler.GetTriggerState(trigger.Key)))
            .ToList();
        return ValueTask.FromResult<IEnumerable<TriggerHeaderDto>>(headers);
    }

    public ValueTask<List<string>> GetCalendarNames(string schedulerName)
        => ValueTask.FromResult(Find(schedulerName).GetCalendarNames().Order(StringComparer.Ordinal).ToList());

    public ValueTask<ICalendar?> GetCalendar(string schedulerName, string name)
        => ValueTask.FromResult(Find(schedulerName).GetCalendar(name));

    public ValueTask AddCalendar(string schedulerName, AddCalendarRequest request)
    {
        // Replace and UpdateTriggers are passed through to AddCalendar unchanged.
        Find(schedulerName).AddCalendar(request.Name, request.Calendar, request.Replace, request.UpdateTriggers);
        return ValueTask.CompletedTask;
    }

    public ValueTask<bool> DeleteCalendar(string schedulerName, string name)
        => ValueTask.FromResult(Find(schedulerName).DeleteCalendar(name));

    private StdScheduler Find(string schedulerName)
        => Recording((StdScheduler) (SchedulerRepository.Instance.Lookup(schedulerName)
           ?? throw new SchedulerException($"No scheduler named '{schedulerName}' runs in this process.")));

    private static SchedulerStatus StatusOf(IScheduler scheduler)
    {
        // Shutdown is checked first, then whether the scheduler has started. Only a started
        // scheduler is told apart as Standby or Running.
        if (scheduler.IsShutdown)
        {
            return SchedulerStatus.Shutdown;
        }
        if (!scheduler.IsStarted)
        {
            return SchedulerStatus.Created;
        }
        return scheduler.InStandbyMode ? SchedulerStatus.Standby : SchedulerStatus.Running;
    }

    private static bool Contains(string value, string? part)
        => string.IsNullOrEmpty(part) || value.Contains(part, StringComparison.OrdinalIgnoreCase);

    private static List<ITrigger> TriggersOf(IScheduler scheduler, IEnumerable<JobKey> jobs)
        => jobs.SelectMany(scheduler.GetTriggersOfJob).ToList();

    /// <summary>
    /// Triggers that are complete never fire again and do not count.
    /// </summary>
    private static bool IsPaused(IScheduler scheduler, List<ITrigger> triggers)
    {
        // Complete states are dropped first.
        var states = triggers.Select(trigger => scheduler.GetTriggerState(trigger.Key))
            .Where(state => state != TriggerState.Complete)
            .ToList();
        // Without the count check, All would return true on an empty list. So states Paused and
        // Complete give paused, Complete alone gives not paused, and Paused with Normal gives not
        // paused.
        return states.Count > 0 && states.All(state => state == TriggerState.Paused);
    }
}
