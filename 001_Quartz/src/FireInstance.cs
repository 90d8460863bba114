namespace Quartz;

/// <summary>
/// Where a firing in flight stands.
/// </summary>
public enum FireInstanceState
{
    /// <summary>Taken by the scheduler, waiting for a pool thread.</summary>
    Acquired,
    Executing
}

/// <summary>
/// One firing the scheduler holds, from the moment it takes the trigger until the job has run.
/// </summary>
/// <param name="SchedulerInstanceId">The node that runs the firing.</param>
/// <param name="Progress">Percent done, as the job last reported it; null before it reports.</param>
public sealed record FireInstance(
    string FireInstanceId,
    TriggerKey TriggerKey,
    JobKey JobKey,
    string SchedulerInstanceId,
    FireInstanceState State,
    DateTimeOffset FireTimeUtc,
    DateTimeOffset? ScheduledFireTimeUtc,
    string? ExecutionGroup,
    int? Progress,
    string? ProgressMessage);
