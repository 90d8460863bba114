namespace Quartz;

/// <summary>
/// Hands out schedulers.
/// </summary>
public interface ISchedulerFactory
{
    IScheduler GetScheduler();
}

/// <summary>
/// Holds jobs, triggers and calendars, and runs each job when one of its triggers fires.
/// </summary>
public interface IScheduler
{
    string SchedulerName { get; }

    string SchedulerInstanceId { get; }

    bool IsStarted { get; }

    bool InStandbyMode { get; }

    bool IsShutdown { get; }

    /// <summary>
    /// Starts firing triggers, or resumes after <see cref="Standby"/>.
    /// </summary>
    void Start();

    /// <summary>
    /// Stops firing triggers until <see cref="Start"/>; jobs already running go on.
    /// </summary>
    void Standby();

    /// <summary>
    /// Stops firing for good; the scheduler cannot be started again.
    /// </summary>
    void Shutdown(bool waitForJobsToComplete = false);

    /// <summary>
    /// Stores the job and the trigger, bound to it.
    /// </summary>
    /// <returns>The trigger's first fire time.</returns>
    DateTimeOffset ScheduleJob(IJobDetail jobDetail, ITrigger trigger);

    /// <summary>
    /// Stores a trigger for the stored job it names.
    /// </summary>
    DateTimeOffset ScheduleJob(ITrigger trigger);

    void AddJob(IJobDetail jobDetail, bool replace);

    /// <summary>
    /// Removes the job and its triggers.
    /// </summary>
    bool DeleteJob(JobKey jobKey);

    /// <summary>
    /// Removes the trigger, and its job when that is not durable and has no trigger left.
    /// </summary>
    bool UnscheduleJob(TriggerKey triggerKey);

    /// <summary>
    /// Puts the new trigger, for the same job, in the place of the stored one.
    /// </summary>
    /// <returns>The new trigger's first fire time; null when no such trigger is stored.</returns>
    DateTimeOffset? RescheduleJob(TriggerKey triggerKey, ITrigger newTrigger);

    /// <summary>
    /// Fires the stored job now, with the given data added to the job's.
    /// </summary>
    void TriggerJob(JobKey jobKey, JobDataMap? data = null);

    void PauseJob(JobKey jobKey);

    void ResumeJob(JobKey jobKey);

    void PauseTrigger(TriggerKey triggerKey);

    void ResumeTrigger(TriggerKey triggerKey);

    void PauseAll();

    void ResumeAll();

    bool CheckExists(JobKey jobKey);

    bool CheckExists(TriggerKey triggerKey);

    IJobDetail? GetJobDetail(JobKey jobKey);

    ITrigger? GetTrigger(TriggerKey triggerKey);

    IReadOnlyList<ITrigger> GetTriggersOfJob(JobKey jobKey);

    /// <summary>
    /// <see cref="TriggerState.None"/> for a trigger the scheduler does not hold.
    /// </summary>
    TriggerState GetTriggerState(TriggerKey triggerKey);

    IReadOnlyList<JobKey> GetJobKeys();

    IReadOnlyList<TriggerKey> GetTriggerKeys();

    /// <summary>
    /// Stores a calendar; with <paramref name="updateTriggers"/> the triggers naming it move their next fire time
    /// past the times it excludes.
    /// </summary>
    void AddCalendar(string calName, ICalendar calendar, bool replace, bool updateTriggers);

    /// <summary>
    /// Removes a calendar no trigger names.
    /// </summary>
    bool DeleteCalendar(string calName);

    ICalendar? GetCalendar(string calName);

    IReadOnlyList<string> GetCalendarNames();

    /// <summary>
    /// The listeners told about the scheduler's firings.
    /// </summary>
    IListenerManager ListenerManager { get; }

    /// <summary>
    /// The firings in flight: from the moment the scheduler takes a trigger until its job has run.
    /// </summary>
    IReadOnlyList<FireInstance> QueryFireInstances();

    /// <summary>
    /// Cancels the firing's <see cref="IJobExecutionContext.CancellationToken"/>.
    /// </summary>
    /// <returns>False when the firing is no longer in flight.</returns>
    bool InterruptFireInstance(string fireInstanceId);
}
