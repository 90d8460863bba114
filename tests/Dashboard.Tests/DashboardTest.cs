using System.Collections.Concurrent;
using System.Collections.Specialized;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Quartz;
using Quartz.Dashboard;
using Quartz.Dashboard.Services;
using Quartz.Impl;

namespace Dashboard.Tests;

/// <summary>
/// A bunit context with the dashboard's services as AddQuartzDashboard() registers them, and
/// schedulers of its own that are shut down with it.
/// </summary>
public abstract class DashboardTest : BunitContext
{
    private readonly List<IScheduler> schedulers = [];

    protected DashboardTest()
    {
        // What AddQuartzDashboard() registers for the pages and the scheduler's history and events; the
        // framework's own server services stay bunit's.
        var registered = new ServiceCollection().AddQuartzDashboard();
        foreach (var service in registered.Where(d => d.ServiceType.Assembly == typeof(QuartzDashboardOptions).Assembly
                                                      || d.ServiceType.Assembly == typeof(IScheduler).Assembly))
        {
            Services.Add(service);
        }
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Filters wait out their debounce; slow machines get room.
        DefaultWaitTimeout = TimeSpan.FromSeconds(5);
    }

    protected SchedulerState State => Services.GetRequiredService<SchedulerState>();

    protected QuartzDashboardOptions Options => Services.GetRequiredService<IOptions<QuartzDashboardOptions>>().Value;

    protected DashboardActionLog ActionLog => Services.GetRequiredService<DashboardActionLog>();

    /// <summary>
    /// A scheduler under a name no other test uses, made the active one.
    /// </summary>
    protected IScheduler NewScheduler(string name, bool active = true)
    {
        var scheduler = new StdSchedulerFactory(new NameValueCollection { ["quartz.scheduler.instanceName"] = name }).GetScheduler();
        schedulers.Add(scheduler);
        if (active)
        {
            State.ActiveSchedulerName = name;
        }
        return scheduler;
    }

    /// <summary>
    /// A recording job with an hourly trigger whose first fire is an hour away.
    /// </summary>
    protected static void AddJob(IScheduler scheduler, string group, string name, string? calendar = null)
    {
        var job = JobBuilder.Create<RecordingJob>().WithIdentity(name, group).UsingJobData("greeting", "hello").Build();
        var trigger = TriggerBuilder.Create()
            .WithIdentity(name + "-trigger", group)
            .StartAt(DateTimeOffset.UtcNow.AddHours(1))
            .ModifiedByCalendar(calendar)
            .WithSimpleSchedule(s => s.WithIntervalInSeconds(3600).RepeatForever())
            .Build();
        scheduler.ScheduleJob(job, trigger);
    }

    protected override void Dispose(bool disposing)
    {
        foreach (var scheduler in schedulers)
        {
            scheduler.Shutdown();
        }
        base.Dispose(disposing);
    }
}

/// <summary>
/// Records each run with the data it was given.
/// </summary>
public class RecordingJob : IJob
{
    public static readonly ConcurrentQueue<(string Scheduler, JobKey Job, JobDataMap Data)> Runs = new();

    public void Execute(IJobExecutionContext context)
        => Runs.Enqueue((context.Scheduler.SchedulerName, context.JobDetail.Key, context.MergedJobDataMap));
}
