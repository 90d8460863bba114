using Quartz.Impl.Matchers;
using Quartz.Impl.Triggers;
using System.Runtime.CompilerServices;

namespace Quartz;


/// <summary>
/// Provides factory methods for working with composite keys and <see cref="CompositeScheduleBuilder" />.
/// </summary>
public static class CompositeUtil
{
    /// <summary>
    /// Parses composite identity string into a <see cref="CompositeJobKey" />.
    /// </summary>
    public static CompositeJobKey ParseCompositeJobKey(this IScheduler scheduler, string source)
    {
        // The null-forgiving operator adds no check at run time, so whatever Parse leaves in key
        // is returned unchanged.
        CompositeJobKey.Parse(scheduler, source, out var key);
        return key!;
    }

    /// <summary>
    /// Parses composite identity string into a <see cref="CompositeTriggerKey" />.
    /// </summary>
    public static CompositeTriggerKey ParseCompositeTriggerKey(this IScheduler scheduler, string source)
    {
        CompositeTriggerKey.Parse(scheduler, source, out var key);
        return key!;
    }

    /// <summary>
    /// Formats a <see cref="CompositeJobKey" /> as a composite identity string for the given scheduler.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="scheduler">The scheduler.</param>
    public static string AsSourceString(this CompositeJobKey key, IScheduler scheduler)
    {
        // Only the scheduler's instance id is used; nothing else on the scheduler is read.
        return key.AsSourceString(scheduler.SchedulerInstanceId);
    }

    /// <summary>
    /// Adds the other entries from this <see cref="CompositeScheduleBuilder" /> into the target one.
    /// </summary>
    public static CompositeScheduleBuilder CombinedWith(this CompositeScheduleBuilder target, CompositeScheduleBuilder other)
    {
        // Entries are appended in the order of other, with no duplicate check. Target is changed
        // in place and returned for chaining, while other is only read.
        foreach (var entry in other.Entries)
        {
            target.Entries.Add(entry);
        }

        return target;
    }
}
