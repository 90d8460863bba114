namespace Quartz;

/// <summary>
/// The state a trigger is in within its scheduler.
/// </summary>
public enum TriggerState
{
    /// <summary>The scheduler holds no such trigger.</summary>
    None,
    Normal,
    Paused,
    /// <summary>The trigger has no further fire time.</summary>
    Complete,
    /// <summary>The trigger's job could not be run; it does not fire until reset.</summary>
    Error,
    /// <summary>The trigger's job disallows concurrent execution and is running.</summary>
    Blocked,
    Waiting,
    Acquired,
    Executing,
    AwaitingContinuation
}
