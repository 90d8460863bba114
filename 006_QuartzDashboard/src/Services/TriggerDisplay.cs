using System.Globalization;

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
    public static string? ScheduleSummary(ITrigger trigger) => trigger switch
    {
        ICronTrigger cron => $"{cron.CronExpressionString} ({cron.TimeZone.Id})",
        ISimpleTrigger { RepeatCount: 0 } => "once",
        ISimpleTrigger simple => string.Create(CultureInfo.InvariantCulture, $"every {simple.RepeatInterval}")
            + (simple.RepeatCount < 0 ? ", forever" : string.Create(CultureInfo.InvariantCulture, $", {simple.RepeatCount} more time(s)")),
        _ => null
    };
}
