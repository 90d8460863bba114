namespace Quartz.Dashboard.Services;

/// <summary>
/// A page of job keys; Take 0 asks for the total only.
/// </summary>
public sealed record DashboardJobQuery
{
    public string? GroupContains { get; init; }
    public string? NameContains { get; init; }
    public int Skip { get; init; }
    public int Take { get; init; }
}
