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
}
