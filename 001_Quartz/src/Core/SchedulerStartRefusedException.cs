namespace Quartz.Core;

/// <summary>
/// Indicates that a scheduler refused to start.
/// </summary>
internal sealed class SchedulerStartRefusedException : SchedulerException
{
    /// <summary>
    /// Internal constructor: only this assembly can raise this exception.
    /// </summary>
    internal SchedulerStartRefusedException(string message) : base(message)
    {
    }
}
