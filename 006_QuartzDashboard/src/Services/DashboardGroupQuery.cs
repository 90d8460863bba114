namespace Quartz.Dashboard.Services;

/// <summary>
/// A page of groups, optionally only paused or only unpaused ones.
/// </summary>
public sealed record DashboardGroupQuery
{
    public bool? Paused { get; init; }
    public int Skip { get; init; }
    public int Take { get; init; }
}
