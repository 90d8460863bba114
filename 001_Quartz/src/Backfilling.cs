using Quartz.Extensibility;

namespace Quartz;

/// <summary>
/// Finds the times a trigger had in a range, for firing its job once for each of them.
/// </summary>
public static class Backfilling
{
    /// <summary>
    /// The fire times in a range that the calendar includes: how many, the first of them, and whether
    /// the walk stopped at its cap before the end of the range.
    /// </summary>
    public sealed record WalkResult(long Count, bool Capped, IReadOnlyList<DateTimeOffset> Slots);

    /// <summary>
    /// Walks the trigger's schedule from <paramref name="from"/> up to, not including,
    /// <paramref name="toExclusive"/>. Each time looked at costs one step of <paramref name="cap"/>,
    /// whether the calendar includes it or not; the first <paramref name="keep"/> included times are
    /// handed back.
    /// </summary>
    public static WalkResult Walk(ITrigger trigger, ICalendar? calendar, DateTimeOffset from, DateTimeOffset toExclusive, int keep, long cap)
    {
        var budget = new FireTimeStepBudget(cap);
        ICalendar? charged = calendar is null ? null : new StepChargingCalendar(calendar, budget);
        var slots = new List<DateTimeOffset>();
        long count = 0;
        var time = trigger.GetFireTimeAfter(from.AddTicks(-1));
        while (time is { } t && t < toExclusive)
        {
            var included = charged?.IsTimeIncluded(t) ?? budget.TryTake();
            if (budget.IsSpent)
            {
                break;
            }
            if (included)
            {
                count++;
                if (slots.Count < keep)
                {
                    slots.Add(t);
                }
            }
            time = trigger.GetFireTimeAfter(t);
        }
        return new WalkResult(count, budget.IsSpent, slots);
    }
}
