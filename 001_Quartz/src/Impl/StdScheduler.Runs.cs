using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;

namespace Quartz.Impl;

/// <summary>
/// The firings in flight, the listeners told about them, and the plugins that record them.
/// </summary>
public partial class StdScheduler
{
    /// <summary>
    /// A trigger due longer ago than this when it fires has misfired.
    /// </summary>
    private static readonly TimeSpan MisfireThreshold = TimeSpan.FromSeconds(60);

    private readonly ConcurrentDictionary<string, JobExecutionContextImpl> firings = new();
    private readonly ListenerManagerImpl listenerManager = new();

    /// <summary>
    /// The scheduler proper, as plugins reach it; this in-memory scheduler is its own.
    /// </summary>
    internal StdScheduler scheduler => this;

    /// <summary>
    /// What plugins publish for those who read the scheduler.
    /// </summary>
    internal readonly QuartzSchedulerResources resources = new();

    public IListenerManager ListenerManager => listenerManager;

    /// <summary>
    /// The execution history a plugin records this scheduler's runs into; null when none does.
    /// </summary>
    public IExecutionHistoryStore? ExecutionHistory => resources.ExecutionHistory?.Invoke();

    public IReadOnlyList<FireInstance> QueryFireInstances()
        => firings.Values
            .Select(firing => new FireInstance(firing.FireInstanceId, firing.Trigger.Key, firing.JobDetail.Key,
                SchedulerInstanceId, firing.State, firing.FireTimeUtc, firing.ScheduledFireTimeUtc, firing.Trigger.ExecutionGroup,
                firing.Progress, firing.ProgressMessage))
            .OrderBy(firing => firing.FireTimeUtc)
            .ToList();

    public bool InterruptFireInstance(string fireInstanceId)
    {
        if (!firings.TryGetValue(fireInstanceId, out var firing))
        {
            return false;
        }
        try
        {
            firing.Interruption?.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // The job returned meanwhile.
            return false;
        }
        return true;
    }

    /// <summary>
    /// Has the scheduler record its runs and misfires into the <see cref="IExecutionHistoryStore"/> of
    /// <paramref name="services"/>, bounded by its <see cref="ExecutionHistoryOptions"/>; a scheduler that
    /// records already goes on as it is.
    /// </summary>
    public void RecordExecutionHistory(IServiceProvider services)
    {
        lock (resources)
        {
            if (resources.ExecutionHistory is not null)
            {
                return;
            }
            var plugin = new ExecutionHistoryPlugin(services, services.GetService<TimeProvider>() ?? TimeProvider.System);
            Wait(plugin.Initialize(ExecutionHistoryPlugin.PluginName, this));
            Wait(plugin.Start());
        }
    }

    private void NotifySchedulerListeners(SchedulerStatus status) => NotifySchedulerListeners(listener => listener.SchedulerStateChanged(status));

    private void NotifySchedulerListeners(Func<ISchedulerListener, ValueTask> call)
    {
        foreach (var listener in listenerManager.SchedulerListeners)
        {
            Notify(() => call(listener));
        }
    }

    private void NotifyTriggerListeners(TriggerKey triggerKey, Func<ITriggerListener, ValueTask> call)
    {
        foreach (var listener in listenerManager.TriggerListenersFor(triggerKey))
        {
            Notify(() => call(listener));
        }
    }

    private void NotifyJobListeners(JobKey jobKey, Func<IJobListener, ValueTask> call)
    {
        foreach (var listener in listenerManager.JobListenersFor(jobKey))
        {
            Notify(() => call(listener));
        }
    }

    /// <summary>
    /// Whether a trigger listener vetoes the run; the job listeners are then told it was vetoed.
    /// </summary>
    private bool VetoedByListeners(JobExecutionContextImpl context)
    {
        var vetoed = false;
        foreach (var listener in listenerManager.TriggerListenersFor(context.Trigger.Key))
        {
            var veto = listener.VetoJobExecution(context.Trigger, context);
            vetoed |= veto.IsCompletedSuccessfully ? veto.Result : veto.AsTask().GetAwaiter().GetResult();
        }
        if (vetoed)
        {
            NotifyJobListeners(context.JobDetail.Key, listener => listener.JobExecutionVetoed(context));
        }
        return vetoed;
    }

    /// <summary>
    /// A listener that fails is logged; the firing goes on.
    /// </summary>
    private static void Notify(Func<ValueTask> call)
    {
        try
        {
            Wait(call());
        }
        catch (Exception e)
        {
            Log.Error("A listener failed.", e);
        }
    }

    private static void Wait(ValueTask task)
    {
        if (!task.IsCompletedSuccessfully)
        {
            task.AsTask().GetAwaiter().GetResult();
        }
    }
}

/// <summary>
/// What plugins publish into a scheduler.
/// </summary>
internal sealed class QuartzSchedulerResources
{
    /// <summary>
    /// Reads the store the execution history is recorded into; null while recording is off.
    /// </summary>
    public Func<IExecutionHistoryStore?>? ExecutionHistory { get; set; }
}
