namespace Quartz;

/// <summary>
/// The trigger a trigger continues after, and on which outcome of it; <see cref="Parent"/> is null
/// for a trigger that fires on its own schedule.
/// </summary>
public readonly record struct TriggerContinuation(TriggerKey? Parent, ContinuationCondition When);
