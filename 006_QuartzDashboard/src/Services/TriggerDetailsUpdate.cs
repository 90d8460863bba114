namespace Quartz.Dashboard.Services;

/// <summary>
/// The details of a trigger to change; a property left null stays as it is. An empty text clears
/// description, calendar, execution group or retry policy.
/// </summary>
public sealed record TriggerDetailsUpdate
{
    public string? Description { get; init; }
    public int? Priority { get; init; }
    public string? CalendarName { get; init; }
    public int? MisfireInstruction { get; init; }
    public string? ExecutionGroup { get; init; }
    /// <summary>The policy as stored text (<see cref="RetryPolicy.ToStoredString"/>).</summary>
    public string? RetryPolicy { get; init; }
    public PreferredNode? PreferredNode { get; init; }
    public OverlapPolicy? OverlapPolicy { get; init; }
    /// <summary>Replaces the whole data map.</summary>
    public JobDataMap? JobDataMap { get; init; }
}
