using Quartz.Impl.Triggers;

namespace Quartz;

/// <summary>
/// Builds an <see cref="ITrigger"/>: a simple schedule unless a cron schedule is given.
/// </summary>
public class TriggerBuilder
{
    private TriggerKey? key;
    private JobKey? jobKey;
    private string? description;
    private string? calendarName;
    private int priority = 5;
    private DateTimeOffset startTime = DateTimeOffset.UtcNow;
    private readonly JobDataMap jobDataMap = new();
    private SimpleScheduleBuilder simpleSchedule = new();
    private string? cronExpression;
    private CronScheduleBuilder cronSchedule = new();

    private TriggerBuilder()
    {
    }

    public static TriggerBuilder Create() => new();

    public TriggerBuilder WithIdentity(string name) => WithIdentity(new TriggerKey(name));

    public TriggerBuilder WithIdentity(string name, string group) => WithIdentity(new TriggerKey(name, group));

    public TriggerBuilder WithIdentity(TriggerKey triggerKey)
    {
        key = triggerKey;
        return this;
    }

    public TriggerBuilder WithDescription(string? triggerDescription)
    {
        description = triggerDescription;
        return this;
    }

    public TriggerBuilder WithPriority(int triggerPriority)
    {
        priority = triggerPriority;
        return this;
    }

    public TriggerBuilder ModifiedByCalendar(string? name)
    {
        calendarName = name;
        return this;
    }

    public TriggerBuilder StartAt(DateTimeOffset startTimeUtc)
    {
        startTime = startTimeUtc;
        return this;
    }

    public TriggerBuilder StartNow() => StartAt(DateTimeOffset.UtcNow);

    public TriggerBuilder ForJob(JobKey job)
    {
        jobKey = job;
        return this;
    }

    public TriggerBuilder ForJob(IJobDetail jobDetail) => ForJob(jobDetail.Key);

    public TriggerBuilder UsingJobData(string dataKey, object value)
    {
        jobDataMap[dataKey] = value;
        return this;
    }

    public TriggerBuilder WithSimpleSchedule(Action<SimpleScheduleBuilder>? action = null)
    {
        simpleSchedule = new SimpleScheduleBuilder();
        action?.Invoke(simpleSchedule);
        cronExpression = null;
        return this;
    }

    /// <exception cref="FormatException">The expression is malformed.</exception>
    public TriggerBuilder WithCronSchedule(string expression, Action<CronScheduleBuilder>? action = null)
    {
        _ = new CronExpression(expression);
        cronExpression = expression;
        cronSchedule = new CronScheduleBuilder();
        action?.Invoke(cronSchedule);
        return this;
    }

    /// <summary>
    /// A trigger given no identity gets a unique name in the default group; one given no job is bound to the job it
    /// is scheduled with.
    /// </summary>
    public ITrigger Build()
    {
        var triggerKey = key ?? new TriggerKey(Guid.NewGuid().ToString("N"));
        var job = jobKey ?? new JobKey(triggerKey.Name, triggerKey.Group);
        AbstractTrigger trigger = cronExpression is null
            ? new SimpleTriggerImpl(triggerKey, job, startTime, simpleSchedule.Interval, simpleSchedule.RepeatCount)
            : new CronTriggerImpl(triggerKey, job, startTime, cronExpression, cronSchedule.TimeZone);
        trigger.Description = description;
        trigger.CalendarName = calendarName;
        trigger.Priority = priority;
        trigger.JobDataMap = new JobDataMap(jobDataMap);
        return trigger;
    }
}

/// <summary>
/// The interval and repeat count of a simple trigger; by default it fires once.
/// </summary>
public class SimpleScheduleBuilder
{
    internal TimeSpan Interval { get; private set; }

    internal int RepeatCount { get; private set; }

    public SimpleScheduleBuilder WithIntervalInSeconds(int seconds)
    {
        Interval = TimeSpan.FromSeconds(seconds);
        return this;
    }

    /// <summary>
    /// How often it fires after the first time.
    /// </summary>
    public SimpleScheduleBuilder WithRepeatCount(int repeatCount)
    {
        RepeatCount = repeatCount;
        return this;
    }

    public SimpleScheduleBuilder RepeatForever()
    {
        RepeatCount = SimpleTriggerImpl.RepeatIndefinitely;
        return this;
    }
}

/// <summary>
/// The time zone a cron trigger reads its expression in; the machine's local zone by default.
/// </summary>
public class CronScheduleBuilder
{
    internal TimeZoneInfo TimeZone { get; private set; } = TimeZoneInfo.Local;

    public CronScheduleBuilder InTimeZone(TimeZoneInfo timeZone)
    {
        TimeZone = timeZone;
        return this;
    }
}
