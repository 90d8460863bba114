using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Dashboard.Services;

namespace Dashboard.Tests;

/// <summary>
/// A dashboard test with a scheduler of its own, not started, and triggers stored in it.
/// </summary>
public abstract class TriggerTest : DashboardTest
{
    protected TriggerTest()
    {
        Scheduler = NewScheduler("triggers-" + Guid.NewGuid().ToString("N"));
    }

    protected IScheduler Scheduler { get; }

    protected ToastService Toasts => Services.GetRequiredService<ToastService>();

    protected IQuartzApiClient Api => Services.GetRequiredService<IQuartzApiClient>();

    /// <summary>
    /// Stores a job with a trigger that fires every hour from <paramref name="start"/> (an hour from
    /// now by default), or on <paramref name="cron"/> in UTC when given.
    /// </summary>
    protected ITrigger Schedule(string group, string name, string? cron = null, DateTimeOffset? start = null, string? calendar = null)
    {
        var builder = TriggerBuilder.Create().WithIdentity(name, group).StartAt(start ?? DateTimeOffset.UtcNow.AddHours(1))
            .ModifiedByCalendar(calendar).UsingJobData("batch", "first");
        builder = cron is null
            ? builder.WithSimpleSchedule(s => s.WithIntervalInSeconds(3600).RepeatForever())
            : builder.WithCronSchedule(cron, c => c.InTimeZone(TimeZoneInfo.Utc));
        var trigger = builder.Build();
        Scheduler.ScheduleJob(JobBuilder.Create<RecordingJob>().WithIdentity(group + "-" + name, group).Build(), trigger);
        return trigger;
    }

    protected static TriggerKeyDto Key(string group, string name) => new(group, name);

    protected ITrigger Stored(string group, string name) => Scheduler.GetTrigger(new TriggerKey(name, group))!;
}
