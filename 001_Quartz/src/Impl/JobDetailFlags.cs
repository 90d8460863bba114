namespace Quartz.Impl;

/// <summary>
/// The flags a job detail was stated with, for tooling that must reproduce its declaration.
/// </summary>
internal static class JobDetailFlags
{
    /// <summary>
    /// Whether the job was stated to disallow concurrent execution.
    /// </summary>
    /// <param name="jobDetail">The job detail to ask.</param>
    /// <returns>
    /// For a <see cref="JobDetailImpl"/> the stated value, or null when none was stated; for any
    /// other detail its effective value.
    /// </returns>
    public static bool? ConcurrentExecutionDisallowed(IJobDetail jobDetail)
    {
        // A JobDetailImpl keeps null for a flag never stated. This lets a reproduced declaration
        // avoid turning a default into an explicit setting. Other details expose only their
        // effective value.
        return jobDetail is JobDetailImpl implementation
            ? implementation.StatedConcurrentExecutionDisallowed
            : jobDetail.ConcurrentExecutionDisallowed;
    }

    /// <summary>
    /// Whether the job was stated to persist its data map after each execution.
    /// </summary>
    /// <param name="jobDetail">The job detail to ask.</param>
    /// <returns>
    /// For a <see cref="JobDetailImpl"/> the stated value, or null when none was stated; for any
    /// other detail its effective value.
    /// </returns>
    public static bool? PersistJobDataAfterExecution(IJobDetail jobDetail)
    {
        // Same split between stated and effective value as above, for the persistence flag.
        return jobDetail is JobDetailImpl implementation
            ? implementation.StatedPersistJobDataAfterExecution
            : jobDetail.PersistJobDataAfterExecution;
    }
}
