/*
 * Drives the dashboard's run pages through bUnit against live schedulers, then checks the rendered
 * markup together with the scheduler state or action log behind it. Each test makes its own
 * scheduler by name, so that name also marks its entries in shared static records such as
 * SlowJob.Interrupted. RunningScheduler supplies the durable jobs g.slow and g.quick that the
 * tests fire by hand. Act clicks a home page button, answers its dialog and waits for the logged
 * action. Firings run on scheduler threads, so assertions go through WaitForAssertion or SpinWait,
 * bounded by Wait.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Dashboard.Components.Pages;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;
using HomePage = Quartz.Dashboard.Components.Pages.Dashboard;

namespace Dashboard.Tests;

/// <summary>
/// One test per job of the home page, the firings in flight, the cluster, the history, the live log and
/// the execution groups, through the real components against real schedulers that run jobs.
/// </summary>
public class RunsPageTests : DashboardTest
{
    /// <summary>
    /// Upper bound for each wait on a render or a firing; a test fails once a wait runs past it.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public void Home_page_shows_the_figures_and_its_buttons_change_the_scheduler_state()
    {
        var scheduler = NewScheduler("runs-home");
        AddJob(scheduler, "g", "a");
        AddJob(scheduler, "g", "b");

        var page = Render<HomePage>();
        // Waits until the page shows the scheduler's state before any card is read; the scheduler
        // has not been started yet.
        page.WaitForAssertion(() => Assert.Contains("Created", page.Find(".qz-page").TextContent));
        // AddJob gives each job one trigger, named like a-trigger below, so both totals are 2; a
        // single node and no misfires follow from a fresh scheduler.
        Assert.Equal("2", Card(page, "Total Triggers"));
        Assert.Equal("2", Card(page, "Total Jobs"));
        Assert.Equal("1", Card(page, "Nodes"));
        Assert.Equal("0", Card(page, "Misfires (last 24 h)"));

        Act(page, "Start", "StartScheduler");
        Assert.True(scheduler.IsStarted);
        Act(page, "Standby", "StandbyScheduler");
        Assert.True(scheduler.InStandbyMode);

        // Pause all opens a dialog; the answer enters a reason, and the scheduler must then hold
        // that reason with the paused trigger, read back through StdScheduler.
        Act(page, "Pause all", "PauseAll", () =>
        {
            page.Find("[data-testid=pause-reason]").Input("release");
            page.Find("[data-testid=pause-ok]").Click();
        });
        var trigger = new TriggerKey("a-trigger", "g");
        Assert.Equal(TriggerState.Paused, scheduler.GetTriggerState(trigger));
        Assert.Equal("release", ((Quartz.Impl.StdScheduler) scheduler).GetTriggerPause(trigger)?.Reason);
        // In the states table, the second cell of the Paused row counts both paused triggers.
        Assert.Equal("2", page.FindAll("tr").Single(r => r.TextContent.Contains("Paused")).QuerySelectorAll("td")[1].TextContent.Trim());

        Act(page, "Resume all", "ResumeAll");
        Assert.Equal(TriggerState.Normal, scheduler.GetTriggerState(trigger));
        // The page text now includes the logged action name ResumeAll.
        Assert.Contains("ResumeAll", page.Find(".qz-page").TextContent);

        // Shutdown asks for confirmation, so the answer clicks the confirm button.
        Act(page, "Shutdown", "ShutdownScheduler", () => page.Find("[data-testid=confirm-ok]").Click());
        Assert.True(scheduler.IsShutdown);
    }

    [Fact]
    public void Currently_executing_lists_a_slow_job_with_its_progress_and_interrupt_stops_it()
    {
        var scheduler = RunningScheduler("runs-executing");
        var page = Render<CurrentlyExecuting>();
        // The job is fired after the page is rendered, so the listing has to pick up a firing that
        // starts while the page is open.
        scheduler.TriggerJob(new JobKey("slow", "g"));

        page.WaitForAssertion(() => Assert.Contains("g.slow", page.Markup), Wait);
        // SlowJob reports 40% and "warming up" as soon as it starts and then blocks, so both stay
        // on the page while it runs.
        Assert.Contains("40%", page.Find(".qz-progress").TextContent);
        Assert.Contains("warming up", page.Markup);

        // Interrupt signals the firing's cancellation token and wakes SlowJob early. The page then
        // empties, no fire instance is left, and the newest log entry is a successful
        // InterruptFireInstance.
        Button(page, "Interrupt").Click();
        page.WaitForAssertion(() => Assert.Contains("No jobs currently executing.", page.Markup), Wait);
        Assert.Empty(scheduler.QueryFireInstances());
        // Interrupted is static and shared by every test that runs SlowJob, so this looks for this
        // scheduler's name rather than a single entry.
        Assert.Contains("runs-executing", SlowJob.Interrupted);
        Assert.Contains(ActionLog.GetLatest(1), e => e is { Action: "InterruptFireInstance", Succeeded: true });
    }

    [Fact]
    public void Cluster_lists_this_node_with_its_firings()
    {
        var scheduler = RunningScheduler("runs-cluster");
        scheduler.TriggerJob(new JobKey("slow", "g"));
        // Waits until the one firing is executing, so the page's first load already finds it.
        Assert.True(SpinWait.SpinUntil(() => scheduler.QueryFireInstances() is [{ State: FireInstanceState.Executing }], Wait));

        var page = Render<Cluster>();
        page.WaitForAssertion(() => Assert.Contains("NON_CLUSTERED", page.Markup), Wait);
        var cells = page.FindAll("tr").Single(r => r.TextContent.Contains("NON_CLUSTERED")).QuerySelectorAll("td");
        Assert.Contains("this node", cells[0].TextContent);
        Assert.Equal("OK", cells[1].TextContent.Trim());
        // With one firing of this node executing, the row's last two cells read 0 and 1.
        Assert.Equal(["0", "1"], cells.TakeLast(2).Select(c => c.TextContent.Trim()));
    }

    [Fact]
    public void History_lists_runs_and_misfires_filters_them_runs_a_failed_job_again_and_shows_one_run()
    {
        var scheduler = RunningScheduler("runs-history");
        var page = Render<History>();
        // The first load must finish before any job fires, so the runs below reach the page after
        // it has loaded.
        page.WaitForAssertion(() => Assert.DoesNotContain("Loading", page.Markup), Wait);
        // FailingJob throws "boom", and the failed run's row must show that message.
        scheduler.AddJob(JobBuilder.Create<FailingJob>().WithIdentity("fails", "g").StoreDurably().Build(), false);
        scheduler.TriggerJob(new JobKey("fails", "g"));
        scheduler.TriggerJob(new JobKey("quick", "g"));
        // Due two minutes ago: it fires late, as a misfire.
        scheduler.ScheduleJob(TriggerBuilder.Create().WithIdentity("late", "g").ForJob(new JobKey("quick", "g"))
            .StartAt(DateTimeOffset.UtcNow.AddMinutes(-2)).Build());

        // Three runs are expected: g.fails, g.quick fired by hand, and g.quick again through the
        // late trigger, which also appears in the misfire list.
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll("[data-testid=history-execution-link]").Count), Wait);
        var failed = page.FindAll("tr").Single(r => r.TextContent.Contains("g.fails"));
        Assert.Contains("Failed", failed.TextContent);
        Assert.Contains("boom", failed.TextContent);
        Assert.Contains("NON_CLUSTERED", failed.TextContent);
        var misfire = page.Find(".qz-misfires").TextContent;
        Assert.Contains("g.late", misfire);
        Assert.Contains("Misfire", misfire);

        // Each filter is put in the address and read by a newly rendered History.
        var navigation = Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo("quartz/history?job=g.fails");
        var filtered = Render<History>();
        // Only the g.fails run matches the job filter, and it is also the only run matching the
        // failed outcome.
        filtered.WaitForAssertion(() => Assert.Single(filtered.FindAll("[data-testid=history-execution-link]")), Wait);
        navigation.NavigateTo("quartz/history?outcome=failed");
        var failedOnly = Render<History>();
        failedOnly.WaitForAssertion(() => Assert.Single(failedOnly.FindAll("[data-testid=history-execution-link]")), Wait);

        // Run again fires g.fails once more; that run fails too, so the failed-only list grows to
        // two.
        failedOnly.Find("[data-testid=history-run-again]").Click();
        failedOnly.WaitForAssertion(() => Assert.Equal(2, failedOnly.FindAll("[data-testid=history-execution-link]").Count), Wait);

        // The entry id is the last path segment of the first execution link's href.
        var entryId = failedOnly.Find("[data-testid=history-execution-link]").GetAttribute("href")!.Split('/')[^1];
        var detail = Render<ExecutionDetail>(p => p.Add(d => d.EntryId, entryId));
        detail.WaitForAssertion(() => Assert.Contains("boom", detail.Markup), Wait);
        Assert.Contains("the regular fire", detail.Markup);
    }

    [Fact]
    public void Live_log_shows_events_as_jobs_fire_filtered_by_kind()
    {
        var scheduler = RunningScheduler("runs-live");
        var page = Render<LiveLogs>();
        // Waits until the page says it listens to this scheduler before firing, so the events
        // below reach it.
        page.WaitForAssertion(() => Assert.Contains("Listening to: runs-live", page.Markup), Wait);

        scheduler.TriggerJob(new JobKey("quick", "g"));
        page.WaitForAssertion(() => Assert.Contains("JobWasExecuted", page.Find(".qz-live-events").TextContent), Wait);
        Assert.Contains("TriggerFired", page.Find(".qz-live-events").TextContent);
        Assert.Contains("g.quick", page.Markup);
        // A trigger due in an hour will not fire during the test, so scheduling and pausing it
        // yields JobScheduled and TriggerPaused events without a run.
        var later = TriggerBuilder.Create().ForJob(new JobKey("quick", "g")).StartAt(DateTimeOffset.UtcNow.AddHours(1)).Build();
        scheduler.ScheduleJob(later);
        scheduler.PauseTrigger(later.Key);
        page.WaitForAssertion(() => Assert.Contains("TriggerPaused", page.Find(".qz-live-events").TextContent), Wait);
        Assert.Contains("JobScheduled", page.Find(".qz-live-events").TextContent);

        // None clears every kind. Ticking JobWasExecuted alone must then leave only rows of that
        // kind, although TriggerFired and other kinds arrived too.
        Button(page, "None").Click();
        page.Find("#qz-live-filter-JobWasExecuted").Change(true);
        page.WaitForAssertion(() => Assert.Equal(["JobWasExecuted"], page.FindAll(".qz-live-type").Select(e => e.TextContent.Trim())), Wait);
    }

    [Fact]
    public void Execution_groups_panel_shows_the_firings_per_group()
    {
        var scheduler = RunningScheduler("runs-groups");
        scheduler.TriggerJob(new JobKey("slow", "g"));
        // The panel is rendered only once the firing exists, so its first read includes it.
        Assert.True(SpinWait.SpinUntil(() => scheduler.QueryFireInstances().Count == 1, Wait));

        var panel = Render<ExecutionGroups>(p => p.Add(g => g.SchedulerName, "runs-groups"));
        panel.WaitForAssertion(() => Assert.Contains("(no execution group)", panel.Markup), Wait);
        // The single row belongs to the slow firing, which has no execution group; its first cell
        // is skipped and the rest are compared as shown.
        var cells = panel.FindAll("tbody tr").Single().QuerySelectorAll("td").Select(c => c.TextContent.Trim()).ToList();
        Assert.Equal(["—", "Unlimited", "1", "Unlimited"], cells.Skip(1));
    }

    /// <summary>
    /// A started scheduler holding the durable jobs g.slow and g.quick, made active.
    /// </summary>
    private IScheduler RunningScheduler(string name)
    {
        var scheduler = NewScheduler(name);
        // Both jobs are stored durably because they are added without a trigger, and Quartz
        // refuses to store a non-durable job on its own.
        scheduler.AddJob(JobBuilder.Create<SlowJob>().WithIdentity("slow", "g").StoreDurably().Build(), false);
        scheduler.AddJob(JobBuilder.Create<RecordingJob>().WithIdentity("quick", "g").StoreDurably().Build(), false);
        scheduler.Start();
        return scheduler;
    }

    /// <summary>
    /// Clicks a home page button once the page shows it, answers its dialog, and waits until the action
    /// is logged and the page has loaded again.
    /// </summary>
    private void Act(IRenderedComponent<HomePage> page, string button, string action, Action? answer = null)
    {
        // Counts the entries before the click, so the wait below can require exactly one new
        // entry.
        var logged = ActionLog.GetLatest(100).Count();
        // Button throws until the button is rendered, so the click is retried inside the wait.
        page.WaitForAssertion(() => Button(page, button).Click(), Wait);
        if (answer is not null)
        {
            // The dialog answer is retried the same way until its elements appear.
            page.WaitForAssertion(answer, Wait);
        }
        page.WaitForAssertion(() =>
        {
            Assert.Equal(logged + 1, ActionLog.GetLatest(100).Count());
            Assert.Equal(action, ActionLog.GetLatest(1).Single().Action);
            // The Resume all button showing again marks that the page has loaded after the action.
            Assert.Contains("Resume all", page.Markup);
        }, Wait);
    }

    /// <summary>
    /// Reads a stat card's value by its exact title; Single throws if no card, or more than one
    /// card, has that title.
    /// </summary>
    private static string Card(IRenderedComponent<HomePage> page, string title)
        => page.FindComponents<StatCard>().Single(card => card.Instance.Title == title).Instance.Value!;

    /// <summary>
    /// Matches buttons by trimmed text and takes the first. First throws when none exists yet,
    /// which lets callers inside WaitForAssertion retry.
    /// </summary>
    private static AngleSharp.Dom.IElement Button<T>(IRenderedComponent<T> page, string text) where T : IComponent
        => page.FindAll("button").First(button => button.TextContent.Trim() == text);
}

/// <summary>
/// Reports progress, then runs until its firing is interrupted (or half a minute).
/// </summary>
public class SlowJob : IJob
{
    /// <summary>
    /// Names of the schedulers whose SlowJob firing was interrupted; the collection is concurrent
    /// because scheduler threads push to it.
    /// </summary>
    public static readonly System.Collections.Concurrent.ConcurrentStack<string> Interrupted = new();

    public void Execute(IJobExecutionContext context)
    {
        // Progress is reported before blocking, so a page sees 40% and the message for the whole
        // firing.
        context.ReportProgress(40, "warming up");
        // WaitOne returns true only if the token is cancelled within 30 seconds; a timeout ends
        // the job without a record.
        if (context.CancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(30)))
        {
            Interrupted.Push(context.Scheduler.SchedulerName);
        }
    }
}

public class FailingJob : IJob
{
    /// <summary>
    /// Every firing fails with "boom", the text that History and ExecutionDetail are checked for.
    /// </summary>
    public void Execute(IJobExecutionContext context) => throw new InvalidOperationException("boom");
}
