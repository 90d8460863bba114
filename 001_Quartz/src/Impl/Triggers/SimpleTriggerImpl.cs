namespace Quartz.Impl.Triggers;

/// <summary>
/// Fires at its start time and then every <see cref="RepeatInterval"/>, <see cref="RepeatCount"/> more times.
/// </summary>
public class SimpleTriggerImpl : AbstractTrigger, ISimpleTrigger
{
    public const int RepeatIndefinitely = -1;

    public SimpleTriggerImpl(TriggerKey key, JobKey jobKey, DateTimeOffset startTimeUtc, TimeSpan repeatInterval, int repeatCount)
        : base(key, jobKey, startTimeUtc)
    {
        RepeatInterval = repeatInterval;
        RepeatCount = repeatCount;
    }

    public int RepeatCount { get; }

    public TimeSpan RepeatInterval { get; }

    public override DateTimeOffset? GetFireTimeAfter(DateTimeOffset? afterTime)
    {
        var after = afterTime ?? DateTimeOffset.UtcNow;
        if (after < StartTimeUtc)
        {
            return StartTimeUtc;
        }
        if (RepeatCount == 0 || RepeatInterval <= TimeSpan.Zero)
        {
            return null;
        }
        // Fire n is the start time plus n intervals; the first one after the given time is wanted.
        var n = (after - StartTimeUtc).Ticks / RepeatInterval.Ticks + 1;
        if (RepeatCount != RepeatIndefinitely && n > RepeatCount)
        {
            return null;
        }
        return StartTimeUtc.AddTicks(n * RepeatInterval.Ticks);
    }
}
