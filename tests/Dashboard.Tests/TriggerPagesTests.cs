/*
 * Exercises the trigger pages through bUnit over a real scheduler and the in-process client,
 * checking each change both on the page and in the stored trigger. The listing test sets its group
 * filter through NavigationManager before rendering. The detail tests cover pausing, unscheduling,
 * the details editor and the cron editor. The backfill test follows calendar-aware slot counting
 * from the page preview to the client's count of slots already scheduled.
 */
using Bunit;
using Quartz;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Quartz.Dashboard.Components.Pages;
using Quartz.Impl.Calendar;

namespace Dashboard.Tests;

/// <summary>
/// The jobs of the trigger pages, through the pages and the in-process client over a real scheduler.
/// </summary>
public class TriggerPagesTests : TriggerTest
{
    [Fact]
    public void Triggers_page_lists_filters_and_acts_on_triggers()
    {
        Schedule("billing", "nightly", cron: "0 0 2 * * ?");
        Schedule("billing", "hourly");
        Schedule("reports", "weekly", cron: "0 0 6 ? * MON");

        var navigation = Services.GetRequiredService<NavigationManager>();
        // The group filter "bill" matches part of "billing", so both billing triggers are listed
        // and the reports trigger is not.
        navigation.NavigateTo(navigation.GetUriWithQueryParameter("group", "bill"));
        var page = Render<Triggers>();

        Assert.Equal(2, page.FindAll("tbody tr").Count);
        // Cron triggers show their expression with the time zone.
        Assert.Contains("0 0 2 * * ? (UTC)", page.Markup);
        Assert.DoesNotContain("reports", page.Find("h2").TextContent);

        // Pause one with a reason, then unschedule the selection.
        page.FindAll("tbody tr")[0].QuerySelectorAll(".qz-col-actions button")[0].Click();
        // Row 0 is billing.hourly, as the state checks below show, and its first action button
        // opened the pause dialog.
        page.Find("[data-testid=pause-reason]").Input("quarter close");
        page.Find("[data-testid=pause-ok]").Click();
        Assert.Equal(TriggerState.Paused, Scheduler.GetTriggerState(new TriggerKey("hourly", "billing")));
        // Once the trigger is paused, the listing shows the reason.
        Assert.Contains("quarter close", page.Markup);

        // The same row's second action button resumes the trigger.
        page.FindAll("tbody tr")[0].QuerySelectorAll(".qz-col-actions button")[1].Click();
        Assert.Equal(TriggerState.Normal, Scheduler.GetTriggerState(new TriggerKey("hourly", "billing")));

        // Selecting the group ticks both billing triggers. Unscheduling them after confirmation
        // leaves only weekly, and the filtered list is empty.
        page.Find(".qz-select-group").Change(true);
        page.Find(".qz-bulk-unschedule").Click();
        page.Find("[data-testid=confirm-ok]").Click();
        Assert.Equal(["weekly"], Scheduler.GetTriggerKeys().Select(key => key.Name));
        Assert.Contains("No triggers matched", page.Markup);
    }

    [Fact]
    public void Trigger_detail_shows_fields_next_cron_fires_and_pause()
    {
        // The calendar's expression covers every time on 25 December.
        Scheduler.AddCalendar("holidays", new CronCalendar(null, "* * * 25 DEC ?", TimeZoneInfo.Utc), false, false);
        Schedule("billing", "nightly", cron: "0 0 2 * * ?", calendar: "holidays");

        var page = Render<TriggerDetail>(p => p.Add(x => x.Group, "billing").Add(x => x.Name, "nightly"));

        Assert.Contains("holidays", page.Markup);
        // Five upcoming fire times are listed for the cron trigger.
        Assert.Equal(5, page.FindAll(".qz-cron-next-fires li").Count);
        Assert.Contains("first", page.Find(".qz-job-data-map-editor").TextContent);

        page.FindAll("button").First(b => b.TextContent == "Pause").Click();
        page.Find("[data-testid=pause-reason]").Input("audit");
        page.Find("[data-testid=pause-ok]").Click();
        // The pause note updates after the dialog closes, so this waits for it.
        page.WaitForAssertion(() => Assert.Contains("audit", page.Find(".qz-pause-note").TextContent));

        page.FindAll("button").First(b => b.TextContent == "Unschedule").Click();
        page.Find("[data-testid=confirm-ok]").Click();
        Assert.False(Scheduler.CheckExists(new TriggerKey("nightly", "billing")));
    }

    [Fact]
    public void Details_editor_saves_changed_fields_and_lists_them()
    {
        Scheduler.AddCalendar("holidays", new CronCalendar(null, "* * * 25 DEC ?", TimeZoneInfo.Utc), false, false);
        Schedule("billing", "nightly", cron: "0 0 2 * * ?");
        var page = Render<TriggerDetail>(p => p.Add(x => x.Group, "billing").Add(x => x.Name, "nightly"));

        // Every field gets a value that differs from what the trigger holds. The retry policy text
        // must be stored exactly as written, as ToStoredString reads it back.
        page.Find(".qz-trigger-edit").Click();
        page.Find("#trigger-edit-description").Change("Closes the books");
        page.Find("#trigger-edit-priority").Change("7");
        page.Find("#trigger-edit-calendar").Change("holidays");
        page.Find("#trigger-edit-misfire").Change("2");
        page.Find("#trigger-edit-execution-group").Change("ledger");
        page.Find("#trigger-edit-retry-policy").Change("exp;3;00:01:00;2");
        page.Find("#trigger-edit-node-mode").Change("auto");
        page.Find("#trigger-edit-overlap").Change("Skip");
        page.Find(".qz-trigger-editor-save").Click();

        var stored = Stored("billing", "nightly");
        Assert.Equal(("Closes the books", 7, "holidays", 2, "ledger", "exp;3;00:01:00;2", true, OverlapPolicy.Skip),
            (stored.Description, stored.Priority, stored.CalendarName, stored.MisfireInstruction, stored.ExecutionGroup,
                stored.RetryPolicy?.ToStoredString(), stored.PreferredNode.IsAutomatic, stored.OverlapPolicy));
        // The single toast lists each change as old → new; priority goes from 5 to 7.
        Assert.Contains("priority 5 → 7", Toasts.Messages.Single().Message);
        // The saved execution group appears on the page after saving.
        Assert.Contains("ledger", page.Markup);
    }

    [Fact]
    public void Cron_editor_reschedules_with_a_new_expression_keeping_the_details()
    {
        Schedule("billing", "nightly", cron: "0 0 2 * * ?");
        // Details are changed first through the client, so the test can show that saving the cron
        // keeps them.
        Api.UpdateTriggerDetails(Scheduler.SchedulerName, Key("billing", "nightly"), new() { ExecutionGroup = "ledger", Priority = 9 });
        var page = Render<TriggerDetail>(p => p.Add(x => x.Group, "billing").Add(x => x.Name, "nightly"));

        page.Find("#trigger-cron-expression").Change("0 30 4 * * ?");
        page.FindAll("button").First(b => b.TextContent == "Save schedule").Click();

        var stored = (ICronTrigger) Stored("billing", "nightly");
        Assert.Equal(("0 30 4 * * ?", "ledger", 9), (stored.CronExpressionString, stored.ExecutionGroup, stored.Priority));
        // "0 30 4 * * ?" fires at 04:30, so the next fire falls in hour 4.
        Assert.Equal(4, stored.NextFireTimeUtc!.Value.Hour);
    }

    [Fact]
    public void Backfill_previews_calendar_aware_slots_and_schedules_the_missing_ones()
    {
        // Every hour from midnight; the calendar excludes 02:00.
        Scheduler.AddCalendar("no-two", new CronCalendar(null, "* * 2 * * ?", TimeZoneInfo.Utc), false, false);
        // Hourly from midnight of the start day, with hour 2 excluded by the calendar.
        Schedule("billing", "hourly", start: new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero), calendar: "no-two");
        var page = Render<TriggerDetail>(p => p.Add(x => x.Group, "billing").Add(x => x.Name, "hourly"));

        page.Find(".qz-trigger-backfill").Click();
        page.Find("#backfill-from").Change("2026-01-01T00:00");
        page.Find("#backfill-to").Change("2026-01-01T06:00");
        // The range from 00:00 to 06:00 walks the hours 00 through 05; 02:00 is excluded, so 00,
        // 01, 03, 04 and 05 make 5 slots.
        Assert.Equal("The range holds 5 slots.", page.Find("[data-testid=backfill-preview]").TextContent);

        page.Find(".qz-backfill-confirm").Click();
        // Confirming schedules the five slots as triggers in the BACKFILL group.
        Assert.Equal(5, Scheduler.GetTriggerKeys().Count(key => key.Group == "BACKFILL"));

        // Widening the range to 08:00 adds 06:00 and 07:00 for 7 slots; the five already scheduled
        // are counted and only the 2 new ones are scheduled.
        var again = Api.Backfill(Scheduler.SchedulerName, Key("billing", "hourly"),
            new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero), new DateTimeOffset(2026, 1, 1, 8, 0, 0, TimeSpan.Zero), new()).Result;
        Assert.Equal((7L, 2, 5), (again.SlotsFound, again.Scheduled, again.AlreadyScheduled));
    }
}
