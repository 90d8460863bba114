namespace Quartz.Impl.AdoJobStore;

/// <summary>
/// How many triggers of one execution group are due, and since when the oldest is.
/// </summary>
public sealed record DueTriggers(string? ExecutionGroup, long Count, DateTimeOffset EarliestDueUtc);
