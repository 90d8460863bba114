using System.Collections.Specialized;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Quartz.Dashboard.Services;
using Quartz.Impl;

namespace Quartz.Dashboard.Tests;

/// <summary>
/// A scheduler of its own, not started, that the dashboard's services in a bunit context work on.
/// </summary>
public abstract class TriggerScheduler : BunitContext
{
    protected TriggerScheduler()
    {
        Scheduler = new StdSchedulerFactory(new NameValueCollection { ["quartz.scheduler.instanceName"] = Guid.NewGuid().ToString("N") })
            .GetScheduler();
        // What AddQuartzDashboard registers, less the server rendering bunit stands in for.
        Services.AddOptions<QuartzDashboardOptions>();
        Services.AddSingleton<IQuartzApiClient, InProcessQuartzApiClient>();
        Services.AddSingleton<DashboardActionLog>();
        Services.AddSingleton<SchedulerAuthorization>();
        Services.AddScoped<SchedulerState>();
        Services.AddScoped<ToastService>();
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.GetRequiredService<SchedulerState>().ActiveSchedulerName = Scheduler.SchedulerName;
    }

    protected IScheduler Scheduler { get; }

    protected DashboardActionLog ActionLog => Services.GetRequiredService<DashboardActionLog>();

    protected ToastService Toasts => Services.GetRequiredService<ToastService>();

    protected IQuartzApiClient Api => Services.GetRequiredService<IQuartzApiClient>();

    public class NoteJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
        }
    }

    /// <summary>
    /// Stores a job with a trigger that fires every hour from <paramref name="start"/>, or on
    /// <paramref name="cron"/> when given.
    /// </summary>
    protected ITrigger Schedule(string group, string name, string? cron = null, DateTimeOffset? start = null, string? calendar = null)
    {
        var builder = TriggerBuilder.Create().WithIdentity(name, group).StartAt(start ?? DateTimeOffset.UtcNow.AddHours(1))
            .ModifiedByCalendar(calendar).UsingJobData("batch", "first");
        builder = cron is null
            ? builder.WithSimpleSchedule(s => s.WithIntervalInSeconds(3600).RepeatForever())
            : builder.WithCronSchedule(cron, c => c.InTimeZone(TimeZoneInfo.Utc));
        var trigger = builder.Build();
        Scheduler.ScheduleJob(JobBuilder.Create<NoteJob>().WithIdentity(group + "-" + name, group).Build(), trigger);
        return trigger;
    }

    protected TriggerKeyDto Key(string group, string name) => new(group, name);

    protected ITrigger Stored(string group, string name) => Scheduler.GetTrigger(new TriggerKey(name, group))!;

    protected override void Dispose(bool disposing)
    {
        Scheduler.Shutdown();
        base.Dispose(disposing);
    }
}
