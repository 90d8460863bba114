using Quartz.Util;

namespace Quartz.Impl;

/// <summary>
/// A task scheduling thread pool using dedicated threads.
/// </summary>
internal sealed class DedicatedThreadPool : TaskSchedulingThreadPool
{
    protected override TaskScheduler GetDefaultScheduler()
    {
        // Creates a new scheduler on each call, passing MaxConcurrency.
        return new QueuedTaskScheduler(MaxConcurrency);
    }
}
