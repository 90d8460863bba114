using System.Collections.Concurrent;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Quartz.Impl;

/// <summary>
/// The pool jobs run on: each job is a task on the <see cref="TaskScheduler"/> a subclass names, and at most
/// <see cref="MaxConcurrency"/> of them run at once.
/// </summary>
public abstract class TaskSchedulingThreadPool
{
    private readonly ILogger<TaskSchedulingThreadPool> logger;
    private readonly ConcurrentDictionary<Task, bool> runningTasks = new();
    private SemaphoreSlim? concurrencySemaphore;
    private TaskScheduler? scheduler;
    private volatile bool isShutdown;

    protected TaskSchedulingThreadPool(ILogger<TaskSchedulingThreadPool>? logger = null)
    {
        this.logger = logger ?? NullLogger<TaskSchedulingThreadPool>.Instance;
    }

    /// <summary>
    /// How many jobs run at once; read when the pool is initialized.
    /// </summary>
    public int MaxConcurrency { get; set; } = 10;

    protected abstract TaskScheduler GetDefaultScheduler();

    public void Initialize()
    {
        scheduler = GetDefaultScheduler();
        concurrencySemaphore = new SemaphoreSlim(MaxConcurrency);
    }

    /// <summary>
    /// Waits until a job can run, and says how many can; zero once the pool is shut down.
    /// </summary>
    public int BlockForAvailableThreads()
    {
        var semaphore = concurrencySemaphore!;
        while (!isShutdown)
        {
            if (semaphore.Wait(TimeSpan.FromMilliseconds(100)))
            {
                var available = semaphore.CurrentCount + 1;
                semaphore.Release();
                return available;
            }
        }
        return 0;
    }

    /// <summary>
    /// Runs the work on the pool; false once the pool is shut down.
    /// </summary>
    public bool RunInThread(Func<Task> runnable)
    {
        var semaphore = concurrencySemaphore!;
        if (isShutdown)
        {
            return false;
        }

        semaphore.Wait();
        var task = Task.Factory.StartNew(runnable, CancellationToken.None, TaskCreationOptions.HideScheduler, scheduler!).Unwrap();
        runningTasks[task] = true;
        task.ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                logger.LogError(t.Exception, "A task on the pool failed");
            }
            runningTasks.TryRemove(t, out _);
            semaphore.Release();
        }, TaskScheduler.Default);
        return true;
    }

    /// <summary>
    /// Refuses further work, and waits for the running jobs when asked to.
    /// </summary>
    public void Shutdown(bool waitForJobsToComplete)
    {
        isShutdown = true;
        if (waitForJobsToComplete)
        {
            Task.WaitAll(runningTasks.Keys.ToArray());
        }
    }
}
