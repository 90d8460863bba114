/*
 * Drives the dashboard's pages through bunit against the in-memory schedulers made by
 * DashboardTest, clicking and typing as a user would, then checking both the rendered markup and
 * the scheduler's own state. Each test uses scheduler names of its own, because the active
 * scheduler, options and action log come from the test's services, while RecordingJob.Runs is
 * static and shared by every test. Pages that load their data asynchronously are waited on with
 * WaitForAssertion before their rows are queried. Once a click's outcome is checked directly
 * against the scheduler without waiting, the action has already been carried out within the click.
 * The Row helper finds a table row by the exact text of its key badge.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Dashboard.Components.Layout;
using Quartz.Dashboard.Components.Pages;
using Quartz.Impl.Calendar;

namespace Dashboard.Tests;

/// <summary>
/// One test per job of the dashboard's pages, through the real components and services against real
/// schedulers.
/// </summary>
public class PageTests : DashboardTest
{
    [Fact]
    public void Schedulers_page_lists_schedulers_and_choosing_one_makes_it_active()
    {
        // This one becomes active; the second is left inactive so that choosing it on the page is
        // what switches to it.
        NewScheduler("pages-sched-a");
        var other = NewScheduler("pages-sched-b", active: false);
        // Started so that its row reads Running; the first scheduler is never started.
        other.Start();
        // A job only the second scheduler holds, so the Jobs page shows which scheduler it reads.
        AddJob(other, "g", "only-in-b");

        var page = Render<Schedulers>();
        page.WaitForAssertion(() => Assert.Contains("pages-sched-b", page.Markup));
        var row = page.FindAll("tr").Single(tr => tr.TextContent.Contains("pages-sched-b"));
        Assert.Contains("Running", row.TextContent);
        Assert.Contains("StdScheduler", row.TextContent);
        Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\dZ", row.TextContent);
        // Matched against a whole cell's text, so a cell like "10" would not count.
        Assert.Contains(row.QuerySelectorAll("td"), cell => cell.TextContent == "0");

        // Checked with no wait: choosing a scheduler sets the shared state within the click.
        row.QuerySelector("a")!.Click();
        Assert.Equal("pages-sched-b", State.ActiveSchedulerName);
        var jobs = Render<Jobs>();
        jobs.WaitForAssertion(() => Assert.Contains("only-in-b", jobs.Markup));

        // The selector acts on the Jobs page already rendered, which must reload for the newly
        // active scheduler.
        var selector = Render<SchedulerSelector>();
        selector.Find("select").Change("pages-sched-a");
        Assert.Equal("pages-sched-a", State.ActiveSchedulerName);
        jobs.WaitForAssertion(() => Assert.DoesNotContain("only-in-b", jobs.Markup));
    }

    [Fact]
    public void Jobs_page_filters_pages_pauses_with_reason_resumes_triggers_and_deletes_jobs()
    {
        var scheduler = NewScheduler("pages-jobs");
        AddJob(scheduler, "billing", "invoice");
        AddJob(scheduler, "billing", "reminder");
        AddJob(scheduler, "reports", "daily");
        // 27 jobs in all, ordered billing, reports, then zbulk.j00 to j23; the first page ends at
        // j21, which is 25 rows, and the next holds j22 and j23.
        for (var i = 0; i < 24; i++)
        {
            AddJob(scheduler, "zbulk", $"j{i:00}");
        }
        var trigger = new TriggerKey("invoice-trigger", "billing");

        var page = Render<Jobs>();
        page.WaitForAssertion(() => Assert.Contains("zbulk.j21", page.Markup));
        Assert.DoesNotContain("zbulk.j22", page.Markup);
        page.FindAll("button").Single(b => b.TextContent == "Next").Click();
        page.WaitForAssertion(() => Assert.Contains("zbulk.j23", page.Markup));
        // A part of a name is enough: "remind" keeps billing.reminder and drops every zbulk row.
        page.Find("#job-filter-name").Input("remind");
        page.WaitForAssertion(() => Assert.DoesNotContain("zbulk", page.Markup));
        Assert.Contains("billing.reminder", page.Markup);
        // Clearing the name filter brings back the other groups.
        page.Find("#job-filter-name").Input("");
        page.WaitForAssertion(() => Assert.Contains("reports.daily", page.Markup));
        // The group filter also matches a part, so "bill" keeps both billing jobs only.
        page.Find("#job-filter-group").Input("bill");
        page.WaitForAssertion(() => Assert.DoesNotContain("daily", page.Markup));
        Assert.Contains("billing.invoice", page.Markup);

        // Pause only opens the reason dialog; the trigger changes state once pause-ok is clicked.
        Row(page, "billing.invoice").QuerySelectorAll("button").Single(b => b.TextContent == "Pause").Click();
        page.Find("[data-testid=pause-reason]").Input("month end");
        page.Find("[data-testid=pause-ok]").Click();
        Assert.Equal(TriggerState.Paused, scheduler.GetTriggerState(trigger));

        // After the pause the same row offers Resume in place of Pause.
        Row(page, "billing.invoice").QuerySelectorAll("button").Single(b => b.TextContent == "Resume").Click();
        Assert.Equal(TriggerState.Normal, scheduler.GetTriggerState(trigger));

        // The check on reminder's trigger shows that the first Pause group button, with the filter
        // still at "bill", acts on the billing group.
        page.FindAll("button").First(b => b.TextContent == "Pause group").Click();
        page.Find("[data-testid=pause-reason]").Input("freeze");
        page.Find("[data-testid=pause-ok]").Click();
        Assert.Equal(TriggerState.Paused, scheduler.GetTriggerState(new TriggerKey("reminder-trigger", "billing")));
        page.WaitForAssertion(() => Assert.Contains("Paused: freeze", page.Markup));

        // The job is paused and the scheduler not started, so the run stays as a trigger stored in
        // Quartz's MANUAL_TRIGGER group.
        Row(page, "billing.reminder").QuerySelectorAll("button").Single(b => b.TextContent == "Trigger now").Click();
        Assert.Contains(scheduler.GetTriggersOfJob(new JobKey("reminder", "billing")), t => t.Key.Group == "MANUAL_TRIGGER");

        // Delete asks for confirmation first; the job is gone only after confirm-ok.
        Row(page, "billing.invoice").QuerySelectorAll("button").Single(b => b.TextContent == "Delete").Click();
        page.Find("[data-testid=confirm-ok]").Click();
        Assert.False(scheduler.CheckExists(new JobKey("invoice", "billing")));
        page.WaitForAssertion(() => Assert.DoesNotContain("billing.invoice", page.Markup));
        Assert.Contains("Deleted job billing.invoice.", Services.GetRequiredService<Quartz.Dashboard.Services.ToastService>().Messages.Select(m => m.Message));
    }

    [Fact]
    public void Job_detail_shows_the_job_and_its_pause_and_triggers_it_with_edited_data()
    {
        var scheduler = NewScheduler("pages-detail");
        // Started so that the run with overrides really executes RecordingJob.
        scheduler.Start();
        AddJob(scheduler, "g", "mailer");

        var page = Render<JobDetail>(p => p.Add(x => x.Group, "g").Add(x => x.Name, "mailer"));
        // "greeting" is the data key AddJob puts on the job.
        page.WaitForAssertion(() => Assert.Contains("greeting", page.Markup));
        Assert.Contains("mailer-trigger", page.Markup);
        Assert.Contains(typeof(RecordingJob).FullName!, page.Markup);

        page.FindAll("button").Single(b => b.TextContent == "Pause").Click();
        page.Find("[data-testid=pause-reason]").Input("maintenance");
        page.Find("[data-testid=pause-ok]").Click();
        // The pause shows its reason and who paused it.
        page.WaitForAssertion(() => Assert.Contains("Paused: maintenance (by dashboard", page.Markup));
        page.FindAll("button").Single(b => b.TextContent == "Resume").Click();
        Assert.Equal(TriggerState.Normal, scheduler.GetTriggerState(new TriggerKey("mailer-trigger", "g")));

        // The first data value input, that of "greeting", is changed from "hello".
        page.Find(".qz-job-data-value").Input("bonjour");
        page.FindAll("button").Single(b => b.TextContent == "Trigger with overrides").Click();
        // The run happens on a scheduler thread, so this polls for up to ten seconds; runs are
        // filtered by scheduler name since other tests add to the same queue.
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!RecordingJob.Runs.Any(r => r.Scheduler == "pages-detail") && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(20);
        }
        Assert.Equal("bonjour", RecordingJob.Runs.First(r => r.Scheduler == "pages-detail").Data["greeting"]);

        page.FindAll("button").Single(b => b.TextContent == "Delete").Click();
        page.Find("[data-testid=confirm-ok]").Click();
        Assert.False(scheduler.CheckExists(new JobKey("mailer", "g")));
        // Deleting from the detail page returns to the jobs list.
        Assert.EndsWith("/quartz/jobs", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public void Calendars_page_creates_and_deletes_cron_calendars_and_detail_shows_them()
    {
        var scheduler = NewScheduler("pages-calendars");

        var page = Render<Calendars>();
        // These inputs are bound on change, so Change is used rather than Input.
        page.Find("#calendar-name").Change("nights");
        page.Find("#calendar-cron").Change("* * 0-5 ? * *");
        page.Find("#calendar-description").Change("no night runs");
        page.FindAll("button").Single(b => b.TextContent == "Save calendar").Click();
        var calendar = Assert.IsType<CronCalendar>(scheduler.GetCalendar("nights"));
        Assert.Equal("no night runs", calendar.Description);
        // The saved calendar appears in the list as a link to its detail page.
        page.WaitForAssertion(() => Assert.Contains("calendars/nights", page.Markup));

        var detail = Render<CalendarDetail>(p => p.Add(x => x.CalendarName, "nights"));
        detail.WaitForAssertion(() => Assert.Contains("* * 0-5 ? * *", detail.Markup));
        Assert.Contains("no night runs", detail.Markup);
        var missing = Render<CalendarDetail>(p => p.Add(x => x.CalendarName, "absent"));
        missing.WaitForAssertion(() => Assert.Contains("Calendar not found.", missing.Markup));

        // The only Delete button is that of the single calendar.
        page.FindAll("button").Single(b => b.TextContent == "Delete").Click();
        page.Find("[data-testid=confirm-ok]").Click();
        Assert.Null(scheduler.GetCalendar("nights"));

        // A malformed expression is not saved; the empty names also show the earlier deletion
        // held.
        page.Find("#calendar-cron").Change("not a cron");
        page.FindAll("button").Single(b => b.TextContent == "Save calendar").Click();
        Assert.Empty(scheduler.GetCalendarNames());
    }

    [Fact]
    public void Action_log_lists_actions_newest_first_with_their_outcome()
    {
        var scheduler = NewScheduler("pages-actions");
        AddJob(scheduler, "g", "gone");
        var page = Render<Jobs>();
        page.WaitForAssertion(() => Assert.Contains("g.gone", page.Markup));
        // Resuming a trigger that is not paused still counts as a success in the log.
        Row(page, "g.gone").QuerySelectorAll("button").Single(b => b.TextContent == "Resume").Click();
        // The button is taken before the job is deleted behind the page's back, so the click fails
        // with "No job stored".
        var trigger = Row(page, "g.gone").QuerySelectorAll("button").Single(b => b.TextContent == "Trigger now");
        scheduler.DeleteJob(new JobKey("gone", "g"));
        trigger.Click();

        var log = Render<Actions>();
        // Read with no wait; the log is rendered at once and lists the newest action first.
        var rows = log.FindAll("tbody tr");
        Assert.Equal(2, rows.Count);
        Assert.Contains("TriggerJob", rows[0].TextContent);
        Assert.Contains("Failed", rows[0].TextContent);
        Assert.Contains("No job stored as g.gone", rows[0].TextContent);
        Assert.Contains("ResumeJob", rows[1].TextContent);
        Assert.Contains("Succeeded", rows[1].TextContent);
    }

    [Fact]
    public void Read_only_hides_every_mutating_action_and_refuses_it()
    {
        var scheduler = NewScheduler("pages-readonly");
        AddJob(scheduler, "g", "job");
        var jobs = Render<Jobs>();
        jobs.WaitForAssertion(() => Assert.Contains("g.job", jobs.Markup));
        // Taken while editing is allowed, so the button still exists when read-only is switched
        // on.
        var pause = Row(jobs, "g.job").QuerySelectorAll("button").Single(b => b.TextContent == "Pause");

        // Switching the option on after rendering shows the action is refused at the time it is
        // carried out, not only hidden.
        Options.ReadOnly = true;
        pause.Click();
        jobs.Find("[data-testid=pause-ok]").Click();
        Assert.Equal(TriggerState.Normal, scheduler.GetTriggerState(new TriggerKey("job-trigger", "g")));
        // A refused action is not written to the log.
        Assert.Empty(ActionLog.GetLatest(10));

        // Rendered anew under read-only, so the mutating buttons are left out.
        foreach (var page in new IRenderedComponent<IComponent>[]
                 {
                     Render<Jobs>(), Render<JobDetail>(p => p.Add(x => x.Group, "g").Add(x => x.Name, "job")), Render<Calendars>()
                 })
        {
            // Waiting until loading ends makes sure the buttons, had they been allowed, would be
            // in the markup.
            page.WaitForAssertion(() => Assert.DoesNotContain("Loading", page.Markup));
            Assert.DoesNotContain(page.FindAll("button"), b => b.TextContent is "Pause" or "Resume" or "Trigger now" or "Delete"
                or "Pause group" or "Save calendar" or "Trigger with overrides");
        }
    }

    [Fact]
    public void Keys_pressed_on_a_rows_links_and_buttons_leave_the_row_to_them()
    {
        AddJob(NewScheduler("pages-keys"), "g", "job");
        var navigation = Services.GetRequiredService<NavigationManager>();
        foreach (var (page, path) in new (IRenderedComponent<IComponent>, string)[]
                 {
                     (Render<Jobs>(), "quartz/jobs/g/job"), (Render<Triggers>(), "quartz/triggers/g/job-trigger")
                 })
        {
            // Rows are in place once their buttons render.
            page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("tbody tr button")));
            var row = page.FindAll("tbody tr")[0];
            // No handler in the row hears them, so the row does not navigate; the browser clicks the control.
            Assert.All(row.QuerySelectorAll("a, button"), control => Assert.Throws<MissingEventHandlerException>(() => control.KeyDown(Key.Enter)));
            // Nothing has navigated yet.
            Assert.Equal(navigation.BaseUri, navigation.Uri);
            // Enter on the row itself opens the detail page of its job or trigger.
            row.KeyDown(Key.Enter);
            Assert.Equal(navigation.BaseUri + path, navigation.Uri);
            // Back to the base address so the next page starts from it.
            navigation.NavigateTo(navigation.BaseUri);
        }
    }

    /// <summary>
    /// Single throws when no row, or more than one, has that exact key, so a missing or duplicated
    /// row fails the test.
    /// </summary>
    private static AngleSharp.Dom.IElement Row<T>(IRenderedComponent<T> page, string key) where T : IComponent
        => page.FindAll("tr").Single(tr => tr.QuerySelector(".qz-key-badge-value")?.TextContent == key);
}
