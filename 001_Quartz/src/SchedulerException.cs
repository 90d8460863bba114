using System.Diagnostics.CodeAnalysis;

namespace Quartz;

/// <summary>
/// Base class for the errors a scheduler reports.
/// </summary>
public class SchedulerException : Exception
{
    public SchedulerException(string message) : base(message)
    {
    }

    public SchedulerException(string message, Exception? cause) : base(message, cause)
    {
    }
}

/// <summary>
/// A job, trigger or calendar could not be stored or read.
/// </summary>
public class JobPersistenceException : SchedulerException
{
    public JobPersistenceException(string message) : base(message)
    {
    }
}

/// <summary>
/// A job, trigger or calendar is stored under a key the scheduler already holds.
/// </summary>
public class ObjectAlreadyExistsException : JobPersistenceException
{
    public ObjectAlreadyExistsException(string message) : base(message)
    {
    }
}

/// <summary>
/// Throw helpers, so callers keep their flow analysis.
/// </summary>
internal static partial class Throw
{
    [DoesNotReturn]
    public static void JobPersistenceException(string message) => throw new JobPersistenceException(message);
}
