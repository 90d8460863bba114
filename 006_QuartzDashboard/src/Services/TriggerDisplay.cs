using Quartz.Impl.Triggers;

namespace Quartz.Dashboard.Services;

/// <summary>
/// How the pages name a trigger's kind and schedule.
/// </summary>
public static class TriggerDisplay
{
    public static string TypeName(ITrigger trigger) => trigger switch
    {
        ICronTrigger => "Cron",
        ISimpleTrigger => "Simple",
        _ => trigger.GetType().Name
    };

    /// <summary>
    /// The cron expression (with its zone), or the interval and repeat count of a simple trigger.
    /// </summary>
    public static string? ScheduleSummary(ITrigger trigger) => ScheduleDescriber.Describe(trigger);
}
