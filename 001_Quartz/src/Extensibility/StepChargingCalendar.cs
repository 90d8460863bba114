namespace Quartz.Extensibility;

/// <summary>
/// Wraps a calendar so each include test a fire-time computation reads against
/// it is charged to a <see cref="FireTimeStepBudget"/>.
/// </summary>
/// <remarks>
/// A computation never mutates the calendar it reads, so the members that
/// change one are refused. Once the budget is spent every time is treated as
/// included, which ends the traversal; the budget records that it was spent.
/// </remarks>
internal sealed class StepChargingCalendar : ICalendar
{
    private readonly ICalendar calendar;
    private readonly FireTimeStepBudget budget;

    public StepChargingCalendar(ICalendar calendar, FireTimeStepBudget budget)
    {
        this.calendar = calendar;
        this.budget = budget;
    }

    public string? Description
    {
        get => calendar.Description;
        set => throw new NotSupportedException("A calendar read to compute fire times is not changed.");
    }

    public ICalendar? CalendarBase
    {
        get => calendar.CalendarBase;
        set => throw new NotSupportedException("A calendar read to compute fire times is not changed.");
    }

    public bool IsTimeIncluded(DateTimeOffset timeUtc)
    {
        // Charged before the inner test; once refused, the wrapped calendar is not asked and the
        // time counts as included.
        return !budget.TryTake() || calendar.IsTimeIncluded(timeUtc);
    }

    public DateTimeOffset GetNextIncludedTimeUtc(DateTimeOffset timeUtc)
    {
        // Not charged; only include tests draw on the budget.
        return calendar.GetNextIncludedTimeUtc(timeUtc);
    }

    /// <summary>
    /// The clone shares this budget, so its tests count against the same limit.
    /// </summary>
    public ICalendar Clone() => new StepChargingCalendar(calendar.Clone(), budget);
}
