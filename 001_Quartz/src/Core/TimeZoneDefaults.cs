using Quartz.Extensibility;
using Quartz.Impl.Triggers;

namespace Quartz.Core;

/// <summary>
/// Applies the configured default time zone to triggers
/// that did not state a time zone explicitly.
/// </summary>
internal static class TimeZoneDefaults
{
    /// <summary>
    /// Returns whether existing trigger's time zone was replaced with the default.
    /// </summary>
    internal static bool Apply(IMutableTrigger trigger, TimeZoneInfo defaultTimeZone)
    {
        // A null default means none is configured, so the trigger is left untouched.
        if (defaultTimeZone is null)
        {
            return false;
        }

        // only touch triggers whose time zone was not set explicitly
        if (trigger is not TriggerBase triggerBase || triggerBase.TimeZoneStated)
        {
            // Only TriggerBase records whether a zone was stated, so other triggers are skipped.
            return false;
        }

        TimeZoneInfo configured;
        switch (trigger)
        {
            case CronTriggerImpl cron:
                // The prior zone is read before overwriting so the result can be compared.
                configured = cron.TimeZone;
                cron.TimeZone = defaultTimeZone;
                break;
            case CalendarIntervalTriggerImpl interval:
                configured = interval.TimeZone;
                interval.TimeZone = defaultTimeZone;
                break;
            case DailyTimeIntervalTriggerImpl dailyInterval:
                configured = dailyInterval.TimeZone;
                dailyInterval.TimeZone = defaultTimeZone;
                break;
            case RecurrenceTriggerImpl recurrence:
                configured = recurrence.TimeZone;
                recurrence.TimeZone = defaultTimeZone;
                break;
            default:
                // Other trigger types have no zone to default and stay unchanged.
                return false;
        }

        // The zone is assigned even when equal, but this reports false then; a UTC trigger given a
        // UTC default returns false.
        return configured.Equals(defaultTimeZone) is false;
    }
}
