namespace Quartz;

/// <summary>
/// The work a scheduler runs when one of the job's triggers fires.
/// </summary>
public interface IJob
{
    /// <summary>
    /// Called on a pool thread when a trigger of the job fires. An exception it throws is logged
    /// and does not stop the scheduler.
    /// </summary>
    void Execute(IJobExecutionContext context);
}

/// <summary>
/// A job's definition: its key, class, data and flags.
/// </summary>
public interface IJobDetail
{
    JobKey Key { get; }

    Type JobType { get; }

    string? Description { get; }

    JobDataMap JobDataMap { get; }

    /// <summary>
    /// Whether the job stays stored when no trigger refers to it.
    /// </summary>
    bool Durable { get; }

    /// <summary>
    /// Whether a firing waits while another run of the same job is executing.
    /// </summary>
    bool ConcurrentExecutionDisallowed { get; }

    bool PersistJobDataAfterExecution { get; }
}

/// <summary>
/// What a running job is handed: its scheduler, definition, trigger and data.
/// </summary>
public interface IJobExecutionContext
{
    IScheduler Scheduler { get; }

    IJobDetail JobDetail { get; }

    ITrigger Trigger { get; }

    /// <summary>
    /// The job's data overlaid with the trigger's.
    /// </summary>
    JobDataMap MergedJobDataMap { get; }

    DateTimeOffset FireTimeUtc { get; }

    DateTimeOffset? ScheduledFireTimeUtc { get; }

    /// <summary>
    /// Unique per firing.
    /// </summary>
    string FireInstanceId { get; }

    /// <summary>
    /// Cancelled when the scheduler shuts down or the firing is interrupted.
    /// </summary>
    CancellationToken CancellationToken { get; }

    /// <summary>
    /// How long the job ran; zero until it has returned.
    /// </summary>
    TimeSpan JobRunTime { get; }

    /// <summary>
    /// Tells how far the job has got (percent done, and a line of text), shown with the firing while it runs.
    /// </summary>
    void ReportProgress(int percent, string? message = null);
}
