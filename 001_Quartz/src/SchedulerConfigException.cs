using System.Diagnostics.CodeAnalysis;

namespace Quartz;

/// <summary>
/// A scheduler or one of its parts is configured in a way it cannot work with.
/// </summary>
public class SchedulerConfigException : SchedulerException
{
    public SchedulerConfigException(string message, Exception? cause) : base(message, cause)
    {
    }
}

internal static partial class Throw
{
    [DoesNotReturn]
    public static void SchedulerConfigException(string message, Exception cause) => throw new SchedulerConfigException(message, cause);
}
