namespace Quartz;

/// <summary>
/// Reading a scheduler's triggers a page at a time, and many at once.
/// </summary>
public static class TriggerQueries
{
    /// <summary>
    /// The triggers that match the query, ordered by group and name. A trigger removed while the page
    /// is read is left out. The state <see cref="TriggerState.Waiting"/> matches a trigger in the
    /// <see cref="TriggerState.Normal"/> state, and <see cref="TriggerState.Executing"/> one with a firing in flight.
    /// </summary>
    public static ValueTask<PagedResult<TriggerHeader>> QueryTriggers(
        this IScheduler scheduler,
        TriggerQuery query,
        CancellationToken cancellationToken = default)
    {
        var matches = new List<TriggerHeader>();
        var executing = query.State == TriggerState.Executing
            ? scheduler.QueryFireInstances().Select(firing => firing.TriggerKey).ToHashSet()
            : null;
        var keys = scheduler.GetTriggerKeys()
            .Where(key => Contains(key.Group, query.GroupContains) && Contains(key.Name, query.NameContains))
            .OrderBy(key => key.Group, StringComparer.Ordinal)
            .ThenBy(key => key.Name, StringComparer.Ordinal);
        foreach (var key in keys)
        {
            if (scheduler.GetTrigger(key) is not { } trigger)
            {
                continue;
            }
            var state = scheduler.GetTriggerState(key);
            if ((query.Job is null || trigger.JobKey.Equals(query.Job))
                && (query.CalendarName is null || trigger.CalendarName == query.CalendarName)
                && (query.State is null || state == query.State
                    || (query.State == TriggerState.Waiting && state == TriggerState.Normal)
                    || executing?.Contains(key) == true)
                && (query.NextFireTimeBefore is null || trigger.NextFireTimeUtc < query.NextFireTimeBefore))
            {
                matches.Add(new TriggerHeader(key, trigger.JobKey, state));
            }
        }

        return ValueTask.FromResult(PagedResult<TriggerHeader>.Of(matches, query.Skip, query.Take));
    }

    /// <summary>
    /// The triggers stored under the keys, in their order; a key with no trigger is left out.
    /// </summary>
    public static ValueTask<List<ITrigger>> GetTriggers(
        this IScheduler scheduler,
        IReadOnlyCollection<TriggerKey> keys,
        CancellationToken cancellationToken = default)
    {
        return ValueTask.FromResult(keys.Select(scheduler.GetTrigger).OfType<ITrigger>().ToList());
    }

    private static bool Contains(string value, string? part)
        => string.IsNullOrEmpty(part) || value.Contains(part, StringComparison.OrdinalIgnoreCase);
}
