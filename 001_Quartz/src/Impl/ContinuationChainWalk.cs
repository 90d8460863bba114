namespace Quartz.Impl;

/// <summary>
/// Walks the upstream chain of a trigger-to-trigger continuation while a
/// store is deciding whether the new link would close a loop, tracking the
/// visited path so the error message names the whole cycle.
/// </summary>
internal sealed class ContinuationChainWalk
{
    private readonly TriggerKey start;
    private readonly List<TriggerKey> path;
    private readonly HashSet<TriggerKey> passed;

    public ContinuationChainWalk(TriggerKey start, TriggerKey parent)
    {
        this.start = start;
        path = [start];
        passed = [];
        // Taking the first step here means a trigger whose parent is itself throws from the
        // constructor, with the path A -> A.
        Advance(parent);
    }

    /// <summary>
    /// Advances one link upstream. Throws when the walk arrives back at the
    /// starting trigger, which means the new link would wait on itself.
    /// </summary>
    /// <returns>
    /// False when the walk reaches a trigger it has already passed; true when
    /// the walk may continue.
    /// </returns>
    /// <exception cref="JobPersistenceException">
    /// The walk arrived back at the starting trigger.
    /// </exception>
    public bool Advance(TriggerKey parent)
    {
        // This is added before the check so that the message ends on the starting key, as in A ->
        // B -> C -> A.
        path.Add(parent);

        if (parent.Equals(start))
        {
            var message = $"Unable to store Trigger: '{start}', because it would wait for itself: {string.Join(" -> ", path)}. " +
                          "Each trigger of the loop waits for the next one's firing, so none of them would ever fire.";
            Throw.JobPersistenceException(message);
        }

        // The start key is never put in passed, so false means a loop upstream that does not run
        // through start.
        return passed.Add(parent);
    }
}
