/*
 * Records runs and misfires per scheduler name in two dictionaries of linked lists, with the
 * newest entry at the front. AddExecution and AddMisfire both go through Add, which trims the list
 * to the configured maximum on every add. Executions and Misfires both go through Read. Each
 * dictionary serves as its own lock, so a read never sees a list halfway through a trim.
 */
using Microsoft.Extensions.Options;

namespace Quartz.Impl;

/// <summary>
/// Keeps the execution history in memory: per scheduler the newest
/// <see cref="ExecutionHistoryOptions.MaxEntriesPerScheduler"/> runs and as many misfires.
/// </summary>
public sealed class InMemoryExecutionHistoryStore : IExecutionHistoryStore
{
    private readonly IOptions<ExecutionHistoryOptions> options;
    private readonly Dictionary<string, LinkedList<ExecutionHistoryEntry>> executions = new();
    private readonly Dictionary<string, LinkedList<MisfireHistoryEntry>> misfires = new();

    public InMemoryExecutionHistoryStore(IOptions<ExecutionHistoryOptions> options)
    {
        this.options = options;
    }

    public ValueTask AddMisfire(MisfireHistoryEntry entry, CancellationToken cancellationToken = default)
    {
        Add(misfires, entry.SchedulerName, entry);
        return ValueTask.CompletedTask;
    }

    public ValueTask AddExecution(ExecutionHistoryEntry entry, CancellationToken cancellationToken = default)
    {
        Add(executions, entry.SchedulerName, entry);
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// The scheduler's runs, newest first.
    /// </summary>
    public IReadOnlyList<ExecutionHistoryEntry> Executions(string schedulerName) => Read(executions, schedulerName);

    /// <summary>
    /// The scheduler's misfires, newest first.
    /// </summary>
    public IReadOnlyList<MisfireHistoryEntry> Misfires(string schedulerName) => Read(misfires, schedulerName);

    private void Add<T>(Dictionary<string, LinkedList<T>> entries, string schedulerName, T entry)
    {
        lock (entries)
        {
            if (!entries.TryGetValue(schedulerName, out var list))
            {
                entries[schedulerName] = list = new LinkedList<T>();
            }
            list.AddFirst(entry);
            // The limit is read on every add, so a lowered option trims a list at its next entry,
            // and a negative limit counts as 0, which leaves the list empty. With a limit of 3 and
            // 3 entries, a fourth AddFirst makes 4 and the oldest is dropped.
            while (list.Count > Math.Max(0, options.Value.MaxEntriesPerScheduler))
            {
                list.RemoveLast();
            }
        }
    }

    private static List<T> Read<T>(Dictionary<string, LinkedList<T>> entries, string schedulerName)
    {
        lock (entries)
        {
            // The list is copied under the lock, so the caller can enumerate it while adds go on;
            // an unknown scheduler name gets an empty list.
            return entries.TryGetValue(schedulerName, out var list) ? list.ToList() : [];
        }
    }
}
