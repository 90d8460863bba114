namespace Quartz.Impl.Triggers;

/// <summary>
/// Fires at the times its cron expression names, read in its time zone.
/// </summary>
public class CronTriggerImpl : AbstractTrigger, ICronTrigger
{
    private readonly CronExpression cronExpression;

    /// <exception cref="FormatException">The expression is malformed.</exception>
    public CronTriggerImpl(TriggerKey key, JobKey jobKey, DateTimeOffset startTimeUtc, string cronExpression, TimeZoneInfo timeZone)
        : base(key, jobKey, startTimeUtc)
    {
        this.cronExpression = new CronExpression(cronExpression) { TimeZone = timeZone };
    }

    public string CronExpressionString => cronExpression.CronExpressionString;

    public TimeZoneInfo TimeZone => cronExpression.TimeZone;

    public override DateTimeOffset? GetFireTimeAfter(DateTimeOffset? afterTime)
    {
        var after = afterTime ?? DateTimeOffset.UtcNow;
        if (after < StartTimeUtc)
        {
            after = StartTimeUtc.AddTicks(-1);
        }
        return cronExpression.GetNextValidTimeAfter(after);
    }
}
