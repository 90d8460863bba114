namespace Quartz.Impl;

/// <summary>
/// The job definition <see cref="JobBuilder"/> builds.
/// </summary>
public class JobDetailImpl : IJobDetail
{
    public JobDetailImpl(JobKey key, Type jobType, string? description, bool durable,
        bool? concurrentExecutionDisallowed, JobDataMap jobDataMap)
    {
        Key = key;
        JobType = jobType;
        Description = description;
        Durable = durable;
        StatedConcurrentExecutionDisallowed = concurrentExecutionDisallowed;
        JobDataMap = jobDataMap;
    }

    public JobKey Key { get; }

    public Type JobType { get; }

    public string? Description { get; }

    public JobDataMap JobDataMap { get; }

    public bool Durable { get; }

    /// <summary>
    /// The flag as stated when the job was built; null when never stated.
    /// </summary>
    public bool? StatedConcurrentExecutionDisallowed { get; }

    public bool? StatedPersistJobDataAfterExecution => null;

    public bool ConcurrentExecutionDisallowed => StatedConcurrentExecutionDisallowed ?? false;

    public bool PersistJobDataAfterExecution => StatedPersistJobDataAfterExecution ?? false;
}

/// <summary>
/// Checks on the classes jobs are built from.
/// </summary>
internal static class JobType
{
    public static void EnsureIsJob(Type type)
    {
        if (!typeof(IJob).IsAssignableFrom(type))
        {
            throw new ArgumentException($"Job class {type} must implement the Job interface.", nameof(type));
        }
    }
}
