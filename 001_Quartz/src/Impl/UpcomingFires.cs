namespace Quartz.Impl;

/// <summary>
/// Arguments of an upcoming-fires computation.
/// </summary>
/// <param name="From">The instant the computation starts from, or null when not given.</param>
/// <param name="To">The end of the window.</param>
/// <param name="GroupContains">A substring matched against execution groups, or null.</param>
/// <param name="Take">The requested limit on the number of fires returned.</param>
internal sealed record UpcomingFiresQuery(DateTimeOffset? From, DateTimeOffset To, string? GroupContains, int Take);

/// <summary>
/// One upcoming trigger fire.
/// </summary>
/// <param name="FireTimeUtc">When the trigger fires.</param>
/// <param name="TriggerKey">The firing trigger.</param>
/// <param name="JobKey">The job the trigger fires.</param>
/// <param name="State">The trigger's state.</param>
/// <param name="ExecutionGroup">The execution group the fire is attributed to.</param>
/// <param name="ScheduleDescription">Human-readable description of the schedule, shown alongside each fire.</param>
/// <param name="OnlyTheNext">Whether the fire is only the trigger's next known one.</param>
internal sealed record UpcomingFire(
    DateTimeOffset FireTimeUtc,
    TriggerKey TriggerKey,
    JobKey JobKey,
    TriggerState State,
    string ExecutionGroup,
    string ScheduleDescription,
    bool OnlyTheNext);

/// <summary>
/// Result of the upcoming-fires computation.
/// </summary>
/// <param name="FromUtc">Lower end of the window that was scanned.</param>
/// <param name="ToUtc">Upper end of the window.</param>
/// <param name="Fires">The upcoming fires.</param>
/// <param name="CutAtUtc">
/// Set when the limit was reached before the end of the window; null when the window was scanned
/// to <c>ToUtc</c> in full.
/// </param>
/// <param name="TriggersNotComputed">The number of triggers whose next fire could not be computed.</param>
internal sealed record UpcomingFiresResult(
    DateTimeOffset FromUtc,
    DateTimeOffset ToUtc,
    List<UpcomingFire> Fires,
    DateTimeOffset? CutAtUtc,
    int TriggersNotComputed);

/// <summary>
/// Outcome of the upcoming-fires computation - a <see cref="UpcomingFiresResult"/> when the
/// result could be computed, or a <see cref="Refusal"/> message when it could not.
/// </summary>
/// <param name="Result">The computed result, non-null when it could be computed.</param>
/// <param name="Refusal">The refusal message, non-null when the result could not be computed.</param>
internal readonly record struct UpcomingFiresOutcome(UpcomingFiresResult? Result, string? Refusal);
