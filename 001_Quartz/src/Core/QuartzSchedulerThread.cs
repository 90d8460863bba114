using Quartz.Impl;

namespace Quartz.Core;

/// <summary>
/// The thread that fires a scheduler's triggers: it waits for the next fire time, then hands the job to the pool.
/// </summary>
/// <remarks>
/// It is a foreground thread, so the process stays up while the scheduler runs, until <see cref="Halt"/>.
/// </remarks>
internal sealed class QuartzSchedulerThread
{
    /// <summary>
    /// How long the thread sleeps when no trigger is stored; a change wakes it earlier.
    /// </summary>
    private static readonly TimeSpan IdleWaitTime = TimeSpan.FromSeconds(30);

    private readonly StdScheduler scheduler;
    private readonly TaskSchedulingThreadPool threadPool;
    private readonly object sigLock = new();
    private bool signaled;
    private bool paused = true;
    private volatile bool halted;

    public QuartzSchedulerThread(StdScheduler scheduler, TaskSchedulingThreadPool threadPool)
    {
        this.scheduler = scheduler;
        this.threadPool = threadPool;
        new Thread(Run) { Name = scheduler.SchedulerName + "_QuartzSchedulerThread", IsBackground = false }.Start();
    }

    /// <summary>
    /// While paused, no trigger fires.
    /// </summary>
    public bool Paused
    {
        get => paused;
        set
        {
            lock (sigLock)
            {
                paused = value;
                signaled = true;
                Monitor.PulseAll(sigLock);
            }
        }
    }

    public void Halt()
    {
        halted = true;
        SignalSchedulingChange();
    }

    /// <summary>
    /// Wakes the thread to look at the triggers again.
    /// </summary>
    public void SignalSchedulingChange()
    {
        lock (sigLock)
        {
            signaled = true;
            Monitor.PulseAll(sigLock);
        }
    }

    private void Run()
    {
        while (!halted)
        {
            lock (sigLock)
            {
                while (paused && !halted)
                {
                    Monitor.Wait(sigLock);
                }
            }
            if (halted || threadPool.BlockForAvailableThreads() == 0)
            {
                continue;
            }

            var (firing, nextFireTime) = scheduler.AcquireNextTrigger(DateTimeOffset.UtcNow);
            if (firing is not null)
            {
                if (!threadPool.RunInThread(() =>
                {
                    scheduler.RunJob(firing);
                    return Task.CompletedTask;
                }))
                {
                    break;
                }
                continue;
            }

            var wait = nextFireTime is { } next ? next - DateTimeOffset.UtcNow : IdleWaitTime;
            lock (sigLock)
            {
                if (!signaled && !halted && wait > TimeSpan.Zero)
                {
                    Monitor.Wait(sigLock, wait < IdleWaitTime ? wait : IdleWaitTime);
                }
                signaled = false;
            }
        }
    }
}
