namespace Quartz.Impl;

/// <summary>
/// One firing of a job.
/// </summary>
public class JobExecutionContextImpl : IJobExecutionContext
{
    public JobExecutionContextImpl(IScheduler scheduler, IJobDetail jobDetail, ITrigger trigger,
        DateTimeOffset? scheduledFireTimeUtc, CancellationToken cancellationToken)
    {
        Scheduler = scheduler;
        JobDetail = jobDetail;
        Trigger = trigger;
        ScheduledFireTimeUtc = scheduledFireTimeUtc;
        CancellationToken = cancellationToken;
        MergedJobDataMap = new JobDataMap(jobDetail.JobDataMap);
        foreach (var (name, value) in trigger.JobDataMap)
        {
            MergedJobDataMap[name] = value;
        }
        MergedJobDataMap.ClearDirtyFlag();
    }

    public IScheduler Scheduler { get; }

    public IJobDetail JobDetail { get; }

    public ITrigger Trigger { get; }

    public JobDataMap MergedJobDataMap { get; }

    public DateTimeOffset FireTimeUtc { get; } = DateTimeOffset.UtcNow;

    public DateTimeOffset? ScheduledFireTimeUtc { get; }

    public string FireInstanceId { get; } = Guid.NewGuid().ToString("N");

    public CancellationToken CancellationToken { get; }

    public TimeSpan JobRunTime { get; internal set; }

    public FireInstanceState State { get; internal set; } = FireInstanceState.Acquired;

    public int? Progress { get; private set; }

    public string? ProgressMessage { get; private set; }

    /// <summary>
    /// Cancels <see cref="CancellationToken"/> when the firing is interrupted.
    /// </summary>
    internal CancellationTokenSource? Interruption { get; init; }

    /// <summary>
    /// Which retry of a failed firing this is; 0 for one of the trigger's own fire times.
    /// </summary>
    internal int RetryAttempt { get; init; }

    /// <summary>
    /// The firing failed and its trigger fires again as a retry.
    /// </summary>
    internal bool RetryScheduled { get; set; }

    /// <summary>
    /// The misfire the execution history recorded for this firing, if it was vetoed.
    /// </summary>
    internal MisfireHistoryEntry? RecordedMisfire { get; set; }

    /// <summary>
    /// The run the execution history recorded for this firing.
    /// </summary>
    internal ExecutionHistoryEntry? RecordedExecution { get; set; }

    public void ReportProgress(int percent, string? message = null)
    {
        ProgressMessage = message;
        Progress = percent;
    }
}
