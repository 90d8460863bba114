/*
 * Collects a job's settings through chained calls that each return the same builder, and turns
 * them into a job detail in Build. The job type is checked when the builder is created. Build
 * hands the detail its own copy of the data map, so later UsingJobData calls don't reach a detail
 * already built.
 */
using Quartz.Impl;

namespace Quartz;

/// <summary>
/// Builds an <see cref="IJobDetail"/>.
/// </summary>
public class JobBuilder
{
    private readonly Type jobType;
    private JobKey? key;
    private string? description;
    private bool durable;
    /// <summary>
    /// Null means the setting was never made, which is kept apart from an explicit false and passed
    /// on as is.
    /// </summary>
    private bool? concurrentExecutionDisallowed;
    private readonly JobDataMap jobDataMap = new();

    private JobBuilder(Type jobType)
    {
        JobType.EnsureIsJob(jobType);
        this.jobType = jobType;
    }

    public static JobBuilder Create<T>() where T : IJob => new(typeof(T));

    public static JobBuilder Create(Type jobType) => new(jobType);

    public JobBuilder WithIdentity(string name) => WithIdentity(new JobKey(name));

    public JobBuilder WithIdentity(string name, string group) => WithIdentity(new JobKey(name, group));

    /// <summary>
    /// A later call replaces an earlier identity.
    /// </summary>
    public JobBuilder WithIdentity(JobKey jobKey)
    {
        key = jobKey;
        return this;
    }

    public JobBuilder WithDescription(string? jobDescription)
    {
        description = jobDescription;
        return this;
    }

    public JobBuilder UsingJobData(string dataKey, object value)
    {
        // A repeated key overwrites the earlier value, and the setter marks the map dirty.
        jobDataMap[dataKey] = value;
        return this;
    }

    public JobBuilder StoreDurably(bool durability = true)
    {
        durable = durability;
        return this;
    }

    public JobBuilder DisallowConcurrentExecution(bool disallow = true)
    {
        concurrentExecutionDisallowed = disallow;
        return this;
    }

    /// <summary>
    /// A job given no identity gets a unique name in the default group.
    /// </summary>
    public IJobDetail Build()
    {
        jobDataMap.ClearDirtyFlag();
        // Guid format "N" gives 32 hex digits without hyphens, and the key falls into the default
        // group.
        return new JobDetailImpl(key ?? new JobKey(Guid.NewGuid().ToString("N")), jobType, description, durable,
            concurrentExecutionDisallowed, new JobDataMap(jobDataMap));
    }
}
