using Microsoft.Extensions.Logging;
using Quartz.Impl;

namespace Quartz;

/// <summary>
/// Why a firing did not run when it was due.
/// </summary>
public enum MisfireReason
{
    /// <summary>It was due longer ago than the scheduler tolerates, or a listener vetoed it.</summary>
    Missed,
    /// <summary>The previous run of its job still went on.</summary>
    Overlap
}

/// <summary>
/// One run of a job, as the execution history keeps it.
/// </summary>
/// <param name="RunTime">From the fire time until the job returned.</param>
public sealed record ExecutionHistoryEntry(
    string EntryId,
    string SchedulerName,
    string SchedulerInstanceId,
    string FireInstanceId,
    JobKey JobKey,
    TriggerKey TriggerKey,
    DateTimeOffset FiredAtUtc,
    DateTimeOffset? ScheduledFireTimeUtc,
    TimeSpan RunTime,
    string? ExceptionMessage)
{
    public bool Succeeded => ExceptionMessage is null;

    /// <summary>The job's input (its QRTZ_JOB_INPUT entry) when recording it is on.</summary>
    public string? Input { get; init; }

    /// <summary>The input was over the limit and is not kept.</summary>
    public bool InputTooLarge { get; init; }

    /// <summary>The run failed and its trigger fires again as a retry.</summary>
    public bool RetryScheduled { get; init; }

    /// <summary>0 for one of the trigger's own fire times, else the number of the retry.</summary>
    public int RetryAttempt { get; init; }
}

/// <summary>
/// One firing that did not run when it was due.
/// </summary>
public sealed record MisfireHistoryEntry(
    string SchedulerName,
    string SchedulerInstanceId,
    string TriggerGroup,
    string TriggerName,
    JobKey JobKey,
    DateTimeOffset MisfiredAtUtc,
    DateTimeOffset? ScheduledFireTimeUtc)
{
    public MisfireReason Reason { get; init; } = MisfireReason.Missed;
}

/// <summary>
/// Where the execution history is written.
/// </summary>
public interface IExecutionHistoryStore
{
    ValueTask AddMisfire(MisfireHistoryEntry entry, CancellationToken cancellationToken = default);

    ValueTask AddExecution(ExecutionHistoryEntry entry, CancellationToken cancellationToken = default);
}

/// <summary>
/// A history store that also keeps each trigger's status, so it is told which firing was a trigger's last.
/// </summary>
public interface ITriggerStatusHistoryStore : IExecutionHistoryStore
{
    ValueTask AddExecution(ExecutionHistoryEntry entry, bool lastFiring, CancellationToken cancellationToken = default);
}

/// <summary>
/// Bounds of the execution history.
/// </summary>
public class ExecutionHistoryOptions
{
    /// <summary>Whether a job's QRTZ_JOB_INPUT string is kept with its run.</summary>
    public bool RecordInput { get; set; }

    /// <summary>The largest input kept, in UTF-8 bytes.</summary>
    public int MaxInputBytes { get; set; } = 4096;

    /// <summary>Runs (and misfires) kept per scheduler, the oldest dropped first; zero or less records nothing.</summary>
    public int MaxEntriesPerScheduler { get; set; } = 1000;
}

/// <summary>
/// Builds history entries from a firing.
/// </summary>
internal static class ExecutionHistoryEntries
{
    public static MisfireHistoryEntry Vetoed(IJobExecutionContext context, DateTimeOffset nowUtc)
        => new(context.Scheduler.SchedulerName, context.Scheduler.SchedulerInstanceId, context.Trigger.Key.Group,
            context.Trigger.Key.Name, context.JobDetail.Key, nowUtc, context.ScheduledFireTimeUtc);

    public static ExecutionHistoryEntry Execution(IJobExecutionContext context, JobExecutionException? jobException,
        ILogger logger, string entryId, string? input, bool inputTooLarge)
    {
        if (inputTooLarge)
        {
            logger.LogInformation("The input of job {Job} is over the limit and is not recorded.", context.JobDetail.Key);
        }
        return new ExecutionHistoryEntry(entryId, context.Scheduler.SchedulerName, context.Scheduler.SchedulerInstanceId,
            context.FireInstanceId, context.JobDetail.Key, context.Trigger.Key, context.FireTimeUtc,
            context.ScheduledFireTimeUtc, context.JobRunTime, jobException?.Message)
        {
            Input = input,
            InputTooLarge = inputTooLarge,
            RetryScheduled = context is JobExecutionContextImpl { RetryScheduled: true },
            RetryAttempt = (context as JobExecutionContextImpl)?.RetryAttempt ?? 0
        };
    }
}
