using Quartz.Impl.Triggers;

namespace Quartz.Impl;

/// <summary>
/// One <see cref="TriggerHeader"/> with a human-readable schedule description and the schedule
/// expression, when the stored trigger can be reconstructed.
/// </summary>
/// <param name="Header">The trigger header the description is built from.</param>
/// <param name="ScheduleDescription">
/// A human-readable description of the schedule, or null when the trigger could not be
/// reconstructed from storage.
/// </param>
/// <param name="ScheduleExpression">
/// The schedule expression of the reconstructed trigger, or null when the trigger could not be
/// reconstructed or described.
/// </param>
internal sealed record DescribedTriggerHeader(TriggerHeader Header, string? ScheduleDescription, string? ScheduleExpression);

/// <summary>
/// Queries triggers and describes each result from the trigger reconstructed out of the store.
/// </summary>
/// <remarks>
/// <para>
/// A scheduler implementing <see cref="IScheduleDescribingScheduler"/> supplies the composition
/// itself; any other scheduler gets the store-independent <see cref="Compose"/>.
/// </para>
/// <para>
/// A trigger that cannot be reconstructed or described comes back without its description rather
/// than failing the whole page.
/// </para>
/// </remarks>
internal static class DescribedTriggerListing
{
    /// <summary>
    /// Queries triggers and describes each result.
    /// </summary>
    /// <param name="scheduler">The scheduler to query.</param>
    /// <param name="query">The query to run.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    public static ValueTask<PagedResult<DescribedTriggerHeader>> Query(
        IScheduler scheduler,
        TriggerQuery query,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(scheduler);
        ArgumentNullException.ThrowIfNull(query);

        // A scheduler implementing IScheduleDescribingScheduler answers with its own composition.
        // Every other scheduler gets Compose, which uses only IScheduler calls.
        return scheduler is IScheduleDescribingScheduler describing
            ? describing.QueryDescribedTriggers(query, cancellationToken)
            : Compose(scheduler, query, cancellationToken);
    }

    /// <summary>
    /// The store-independent composition, for a consumer whose scheduler does not carry its own -
    /// reconstructs each result and describes it.
    /// </summary>
    public static async ValueTask<PagedResult<DescribedTriggerHeader>> Compose(
        IScheduler scheduler,
        TriggerQuery query,
        CancellationToken cancellationToken = default)
    {
        PagedResult<TriggerHeader> page = await scheduler.QueryTriggers(query, cancellationToken).ConfigureAwait(false);

        // An empty page skips the bulk read entirely. HasMore and TotalCount are still passed
        // through, so the caller can keep paging past it.
        if (page.Items.Count == 0)
        {
            return new PagedResult<DescribedTriggerHeader>(Array.Empty<DescribedTriggerHeader>(), page.HasMore, page.TotalCount);
        }

        // A failing bulk read - a store or connection fault - must not throw out of the listing
        // and hide the triggers the page did carry, so every header loses its description instead.
        Dictionary<TriggerKey, ITrigger> triggers = new();

        try
        {
            // One read covers every key on the page. A header whose trigger is absent from the
            // result is later given null description and expression.
            List<ITrigger> reconstructed = await scheduler
                .GetTriggers(page.Items.Select(x => x.Key).ToList(), cancellationToken)
                .ConfigureAwait(false);

            foreach (ITrigger trigger in reconstructed)
            {
                // The indexer, unlike Add, lets a repeated key overwrite the earlier entry instead
                // of throwing.
                triggers[trigger.Key] = trigger;
            }
        }
        catch (SchedulerException)
        {
            // no descriptions for this page
            triggers.Clear();
        }

        List<DescribedTriggerHeader> items = new(page.Items.Count);

        // The output keeps the page's order and has exactly one item per header, whether or not
        // its trigger was reconstructed.
        foreach (TriggerHeader header in page.Items)
        {
            items.Add(Describe(header, triggers.GetValueOrDefault(header.Key)));
        }

        return new PagedResult<DescribedTriggerHeader>(items, page.HasMore, page.TotalCount);
    }

    private static DescribedTriggerHeader Describe(TriggerHeader header, ITrigger? trigger)
    {
        if (trigger is not null)
        {
            // A trigger that cannot be described still has its header - the description is a
            // supplement, not a precondition, and must not cost the whole page.
            try
            {
                // Both values come from one attempt. If either Describe or Expression throws, the
                // header gets neither.
                return new DescribedTriggerHeader(
                    header,
                    ScheduleDescriber.Describe(trigger),
                    ScheduleDescriber.Expression(trigger));
            }
            catch (Exception)
            {
            }
        }

        // Reached both for a trigger that was not reconstructed and for one whose description
        // failed.
        return new DescribedTriggerHeader(header, null, null);
    }
}

/// <summary>
/// A scheduler that describes the triggers of a page itself, in place of
/// <see cref="DescribedTriggerListing.Compose"/>.
/// </summary>
internal interface IScheduleDescribingScheduler
{
    ValueTask<PagedResult<DescribedTriggerHeader>> QueryDescribedTriggers(TriggerQuery query, CancellationToken cancellationToken = default);
}
