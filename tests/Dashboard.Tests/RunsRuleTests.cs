/*
 * Checks the rules behind the run pages directly against schedulers, stores and static helpers,
 * without rendering pages. Recording attaches an in-memory execution history with the given bounds
 * to a fresh scheduler, then starts it with the durable job g.quick. Done waits until the firings
 * made by hand have finished, so Runs reads a settled history. The group-key test calls the static
 * ExecutionLimits helpers with no scheduler at all.
 */
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Dashboard.Services;
using Quartz.Impl;

namespace Dashboard.Tests;

/// <summary>
/// The rules the run pages rest on: the history's bounds, the execution-group keys, and how listeners
/// shape a firing.
/// </summary>
public class RunsRuleTests : DashboardTest
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public void History_keeps_the_newest_runs_per_scheduler_caps_the_input_and_can_be_switched_off()
    {
        // "one" and "two" are 3 bytes each and fit the 4-byte cap; "ééé" is 6 bytes in UTF-8, so
        // its run is kept without its input.
        var bounded = Recording(NewScheduler("rules-bounded"), o =>
        {
            o.MaxEntriesPerScheduler = 2;
            o.RecordInput = true;
            o.MaxInputBytes = 4;
        });
        var other = Recording(NewScheduler("rules-other"), o => o.MaxEntriesPerScheduler = 2);
        foreach (var input in new[] { "one", "two", "ééé" })
        {
            bounded.TriggerJob(new JobKey("quick", "g"), new JobDataMap { ["QRTZ_JOB_INPUT"] = input });
            // Each firing finishes before the next is made, so the history holds the runs in
            // firing order.
            Done(bounded);
        }
        other.TriggerJob(new JobKey("quick", "g"));
        Done(other);
        // The second scheduler, with the same cap, records its single run apart from the bounded
        // one.
        Assert.Single(Runs(other));

        // Three runs against a cap of 2 leave the newest two, newest first: "ééé" marked too large
        // with no input, then "two"; "one" is dropped.
        var kept = Runs(bounded);
        Assert.Equal(2, kept.Count);
        Assert.Equal((null, true), (kept[0].Input, kept[0].InputTooLarge));
        Assert.Equal(("two", false), (kept[1].Input, kept[1].InputTooLarge));

        // A cap of 0 turns recording off: the scheduler has no history, and the client refuses
        // history queries with NotSupportedException.
        var off = Recording(NewScheduler("rules-off"), o => o.MaxEntriesPerScheduler = 0);
        Assert.Null(((StdScheduler) off).ExecutionHistory);
        var api = Services.GetRequiredService<IQuartzApiClient>();
        Assert.Throws<NotSupportedException>(() => api.QueryExecutions(new DashboardHistoryQuery { SchedulerName = "rules-off", Take = 10 }).GetAwaiter().GetResult());
    }

    [Fact]
    public void Firings_count_against_their_own_group_else_the_trigger_group_or_none_and_prefix_keys_end_in_a_star()
    {
        // An execution group set on the firing wins. Without one, the trigger group counts only
        // when the flag is set; otherwise the key is empty.
        Assert.Equal("etl", ExecutionLimits.ResolveGroupKey("etl", "reports", usesTriggerGroupWhenUnset: true));
        Assert.Equal("reports", ExecutionLimits.ResolveGroupKey(null, "reports", usesTriggerGroupWhenUnset: true));
        Assert.Equal("", ExecutionLimits.ResolveGroupKey(null, "reports", usesTriggerGroupWhenUnset: false));

        // A prefix key must end in a star, and the star is dropped from the prefix. A bare star,
        // "_" and a key without a star are all refused.
        Assert.True(ExecutionLimits.TryReadPrefixKey("etl.daily*", out var prefix));
        Assert.Equal("etl.daily", prefix);
        Assert.False(ExecutionLimits.TryReadPrefixKey("*", out _));
        Assert.False(ExecutionLimits.TryReadPrefixKey("_", out _));
        Assert.False(ExecutionLimits.TryReadPrefixKey("etl", out _));
    }

    [Fact]
    public void A_vetoed_firing_does_not_run_and_is_kept_as_a_misfire_while_a_failing_listener_stops_nothing()
    {
        // Default bounds are used. The listener vetoes the first firing because of its data and
        // throws on every fired notice.
        var scheduler = Recording(NewScheduler("rules-veto"), _ => { });
        scheduler.ListenerManager.AddTriggerListener(new Vetoing(), Matchers.AllTriggers());
        scheduler.TriggerJob(new JobKey("quick", "g"), new JobDataMap { ["veto"] = true });
        scheduler.TriggerJob(new JobKey("quick", "g"));

        // Only the second firing ran, although the listener threw in TriggerFired; the vetoed
        // firing is stored as a misfire with reason Missed.
        Done(scheduler);
        Assert.Single(Runs(scheduler));
        var misfire = Assert.Single(((InMemoryExecutionHistoryStore) ((StdScheduler) scheduler).ExecutionHistory!).Misfires("rules-veto"));
        Assert.Equal(MisfireReason.Missed, misfire.Reason);
        // The run has already finished, so interrupting its fire instance returns false.
        Assert.False(scheduler.InterruptFireInstance(Runs(scheduler)[0].FireInstanceId));
    }

    private IScheduler Recording(IScheduler scheduler, Action<ExecutionHistoryOptions> bounds)
    {
        // Each call builds its own service provider, so every scheduler gets its own options and
        // its own in-memory store.
        var services = new ServiceCollection()
            .Configure(bounds)
            .AddSingleton<IExecutionHistoryStore, InMemoryExecutionHistoryStore>()
            .BuildServiceProvider();
        ((StdScheduler) scheduler).RecordExecutionHistory(services);
        // History recording is attached before the job is added and the scheduler started, so
        // every firing in these tests is recorded.
        scheduler.AddJob(JobBuilder.Create<RecordingJob>().WithIdentity("quick", "g").StoreDurably().Build(), false);
        scheduler.Start();
        return scheduler;
    }

    /// <summary>
    /// Waits until the manual firings have run and are recorded.
    /// </summary>
    private static void Done(IScheduler scheduler)
        => Assert.True(SpinWait.SpinUntil(() => scheduler.GetTriggersOfJob(new JobKey("quick", "g")).Count == 0
                                                && scheduler.QueryFireInstances().Count == 0, Wait));

    /// <summary>
    /// The casts hold only for schedulers passed through Recording, which installs the in-memory
    /// store.
    /// </summary>
    private static IReadOnlyList<ExecutionHistoryEntry> Runs(IScheduler scheduler)
        => ((InMemoryExecutionHistoryStore) ((StdScheduler) scheduler).ExecutionHistory!).Executions(scheduler.SchedulerName);

    /// <summary>
    /// Vetoes the firings whose data says so, and fails when it is told of a firing.
    /// </summary>
    private sealed class Vetoing : ITriggerListener
    {
        public string Name => "veto";

        /// <summary>
        /// Throwing here shows that a failing listener stops no firing.
        /// </summary>
        public ValueTask TriggerFired(ITrigger trigger, IJobExecutionContext context, CancellationToken cancellationToken = default)
            => throw new InvalidOperationException("listener fails");

        /// <summary>
        /// Vetoes any firing whose merged data has the key "veto", whatever its value.
        /// </summary>
        public ValueTask<bool> VetoJobExecution(ITrigger trigger, IJobExecutionContext context, CancellationToken cancellationToken = default)
            => ValueTask.FromResult(context.MergedJobDataMap.ContainsKey("veto"));

        public ValueTask TriggerMisfired(ITrigger trigger, IScheduler scheduler, CancellationToken cancellationToken = default) => default;

        public ValueTask TriggerSkipped(ITrigger trigger, IScheduler scheduler, CancellationToken cancellationToken = default) => default;

        public ValueTask TriggerComplete(ITrigger trigger, IJobExecutionContext context, SchedulerInstruction triggerInstructionCode, CancellationToken cancellationToken = default) => default;
    }
}
