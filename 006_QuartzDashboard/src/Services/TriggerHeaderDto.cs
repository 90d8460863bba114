using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Services;

/// <summary>
/// Lightweight trigger header containing all display information
/// needed for rendering trigger lists without requiring a separate
/// GetTriggerStatusAsync call per trigger.
/// </summary>
public sealed record TriggerHeaderDto(
    string Group,
    string Name,
    string TriggerType,
    string ScheduleSummary,
    TriggerState? State,
    string ExecutionGroup)
{
    /// <summary>
    /// Set when this trigger is chained to run after another trigger; null when it fires on its own
    /// schedule.
    /// </summary>
    public TriggerKeyDto? ContinuesAfter { get; init; }
    public ContinuationCondition? ContinuationCondition { get; init; }
    /// <summary>
    /// Null when the trigger is not paused.
    /// </summary>
    public PauseInfo? Pause { get; init; }
}
