namespace Quartz.Dashboard.Services;

/// <summary>
/// A page of firings in flight; Take 0 asks for the total only.
/// </summary>
public sealed record DashboardFireInstanceQuery
{
    /// <summary>
    /// Only firings in this state; null for every state.
    /// </summary>
    public FireInstanceState? State { get; init; }

    public int Take { get; init; } = 500;
}
