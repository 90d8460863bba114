namespace Quartz;

/// <summary>
/// Where a scheduler is in its life, as the dashboard shows it.
/// </summary>
public enum SchedulerStatus
{
    /// <summary>Known by name but not made yet.</summary>
    NotCreated,
    /// <summary>Made but never started.</summary>
    Created,
    Running,
    Standby,
    ShuttingDown,
    Shutdown
}
