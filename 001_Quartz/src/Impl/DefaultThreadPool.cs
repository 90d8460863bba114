using Microsoft.Extensions.Logging;

namespace Quartz.Impl;

/// <summary>
/// This is class is a simple implementation of a thread pool, based
/// on the <see cref="TaskScheduler.Default"/> pool.
/// </summary>
public sealed class DefaultThreadPool : TaskSchedulingThreadPool
{
    public DefaultThreadPool(ILogger<TaskSchedulingThreadPool>? logger = null)
        : base(logger)
    {
    }

    protected override TaskScheduler GetDefaultScheduler()
    {
        // Jobs run on the shared process-wide thread pool alongside all other default-scheduled
        // work, rather than on threads of their own.
        return TaskScheduler.Default;
    }
}
