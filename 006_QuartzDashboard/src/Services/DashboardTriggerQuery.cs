namespace Quartz.Dashboard.Services;

/// <summary>
/// A page of trigger headers. Group and name are contains filters, the job an exact one; each filter
/// left null matches every trigger. Take 0 asks for the total only.
/// </summary>
public sealed record DashboardTriggerQuery
{
    public string? GroupContains { get; init; }
    public string? NameContains { get; init; }
    public JobKeyDto? Job { get; init; }
    public string? CalendarName { get; init; }
    public TriggerState? State { get; init; }
    public DateTimeOffset? NextFireTimeBefore { get; init; }
    public int Skip { get; init; }
    public int Take { get; init; }
}
