namespace Quartz.Impl;

/// <summary>
/// What the scheduler is made of, for those who show it.
/// </summary>
public partial class StdScheduler
{
    /// <summary>
    /// Type of the pool the jobs run on.
    /// </summary>
    public Type ThreadPoolType => threadPool.GetType();

    /// <summary>
    /// How many jobs the pool runs at once.
    /// </summary>
    public int ThreadPoolSize => threadPool.MaxConcurrency;

    /// <summary>
    /// When the scheduler was first started; null before that.
    /// </summary>
    public DateTimeOffset? RunningSince { get; private set; }

    /// <summary>
    /// How many jobs have run to their end.
    /// </summary>
    public long JobsExecuted => Interlocked.Read(ref jobsExecuted);

    private long jobsExecuted;
}
