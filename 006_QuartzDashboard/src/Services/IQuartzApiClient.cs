namespace Quartz.Dashboard.Services;

/// <summary>
/// What the pages read from and do to the schedulers. Every method names the scheduler first.
/// A method returning <see cref="ValueTask"/> throws when its target is missing; one returning
/// <c>ValueTask&lt;bool&gt;</c> returns false for a target that no longer exists.
/// </summary>
public partial interface IQuartzApiClient
{
    ValueTask<List<SchedulerHeaderDto>> GetSchedulers();

    ValueTask<SchedulerDetailDto> GetScheduler(string schedulerName);

    ValueTask<IReadOnlyList<ClusterNodeDto>> QueryClusterNodes(string schedulerName);

    ValueTask<PagedResult<JobKeyDto>> QueryJobs(string schedulerName, DashboardJobQuery query);

    ValueTask<PagedResult<GroupDto>> QueryJobGroups(string schedulerName, DashboardGroupQuery query);

    /// <summary>
    /// The pause of a job group whose jobs are all paused; null otherwise.
    /// </summary>
    ValueTask<PauseInfo?> GetJobGroupPause(string schedulerName, string group);

    ValueTask<bool> PauseJobWith(string schedulerName, JobKeyDto job, PauseDetails details);

    ValueTask<bool> ResumeJob(string schedulerName, JobKeyDto job);

    /// <summary>
    /// Fires the job now; <paramref name="data"/> overrides entries of its data map for this run.
    /// </summary>
    ValueTask TriggerJob(string schedulerName, JobKeyDto job, JobDataMap? data = null);

    ValueTask<bool> DeleteJob(string schedulerName, JobKeyDto job);

    ValueTask<JobDetailDto?> GetJobDetail(string schedulerName, JobKeyDto job);

    ValueTask<IEnumerable<TriggerHeaderDto>> GetTriggersOfJob(string schedulerName, JobKeyDto job);

    ValueTask<List<string>> GetCalendarNames(string schedulerName);

    ValueTask<ICalendar?> GetCalendar(string schedulerName, string name);

    ValueTask AddCalendar(string schedulerName, AddCalendarRequest request);

    ValueTask<bool> DeleteCalendar(string schedulerName, string name);
}
