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
}
