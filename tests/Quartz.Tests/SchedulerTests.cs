/*
 * Integration tests that run real schedulers and watch their jobs fire through a static map of
 * fire times keyed by scheduler name. Each test instance builds its own scheduler under a fresh
 * random name, registers an empty queue for it before anything can run, and shuts the scheduler
 * down in Dispose. The nested jobs record their fire time under the name of the scheduler that ran
 * them, so instances running side by side see only their own firings. Positive checks poll with
 * WaitFor, while fixed sleeps show that something did not happen.
 */
using System.Collections.Concurrent;
using System.Collections.Specialized;

using Microsoft.Extensions.DependencyInjection;

using Quartz.Impl;
using Quartz.Impl.Triggers;

namespace Quartz.Tests;

/// <summary>
/// Schedulers firing real jobs.
/// </summary>
public class SchedulerTests : IDisposable
{
    /// <summary>
    /// Static because the scheduler, not the test, creates the job instances, so jobs can reach
    /// test state only through shared storage; keying by scheduler name keeps concurrent test
    /// instances apart.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ConcurrentQueue<DateTimeOffset>> Fired = new();

    /// <summary>
    /// A unique name matters because the factory returns the already registered scheduler for a
    /// name it has seen before, as FactoryHandsBackTheSameSchedulerForTheSameName shows.
    /// </summary>
    private readonly string name = Guid.NewGuid().ToString("N");
    private readonly IScheduler scheduler;

    public SchedulerTests()
    {
        scheduler = new StdSchedulerFactory(new NameValueCollection { ["quartz.scheduler.instanceName"] = name }).GetScheduler();
        // Set before Start, since the jobs read Fired by the indexer and a missing key would throw
        // inside the job.
        Fired[name] = new ConcurrentQueue<DateTimeOffset>();
    }

    public void Dispose() => scheduler.Shutdown();

    private ConcurrentQueue<DateTimeOffset> Fires => Fired[name];

    public class RecordingJob : IJob
    {
        public void Execute(IJobExecutionContext context) =>
            Fired[context.Scheduler.SchedulerName].Enqueue(context.FireTimeUtc);
    }

    public class ThrowingJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            Fired[context.Scheduler.SchedulerName].Enqueue(context.FireTimeUtc);
            // The fire time is enqueued before throwing, so every failed attempt is still counted.
            throw new InvalidOperationException("job failed");
        }
    }

    public class SlowJob : IJob
    {
        public void Execute(IJobExecutionContext context)
        {
            Fired[context.Scheduler.SchedulerName].Enqueue(context.FireTimeUtc);
            // Holding the firing for 1.5 s makes it outlast a 1 s interval, which the concurrency
            // and overlap tests depend on.
            Thread.Sleep(1500);
        }
    }

    private static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
    {
        // SpinUntil returns false on timeout instead of throwing, so the surrounding Assert.True
        // reports the failure.
        return SpinWait.SpinUntil(condition, milliseconds);
    }

    [Fact]
    public void SimpleTriggerFiresItsRepeatCountAndCompletes()
    {
        var job = JobBuilder.Create<RecordingJob>().WithIdentity("job").Build();
        // A repeat count of 2 gives three firings, at start, +1 s and +2 s, so the first and third
        // are about 2 s apart, inside the 1.8 to 2.5 window.
        var trigger = TriggerBuilder.Create().WithIdentity("trigger").StartNow()
            .WithSimpleSchedule(x => x.WithIntervalInSeconds(1).WithRepeatCount(2)).Build();
        scheduler.ScheduleJob(job, trigger);
        scheduler.Start();

        Assert.True(WaitFor(() => Fires.Count == 3));
        // After its last firing the trigger is gone (state None), and the job, stored without
        // StoreDurably, is deleted with it.
        Assert.True(WaitFor(() => scheduler.GetTriggerState(trigger.Key) == TriggerState.None));
        Assert.False(scheduler.CheckExists(job.Key));
        var times = Fires.ToArray();
        Assert.InRange((times[2] - times[0]).TotalSeconds, 1.8, 2.5);
    }

    [Fact]
    public void ThrowingJobDoesNotStopTheScheduler()
    {
        scheduler.ScheduleJob(JobBuilder.Create<ThrowingJob>().Build(),
            TriggerBuilder.Create().StartNow().WithSimpleSchedule(x => x.WithIntervalInSeconds(1).RepeatForever()).Build());
        scheduler.Start();

        // With a 1 s interval a second firing is due near 1 s; 3.5 s leaves margin and proves the
        // exception did not stop firing.
        Assert.True(WaitFor(() => Fires.Count >= 2, 3500));
    }

    [Fact]
    public void ShutdownStopsFiringAndFreesTheName()
    {
        scheduler.ScheduleJob(JobBuilder.Create<RecordingJob>().Build(),
            TriggerBuilder.Create().StartNow().WithSimpleSchedule(x => x.WithIntervalInSeconds(1).RepeatForever()).Build());
        scheduler.Start();
        Assert.True(WaitFor(() => Fires.Count >= 1));

        // Waiting for running jobs makes the count read next final, and the 1.5 s sleep spans more
        // than one interval, so any further firing would show.
        scheduler.Shutdown(waitForJobsToComplete: true);
        var count = Fires.Count;
        Thread.Sleep(1500);

        Assert.Equal(count, Fires.Count);
        Assert.Throws<SchedulerException>(() => scheduler.Start());
        Assert.Null(SchedulerRepository.Instance.Lookup(name));
    }

    [Fact]
    public void FactoryHandsBackTheSameSchedulerForTheSameName()
    {
        // Same instance name as the constructor, so the factory must return the registered
        // scheduler rather than build a new one.
        var again = new StdSchedulerFactory(new NameValueCollection { ["quartz.scheduler.instanceName"] = name }).GetScheduler();

        Assert.Same(scheduler, again);
        Assert.Same(scheduler, SchedulerRepository.Instance.Lookup(name));
    }

    [Fact]
    public void NothingFiresBeforeStartOrInStandby()
    {
        // A trigger without a schedule fires once; the sleep shows it stays idle until Start.
        scheduler.ScheduleJob(JobBuilder.Create<RecordingJob>().Build(), TriggerBuilder.Create().StartNow().Build());
        Thread.Sleep(500);
        Assert.Empty(Fires);

        scheduler.Start();
        Assert.True(WaitFor(() => Fires.Count == 1));
        scheduler.Standby();
        // StoreDurably is required because a job added without a trigger is otherwise refused, as
        // StoreRefusesDuplicatesAndUnknownReferences checks.
        var job = JobBuilder.Create<RecordingJob>().StoreDurably().Build();
        scheduler.AddJob(job, false);
        // Requested during standby, this firing only runs after the second Start, which brings the
        // count to 2.
        scheduler.TriggerJob(job.Key);
        Thread.Sleep(500);
        Assert.Single(Fires);

        scheduler.Start();
        Assert.True(WaitFor(() => Fires.Count == 2));
    }

    [Fact]
    public void PausedTriggerDoesNotFireUntilResumed()
    {
        // Starting 300 ms ahead ensures the pause below is in place before the trigger is due; the
        // 800 ms sleep then runs well past that time.
        var trigger = TriggerBuilder.Create().StartAt(DateTimeOffset.UtcNow.AddMilliseconds(300)).Build();
        scheduler.ScheduleJob(JobBuilder.Create<RecordingJob>().Build(), trigger);
        scheduler.PauseTrigger(trigger.Key);
        scheduler.Start();
        Thread.Sleep(800);
        Assert.Empty(Fires);
        Assert.Equal(TriggerState.Paused, scheduler.GetTriggerState(trigger.Key));

        scheduler.ResumeTrigger(trigger.Key);
        Assert.True(WaitFor(() => Fires.Count == 1));
    }

    [Fact]
    public void JobDisallowingConcurrencyBlocksItsOtherTriggers()
    {
        // Both triggers are due at once; disallowing concurrency holds the second until the first
        // 1.5 s run ends, so after 500 ms there is still one firing, and the gap is at least 1.4 s
        // to allow timing slack.
        var job = JobBuilder.Create<SlowJob>().DisallowConcurrentExecution().StoreDurably().Build();
        scheduler.AddJob(job, false);
        var first = TriggerBuilder.Create().ForJob(job).StartNow().Build();
        var second = TriggerBuilder.Create().ForJob(job).StartNow().Build();
        scheduler.ScheduleJob(first);
        scheduler.ScheduleJob(second);
        scheduler.Start();

        Assert.True(WaitFor(() => Fires.Count == 1));
        Thread.Sleep(500);
        Assert.Single(Fires);
        Assert.True(WaitFor(() => Fires.Count == 2));
        var times = Fires.ToArray();
        Assert.True(times[1] - times[0] >= TimeSpan.FromSeconds(1.4));
    }

    [Fact]
    public void StoreRefusesDuplicatesAndUnknownReferences()
    {
        var job = JobBuilder.Create<RecordingJob>().WithIdentity("job1").Build();
        // Set an hour ahead so nothing fires during the test; each following call reuses a key or
        // names a job or calendar that does not exist.
        scheduler.ScheduleJob(job, TriggerBuilder.Create().WithIdentity("t1").StartAt(DateTimeOffset.UtcNow.AddHours(1)).Build());

        Assert.Throws<ObjectAlreadyExistsException>(() => scheduler.ScheduleJob(
            JobBuilder.Create<RecordingJob>().WithIdentity("job1").Build(), TriggerBuilder.Create().Build()));
        Assert.Throws<ObjectAlreadyExistsException>(() => scheduler.ScheduleJob(
            TriggerBuilder.Create().WithIdentity("t1").ForJob(job).Build()));
        Assert.Throws<JobPersistenceException>(() => scheduler.ScheduleJob(
            TriggerBuilder.Create().ForJob(new JobKey("missing")).Build()));
        Assert.Throws<SchedulerException>(() => scheduler.AddJob(JobBuilder.Create<RecordingJob>().Build(), false));
        Assert.Throws<JobPersistenceException>(() => scheduler.ScheduleJob(
            TriggerBuilder.Create().ForJob(job).ModifiedByCalendar("none").Build()));
    }

    [Fact]
    public void UnscheduleAndRescheduleKeepTheJobAsLongAsItHasATrigger()
    {
        var job = JobBuilder.Create<RecordingJob>().Build();
        var later = DateTimeOffset.UtcNow.AddHours(1);
        var first = TriggerBuilder.Create().StartAt(later).Build();
        var second = TriggerBuilder.Create().ForJob(job).StartAt(later).Build();
        scheduler.ScheduleJob(job, first);
        scheduler.ScheduleJob(second);

        var replacement = TriggerBuilder.Create().StartAt(later.AddHours(1)).Build();
        // The replacement was built without ForJob, yet takes over the old trigger's job key;
        // RescheduleJob returns its first fire time.
        Assert.Equal(later.AddHours(1), scheduler.RescheduleJob(first.Key, replacement));
        Assert.Equal(job.Key, replacement.JobKey);
        // first.Key was removed by the reschedule above, so rescheduling it again returns null.
        Assert.Null(scheduler.RescheduleJob(first.Key, TriggerBuilder.Create().Build()));
        Assert.Throws<SchedulerException>(() => scheduler.RescheduleJob(replacement.Key,
            TriggerBuilder.Create().WithCronSchedule("0 0 0 1 1 ? 2020").Build()));
        Assert.True(scheduler.CheckExists(replacement.Key));

        Assert.True(scheduler.UnscheduleJob(second.Key));
        Assert.True(scheduler.CheckExists(job.Key));
        Assert.True(scheduler.UnscheduleJob(replacement.Key));
        // The non-durable job lives while any trigger references it and is deleted with its last
        // one.
        Assert.False(scheduler.CheckExists(job.Key));
    }

    [Fact]
    public void SkipTriggerIsSkippedWhileItsFiringRunsAndAllowTriggerOverlaps()
    {
        // History is installed before Start so the first firings are recorded.
        var history = History();
        var skip = (AbstractTrigger) TriggerBuilder.Create().StartNow().WithSimpleSchedule(x => x.WithIntervalInSeconds(1).RepeatForever()).Build();
        skip.OverlapPolicy = OverlapPolicy.Skip;
        var allow = TriggerBuilder.Create().StartNow().WithSimpleSchedule(x => x.WithIntervalInSeconds(1).RepeatForever()).Build();
        scheduler.ScheduleJob(JobBuilder.Create<SlowJob>().Build(), skip);
        scheduler.ScheduleJob(JobBuilder.Create<SlowJob>().Build(), allow);
        scheduler.Start();

        // The allow trigger gets two live firings of the 1.5 s job, while the skip trigger's next
        // due time during its running firing is logged as a misfire with reason Overlap and leaves
        // only one live firing.
        Assert.True(WaitFor(() => scheduler.QueryFireInstances().Count(firing => firing.TriggerKey.Equals(allow.Key)) == 2));
        Assert.True(WaitFor(() => history.Misfires(name).Any(misfire => misfire.TriggerName == skip.Key.Name)));
        Assert.Equal(MisfireReason.Overlap, history.Misfires(name)[^1].Reason);
        Assert.Single(scheduler.QueryFireInstances(), firing => firing.TriggerKey.Equals(skip.Key));
    }

    [Fact]
    public void FailingFiringIsRetriedUntilItsAttemptsAreSpentThenTheTriggerKeepsItsSchedule()
    {
        var history = History();
        // A one-hour interval means all three executions are the first firing and its retries, not
        // regular fires.
        var trigger = (AbstractTrigger) TriggerBuilder.Create().StartNow().WithSimpleSchedule(x => x.WithIntervalInSeconds(3600).RepeatForever()).Build();
        trigger.RetryPolicy = RetryPolicy.Fixed(2, TimeSpan.FromMilliseconds(200));
        scheduler.ScheduleJob(JobBuilder.Create<ThrowingJob>().Build(), trigger);
        scheduler.Start();

        Assert.True(WaitFor(() => history.Executions(name).Count == 3));
        Thread.Sleep(500);
        Assert.Equal(3, Fires.Count);
        var runs = history.Executions(name).Reverse().ToList();
        // Reversing puts attempt 0 first; two retries follow one initial attempt, and only the
        // last attempt schedules no further retry.
        Assert.Equal([true, true, false], runs.Select(run => run.RetryScheduled));
        Assert.Equal([0, 1, 2], runs.Select(run => run.RetryAttempt));
        // Once the retries are spent the trigger's attempt counter resets and its normal schedule
        // advances by one interval from the start.
        Assert.Equal(0, trigger.RetryAttempt);
        Assert.Equal(trigger.StartTimeUtc, trigger.PreviousFireTimeUtc);
        Assert.Equal(trigger.StartTimeUtc.AddHours(1), trigger.NextFireTimeUtc);
    }

    /// <summary>
    /// Has the scheduler record its runs and misfires in memory.
    /// </summary>
    private InMemoryExecutionHistoryStore History()
    {
        ((StdScheduler) scheduler).RecordExecutionHistory(new ServiceCollection().AddOptions()
            .AddSingleton<IExecutionHistoryStore, InMemoryExecutionHistoryStore>().BuildServiceProvider());
        // Cast back to the concrete store so tests can read its Executions and Misfires lists.
        return (InMemoryExecutionHistoryStore) ((StdScheduler) scheduler).ExecutionHistory!;
    }
}
