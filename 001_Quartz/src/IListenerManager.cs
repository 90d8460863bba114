namespace Quartz;

/// <summary>
/// Told about the firings of the jobs it was added for.
/// </summary>
public interface IJobListener
{
    string Name { get; }

    /// <summary>
    /// The job is about to run.
    /// </summary>
    ValueTask JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default);

    /// <summary>
    /// A trigger listener vetoed the run, so the job did not run.
    /// </summary>
    ValueTask JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default);

    /// <summary>
    /// The job has run; <paramref name="jobException"/> holds what it threw, if anything.
    /// </summary>
    ValueTask JobWasExecuted(IJobExecutionContext context, JobExecutionException? jobException, CancellationToken cancellationToken = default);
}

/// <summary>
/// Told about the firings of the triggers it was added for.
/// </summary>
public interface ITriggerListener
{
    string Name { get; }

    ValueTask TriggerFired(ITrigger trigger, IJobExecutionContext context, CancellationToken cancellationToken = default);

    /// <summary>
    /// True stops the job from running this time.
    /// </summary>
    ValueTask<bool> VetoJobExecution(ITrigger trigger, IJobExecutionContext context, CancellationToken cancellationToken = default);

    /// <summary>
    /// The trigger fired later than its fire time by more than the scheduler tolerates.
    /// </summary>
    ValueTask TriggerMisfired(ITrigger trigger, IScheduler scheduler, CancellationToken cancellationToken = default);

    /// <summary>
    /// A firing of the trigger was dropped because the previous run of its job still went on.
    /// </summary>
    ValueTask TriggerSkipped(ITrigger trigger, IScheduler scheduler, CancellationToken cancellationToken = default);

    /// <summary>
    /// The firing is over; <paramref name="triggerInstructionCode"/> says what becomes of the trigger.
    /// </summary>
    ValueTask TriggerComplete(ITrigger trigger, IJobExecutionContext context, SchedulerInstruction triggerInstructionCode, CancellationToken cancellationToken = default);
}

/// <summary>
/// Told when the scheduler starts, stands by or shuts down, and when a trigger is scheduled, unscheduled, paused
/// or resumed.
/// </summary>
public interface ISchedulerListener
{
    ValueTask SchedulerStateChanged(SchedulerStatus status, CancellationToken cancellationToken = default);

    ValueTask JobScheduled(ITrigger trigger, CancellationToken cancellationToken = default);

    ValueTask JobUnscheduled(TriggerKey triggerKey, CancellationToken cancellationToken = default);

    ValueTask TriggerPaused(TriggerKey triggerKey, CancellationToken cancellationToken = default);

    ValueTask TriggerResumed(TriggerKey triggerKey, CancellationToken cancellationToken = default);
}

/// <summary>
/// What becomes of a trigger after a firing.
/// </summary>
public enum SchedulerInstruction
{
    NoInstruction,
    /// <summary>The trigger goes to the error state and fires no more until it is reset.</summary>
    SetTriggerError
}

/// <summary>
/// Picks the keys a listener is told about.
/// </summary>
public interface IMatcher<in T>
{
    bool IsMatch(T key);
}

/// <summary>
/// The usual matchers.
/// </summary>
public static class Matchers
{
    public static IMatcher<JobKey> AllJobs() => new Everything<JobKey>();

    public static IMatcher<TriggerKey> AllTriggers() => new Everything<TriggerKey>();

    private sealed class Everything<T> : IMatcher<T>
    {
        public bool IsMatch(T key) => true;
    }
}

/// <summary>
/// The listeners of a scheduler.
/// </summary>
public interface IListenerManager
{
    void AddJobListener(IJobListener jobListener, IMatcher<JobKey> matcher);

    void AddTriggerListener(ITriggerListener triggerListener, IMatcher<TriggerKey> matcher);

    void AddSchedulerListener(ISchedulerListener schedulerListener);

    bool RemoveJobListener(string name);

    bool RemoveTriggerListener(string name);

    bool RemoveSchedulerListener(ISchedulerListener schedulerListener);
}
