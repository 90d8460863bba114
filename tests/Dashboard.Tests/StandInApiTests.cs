/*
 * Renders dashboard pages against an IQuartzApiClient proxy that answers chosen calls late, never,
 * or with an error, and passes every other call to the in-process client. Before rendering, each
 * test puts an answer into StandInApi.Answers under the method's name, often a
 * TaskCompletionSource that the test completes later on the page's dispatcher. The checks are that
 * a page neither waits on a slow answer nor applies an answer that arrives after a newer one.
 */
using System.Reflection;
using System.Runtime.ExceptionServices;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Dashboard.Components.Pages;
using Quartz.Dashboard.Services;

namespace Dashboard.Tests;

/// <summary>
/// The pages against the client of a host that answers some calls late, or cannot answer them, as a
/// host may register in place of the in-process one, which answers every call at once.
/// </summary>
public class StandInApiTests : DashboardTest
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private readonly StandInApi api;

    public StandInApiTests()
    {
        // The proxy object is itself a StandInApi, so the cast gives the test access to Answers
        // and Inner.
        var client = DispatchProxy.Create<IQuartzApiClient, StandInApi>();
        api = (StandInApi) client;
        // Inner is set only when the client is first resolved, because the in-process client needs
        // the built service provider.
        Services.AddSingleton(services =>
        {
            api.Inner = new InProcessQuartzApiClient(services);
            return client;
        });
    }

    [Fact]
    public void Details_editor_shows_its_form_while_the_calendar_names_are_on_their_way()
    {
        // The calendar names never arrive, yet the editor must open with its form and an empty
        // description.
        api.Answers["GetCalendarNames"] = _ => new ValueTask<List<string>>(new TaskCompletionSource<List<string>>().Task);
        AddJob(NewScheduler("late-editor"), "g", "job");
        var page = Render<TriggerDetail>(p => p.Add(x => x.Group, "g").Add(x => x.Name, "job-trigger"));

        page.Find(".qz-trigger-edit").Click();
        Assert.Equal("", page.Find("#trigger-edit-description").GetAttribute("value"));
    }

    [Fact]
    public void History_of_a_host_that_cannot_list_misfires_still_shows_the_runs()
    {
        // The misfire listing fails, so the page must still list the run and leave out the misfire
        // section.
        api.Answers["QueryMisfires"] = _ => ValueTask.FromException<PagedResult<DashboardMisfireEntry>>(new NotSupportedException());
        var scheduler = NewScheduler("late-history");
        AddJob(scheduler, "g", "ran");
        scheduler.Start();
        var page = Render<History>();
        page.WaitForAssertion(() => Assert.DoesNotContain("Loading", page.Markup), Wait);
        scheduler.TriggerJob(new JobKey("ran", "g"));

        page.WaitForAssertion(() => Assert.Single(page.FindAll("[data-testid=history-execution-link]")), Wait);
        Assert.Empty(page.FindAll(".qz-misfires"));
    }

    [Fact]
    public void Jobs_page_keeps_only_the_newest_filters_rows_when_an_older_answer_comes_last()
    {
        var held = new TaskCompletionSource<PagedResult<JobKeyDto>>();
        // Only the query filtered by "remind" is held; the arguments are the scheduler name and
        // the query, in that order.
        api.Answers["QueryJobs"] = args => args[1] is DashboardJobQuery { NameContains: "remind" }
            ? new ValueTask<PagedResult<JobKeyDto>>(held.Task)
            : api.Inner.QueryJobs((string) args[0]!, (DashboardJobQuery) args[1]!);
        var scheduler = NewScheduler("late-jobs");
        AddJob(scheduler, "billing", "reminder");
        AddJob(scheduler, "reports", "daily");
        var page = Render<Jobs>();

        page.Find("#job-filter-name").Input("remind");
        // Loading shows while the held query is outstanding.
        page.WaitForAssertion(() => Assert.Contains("Loading", page.Markup), Wait);
        page.Find("#job-filter-name").Input("");
        // Clearing the filter sends a newer query, which the inner client answers at once.
        page.WaitForAssertion(() => Assert.Contains("reports.daily", page.Markup), Wait);
        // The older held answer is released last, on the page's dispatcher, and the rows must
        // still be the unfiltered list from the newer query.
        page.InvokeAsync(() => held.SetResult(new PagedResult<JobKeyDto>([new JobKeyDto("billing", "reminder")], false, 1))).Wait();

        Assert.Equal(["billing.reminder", "reports.daily"], page.FindAll(".qz-key-badge-value").Select(key => key.TextContent));
    }

    [Fact]
    public void Live_log_switched_while_it_looks_up_the_node_streams_only_the_new_scheduler()
    {
        var held = new TaskCompletionSource<SchedulerDetailDto>();
        // The node lookup for late-live-a stays unanswered until released, so the page is still
        // waiting on it when the active scheduler changes.
        api.Answers["GetScheduler"] = args => args[0] is "late-live-a"
            ? new ValueTask<SchedulerDetailDto>(held.Task)
            : api.Inner.GetScheduler((string) args[0]!);
        var first = NewScheduler("late-live-a");
        var second = NewScheduler("late-live-b", active: false);
        foreach (var (scheduler, job) in new[] { (first, "from-a"), (second, "from-b") })
        {
            AddJob(scheduler, "g", job);
            scheduler.Start();
        }
        var page = Render<LiveLogs>();

        // The page still looks up a's node when b becomes the active scheduler.
        State.ActiveSchedulerName = "late-live-b";
        page.WaitForAssertion(() => Assert.Contains("Listening to: late-live-b", page.Markup), Wait);
        // Completing a's lookup after the switch must not make the page stream a's events.
        page.InvokeAsync(() => held.SetResult(api.Inner.GetScheduler("late-live-a").Result)).Wait();
        first.TriggerJob(new JobKey("from-a", "g"));
        // Waits until a's job has actually run, so any event it raised has been sent.
        Assert.True(SpinWait.SpinUntil(() => RecordingJob.Runs.Any(run => run.Scheduler == "late-live-a"), Wait));
        // Whatever a's run sent the page is handled before this.
        page.InvokeAsync(() => { }).Wait();
        second.TriggerJob(new JobKey("from-b", "g"));

        // Only b's firing may appear; a's firing, sent earlier, must be absent.
        page.WaitForAssertion(() => Assert.Contains("g.from-b", page.Find(".qz-live-events").TextContent), Wait);
        Assert.DoesNotContain("g.from-a", page.Find(".qz-live-events").TextContent);
    }
}

/// <summary>
/// Answers the calls named in <see cref="Answers"/> itself and passes every other one to the
/// in-process client.
/// </summary>
public class StandInApi : DispatchProxy
{
    public IQuartzApiClient Inner { get; set; } = null!;

    public Dictionary<string, Func<object?[], object?>> Answers { get; } = [];

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        // Answers are matched by method name alone, so overloads share one answer, which receives
        // the call's argument array.
        if (Answers.TryGetValue(method!.Name, out var answer))
        {
            return answer(args!);
        }
        try
        {
            // Reflection wraps the inner client's exception, so it is rethrown unwrapped with its
            // original stack, and callers see, for example, NotSupportedException itself.
            return method.Invoke(Inner, args);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Throw(e.InnerException!);
            throw;
        }
    }
}
