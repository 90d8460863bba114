/*
 * A process-wide registry of schedulers keyed by scheduler name, reached through the single
 * Instance, with every access locking the dictionary. Bind refuses a second scheduler under a name
 * already bound, and StdScheduler.Shutdown calls Remove.
 */
namespace Quartz.Impl;

/// <summary>
/// The schedulers of this process, by name.
/// </summary>
public class SchedulerRepository
{
    private readonly Dictionary<string, IScheduler> schedulers = new();

    private SchedulerRepository()
    {
    }

    public static SchedulerRepository Instance { get; } = new();

    internal void Bind(IScheduler scheduler)
    {
        lock (schedulers)
        {
            if (schedulers.ContainsKey(scheduler.SchedulerName))
            {
                throw new SchedulerException($"Scheduler with name '{scheduler.SchedulerName}' already exists.");
            }
            schedulers[scheduler.SchedulerName] = scheduler;
        }
    }

    internal void Remove(IScheduler scheduler)
    {
        lock (schedulers)
        {
            // Removes the entry only when it holds this very instance, so a scheduler that was
            // never bound leaves another instance's entry under the same name alone.
            if (schedulers.TryGetValue(scheduler.SchedulerName, out var bound) && ReferenceEquals(bound, scheduler))
            {
                schedulers.Remove(scheduler.SchedulerName);
            }
        }
    }

    public IScheduler? Lookup(string schedName)
    {
        lock (schedulers)
        {
            return schedulers.GetValueOrDefault(schedName);
        }
    }

    public IReadOnlyList<IScheduler> LookupAll()
    {
        lock (schedulers)
        {
            return schedulers.Values.ToList();
        }
    }
}
