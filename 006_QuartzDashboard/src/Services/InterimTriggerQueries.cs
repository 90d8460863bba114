namespace Quartz.Dashboard.Services;

// Stand-in until the trigger pages' work lands with its own trigger listing: the home page's counts
// only. That work's DashboardTriggerQuery, QueryTriggers and QueryTriggerGroups replace this file.

/// <summary>
/// A page of trigger headers; Take 0 asks for the total only.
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

public partial interface IQuartzApiClient
{
    ValueTask<PagedResult<TriggerHeaderDto>> QueryTriggers(string schedulerName, DashboardTriggerQuery query);

    ValueTask<PagedResult<GroupDto>> QueryTriggerGroups(string schedulerName, DashboardGroupQuery query);
}

public partial class InProcessQuartzApiClient
{
    public ValueTask<PagedResult<TriggerHeaderDto>> QueryTriggers(string schedulerName, DashboardTriggerQuery query)
    {
        var scheduler = Find(schedulerName);
        var headers = scheduler.GetTriggerKeys()
            .Select(scheduler.GetTrigger)
            .OfType<ITrigger>()
            .Where(trigger => Contains(trigger.Key.Group, query.GroupContains) && Contains(trigger.Key.Name, query.NameContains)
                              && (query.Job is null || (trigger.JobKey.Group == query.Job.Group && trigger.JobKey.Name == query.Job.Name))
                              && (query.CalendarName is null || trigger.CalendarName == query.CalendarName)
                              && (query.State is null || scheduler.GetTriggerState(trigger.Key) == query.State)
                              && (query.NextFireTimeBefore is null || trigger.NextFireTimeUtc < query.NextFireTimeBefore))
            .OrderBy(trigger => trigger.Key.Group, StringComparer.Ordinal)
            .ThenBy(trigger => trigger.Key.Name, StringComparer.Ordinal)
            .Select(trigger => new TriggerHeaderDto(
                trigger.Key.Group,
                trigger.Key.Name,
                TriggerDisplay.TypeName(trigger),
                TriggerDisplay.ScheduleSummary(trigger) ?? string.Empty,
                scheduler.GetTriggerState(trigger.Key),
                ExecutionGroup: string.Empty))
            .ToList();
        return ValueTask.FromResult(Page(headers, query.Skip, query.Take));
    }

    public ValueTask<PagedResult<GroupDto>> QueryTriggerGroups(string schedulerName, DashboardGroupQuery query)
    {
        var scheduler = Find(schedulerName);
        var groups = scheduler.GetTriggerKeys()
            .GroupBy(key => key.Group, StringComparer.Ordinal)
            .OrderBy(group => group.Key, StringComparer.Ordinal)
            .Select(group => new GroupDto(group.Key, IsPaused(scheduler, group.Select(scheduler.GetTrigger).OfType<ITrigger>().ToList())))
            .Where(group => query.Paused is null || group.Paused == query.Paused)
            .ToList();
        return ValueTask.FromResult(Page(groups, query.Skip, query.Take));
    }
}
