using System.Collections.Specialized;

namespace Quartz.Impl;

/// <summary>
/// Hands out the in-memory scheduler of the configured name, the same one for the same name within a process
/// until it is shut down.
/// </summary>
public class StdSchedulerFactory : ISchedulerFactory
{
    public const string PropertySchedulerInstanceName = "quartz.scheduler.instanceName";
    public const string DefaultInstanceName = "DefaultQuartzScheduler";

    private readonly string schedulerName;

    public StdSchedulerFactory() : this(new NameValueCollection())
    {
    }

    public StdSchedulerFactory(NameValueCollection props)
    {
        schedulerName = props[PropertySchedulerInstanceName] ?? DefaultInstanceName;
    }

    public IScheduler GetScheduler()
    {
        lock (SchedulerRepository.Instance)
        {
            var scheduler = SchedulerRepository.Instance.Lookup(schedulerName);
            if (scheduler is { IsShutdown: false })
            {
                return scheduler;
            }

            scheduler = new StdScheduler(schedulerName, new DefaultThreadPool());
            SchedulerRepository.Instance.Bind(scheduler);
            return scheduler;
        }
    }
}
