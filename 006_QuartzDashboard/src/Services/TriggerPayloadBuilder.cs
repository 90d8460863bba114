using System.Diagnostics.CodeAnalysis;
using Quartz.Impl.Triggers;

namespace Quartz.Dashboard.Services;

/// <summary>
/// Builds the triggers the pages send in place of stored ones.
/// </summary>
public static class TriggerPayloadBuilder
{
    /// <summary>
    /// A copy of a cron trigger, every detail kept, that fires on another expression from now on (or
    /// from its start time, when that is later). False for a trigger of another kind, and for an
    /// expression that is malformed.
    /// </summary>
    public static bool TryWithCronExpression(ITrigger trigger, string cronExpression, [NotNullWhen(true)] out ITrigger? replacement)
    {
        replacement = null;
        if (trigger is not ICronTrigger cron)
        {
            return false;
        }

        CronTriggerImpl rebuilt;
        try
        {
            var now = DateTimeOffset.UtcNow;
            rebuilt = new CronTriggerImpl(cron.Key, cron.JobKey, cron.StartTimeUtc > now ? cron.StartTimeUtc : now, cronExpression, cron.TimeZone);
        }
        catch (FormatException)
        {
            return false;
        }

        rebuilt.Description = cron.Description;
        rebuilt.CalendarName = cron.CalendarName;
        rebuilt.JobDataMap = new JobDataMap(cron.JobDataMap);
        rebuilt.Priority = cron.Priority;
        rebuilt.MisfireInstruction = cron.MisfireInstruction;
        rebuilt.ExecutionGroup = cron.ExecutionGroup;
        rebuilt.RetryPolicy = cron.RetryPolicy;
        rebuilt.PreferredNode = cron.PreferredNode;
        rebuilt.OverlapPolicy = cron.OverlapPolicy;
        replacement = rebuilt;
        return true;
    }
}
