/*
 * Keeps job and trigger listeners, each with the matcher it was added with, plus scheduler
 * listeners. Every change builds a new list under one lock and swaps it in. The scheduler reads
 * these lists through JobListenersFor, TriggerListenersFor and SchedulerListeners without locking.
 * Job and trigger listeners are filtered by their matcher only when those sequences are
 * enumerated.
 */
namespace Quartz.Impl;

/// <summary>
/// The listeners of a <see cref="StdScheduler"/>, each with the keys it was added for.
/// </summary>
internal sealed class ListenerManagerImpl : IListenerManager
{
    private readonly object listenerLock = new();
    private List<(IJobListener Listener, IMatcher<JobKey> Matcher)> jobListeners = [];
    private List<(ITriggerListener Listener, IMatcher<TriggerKey> Matcher)> triggerListeners = [];
    private List<ISchedulerListener> schedulerListeners = [];

    /// <summary>
    /// Adding a listener under the name of one already added replaces it.
    /// </summary>
    public void AddJobListener(IJobListener jobListener, IMatcher<JobKey> matcher)
    {
        lock (listenerLock)
        {
            // Dropping the entry with the same name first keeps names unique; the new listener
            // goes to the end of the list with its own matcher, after all the others.
            jobListeners = [.. jobListeners.Where(l => l.Listener.Name != jobListener.Name), (jobListener, matcher)];
        }
    }

    public void AddTriggerListener(ITriggerListener triggerListener, IMatcher<TriggerKey> matcher)
    {
        lock (listenerLock)
        {
            triggerListeners = [.. triggerListeners.Where(l => l.Listener.Name != triggerListener.Name), (triggerListener, matcher)];
        }
    }

    public void AddSchedulerListener(ISchedulerListener schedulerListener)
    {
        lock (listenerLock)
        {
            // Scheduler listeners are not deduplicated: adding the same instance twice notifies it
            // twice, and RemoveSchedulerListener then removes both entries.
            schedulerListeners = [.. schedulerListeners, schedulerListener];
        }
    }

    public bool RemoveJobListener(string name)
    {
        lock (listenerLock)
        {
            var count = jobListeners.Count;
            jobListeners = jobListeners.Where(l => l.Listener.Name != name).ToList();
            // True only when some listener had that name; for a name not present the count is
            // unchanged, so the result is false.
            return jobListeners.Count != count;
        }
    }

    public bool RemoveTriggerListener(string name)
    {
        lock (listenerLock)
        {
            var count = triggerListeners.Count;
            triggerListeners = triggerListeners.Where(l => l.Listener.Name != name).ToList();
            return triggerListeners.Count != count;
        }
    }

    public bool RemoveSchedulerListener(ISchedulerListener schedulerListener)
    {
        lock (listenerLock)
        {
            var count = schedulerListeners.Count;
            schedulerListeners = schedulerListeners.Where(l => l != schedulerListener).ToList();
            return schedulerListeners.Count != count;
        }
    }

    // The lists are replaced, never changed, so a reader walks the list it was handed.
    internal IEnumerable<IJobListener> JobListenersFor(JobKey key)
        => Volatile.Read(ref jobListeners).Where(l => l.Matcher.IsMatch(key)).Select(l => l.Listener);

    /// <summary>
    /// Volatile.Read picks up the list current at the call, but the matcher runs lazily, each time
    /// the returned sequence is enumerated.
    /// </summary>
    internal IEnumerable<ITriggerListener> TriggerListenersFor(TriggerKey key)
        => Volatile.Read(ref triggerListeners).Where(l => l.Matcher.IsMatch(key)).Select(l => l.Listener);

    internal IEnumerable<ISchedulerListener> SchedulerListeners => Volatile.Read(ref schedulerListeners);
}
