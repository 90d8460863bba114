using System.Globalization;

namespace Quartz.Impl.Triggers;

/// <summary>
/// Puts a trigger's schedule in words, and gives the expression it is written in, if any.
/// </summary>
public static class ScheduleDescriber
{
    /// <summary>
    /// The cron expression with its zone, or the interval and repeat count of a simple trigger; null for
    /// another kind.
    /// </summary>
    public static string? Describe(ITrigger trigger) => trigger switch
    {
        ICronTrigger cron => $"{cron.CronExpressionString} ({cron.TimeZone.Id})",
        ISimpleTrigger { RepeatCount: 0 } => "once",
        ISimpleTrigger simple => string.Create(CultureInfo.InvariantCulture, $"every {simple.RepeatInterval}")
            + (simple.RepeatCount < 0 ? ", forever" : string.Create(CultureInfo.InvariantCulture, $", {simple.RepeatCount} more time(s)")),
        _ => null
    };

    /// <summary>
    /// The cron expression of a cron trigger; null for a trigger written in no expression.
    /// </summary>
    public static string? Expression(ITrigger trigger) => (trigger as ICronTrigger)?.CronExpressionString;
}
