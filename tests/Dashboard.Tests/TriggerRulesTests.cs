/*
 * Pins the rules the trigger pages enforce, mostly by calling TriggerDetailsForm, Backfilling and
 * the in-process client directly, with pages rendered only where the result must be shown. The
 * cases cover refused detail fields and unchanged forms, a refused calendar and a refused cron
 * edit, the backfill walk and its cap, listing filters and paging, batch actions, the error-state
 * reset and a missing trigger. Backfill cases start from Midnight, which makes the hourly slot
 * arithmetic below exact.
 */
using Bunit;
using Quartz;
using Quartz.Dashboard.Components.Pages;
using Quartz.Dashboard.Services;
using Quartz.Impl;
using Quartz.Impl.Calendar;

namespace Dashboard.Tests;

/// <summary>
/// The rules the trigger pages rest on: what the details form refuses, which cron edits are refused,
/// how backfills count and cap, how the listing filters, and the error and missing-trigger paths.
/// </summary>
public class TriggerRulesTests : TriggerTest
{
    /// <summary>
    /// Start of the hourly test trigger and of every backfill range below.
    /// </summary>
    private static readonly DateTimeOffset Midnight = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Each case sets one field to text the form must refuse, with exactly the given message.
    /// </summary>
    [Theory]
    [InlineData("Priority", "high", "Priority: 'high' is not a whole number.")]
    [InlineData("MisfireInstruction", "7", "Misfire instruction: 7 is not one this kind of trigger knows.")]
    [InlineData("RetryPolicy", "fixed;0;00:01:00", "Retry policy: '0' is not a number of attempts of 1 or more.")]
    [InlineData("RetryPolicy", "exp;3;00:01:00;0.5", "Retry policy: '0.5' is not a factor of 1 or more.")]
    [InlineData("RetryPolicy", "list;soon", "Retry policy: 'soon' is not a delay; write hh:mm:ss.")]
    [InlineData("PreferredNodeMode", "node", "Preferred node: name the node, or choose another option.")]
    public void Details_form_refuses_invalid_fields_and_sends_nothing(string field, string value, string error)
    {
        // Description is changed too, so a refusal shows that one bad field keeps a valid change
        // from being sent.
        var form = TriggerDetailsForm.From(Schedule("billing", "nightly", cron: "0 0 2 * * ?"));
        form.Description = "changed too";
        // Sets the field named by the case through reflection. The name must match a
        // TriggerDetailsForm property; otherwise GetProperty returns null and the test throws.
        typeof(TriggerDetailsForm).GetProperty(field)!.SetValue(form, value);

        var edit = form.Build();

        Assert.Equal([error], edit.Errors);
        Assert.Null(edit.Update);
    }

    [Fact]
    public void Details_form_with_nothing_changed_sends_nothing_and_the_editor_says_so()
    {
        var form = TriggerDetailsForm.From(Schedule("billing", "nightly", cron: "0 0 2 * * ?"));
        // " 5 " equals the stored priority 5 once trimmed, so it counts as no change; each of the
        // three Build calls gives the same empty result.
        form.Priority = " 5 ";
        Assert.Equal((0, 0, null), (form.Build().Errors.Count, form.Build().Changes.Count, form.Build().Update));

        var page = Render<TriggerDetail>(p => p.Add(x => x.Group, "billing").Add(x => x.Name, "nightly"));
        page.Find(".qz-trigger-edit").Click();
        page.Find(".qz-trigger-editor-save").Click();
        Assert.NotNull(page.Find("[data-testid=trigger-editor-unchanged]"));
        // Nothing is sent, so the action log stays empty.
        Assert.Empty(ActionLog.GetLatest(10));
    }

    [Fact]
    public void Details_naming_a_calendar_not_held_are_refused_whole_and_shown()
    {
        Schedule("billing", "nightly", cron: "0 0 2 * * ?");
        var page = Render<TriggerDetail>(p => p.Add(x => x.Group, "billing").Add(x => x.Name, "nightly"));

        page.Find(".qz-trigger-edit").Click();
        page.Find("#trigger-edit-description").Change("moved");
        // A calendar the scheduler doesn't hold refuses the whole edit. The description change is
        // not stored either, and the failed attempt is logged.
        page.Find("#trigger-edit-calendar").Change("missing");
        page.Find(".qz-trigger-editor-save").Click();

        Assert.Contains("Calendar not found: missing", page.Find("[data-testid=trigger-editor-errors]").TextContent);
        Assert.Equal((null, null), (Stored("billing", "nightly").Description, Stored("billing", "nightly").CalendarName));
        Assert.False(ActionLog.GetLatest(1).Single().Succeeded);
    }

    [Fact]
    public void Cron_edits_that_cannot_be_built_are_refused_and_change_nothing()
    {
        Schedule("billing", "nightly", cron: "0 0 2 * * ?");

        var page = Render<TriggerDetail>(p => p.Add(x => x.Group, "billing").Add(x => x.Name, "nightly"));
        // Hour 25 is outside 0–23, so the expression can't be built; an error toast shows and the
        // stored cron stays as it was.
        page.Find("#trigger-cron-expression").Change("0 0 25 * * ?");
        page.FindAll("button").First(b => b.TextContent == "Save schedule").Click();
        Assert.Equal(ToastLevel.Error, Toasts.Messages.Single().Level);
        Assert.Equal("0 0 2 * * ?", ((ICronTrigger) Stored("billing", "nightly")).CronExpressionString);
    }

    [Fact]
    public void Backfill_walk_stops_at_its_cap_and_charges_excluded_times_to_it()
    {
        var hourly = Schedule("billing", "hourly", start: Midnight);
        var noTwo = new CronCalendar(null, "* * 2 * * ?", TimeZoneInfo.Utc);

        // The arguments are the trigger, an optional calendar, the range, how many slots to keep
        // and the cap. Hourly over ten hours counts 10 slots, because the end time is not one of
        // them, and keeps the first three.
        var open = Backfilling.Walk(hourly, null, Midnight, Midnight.AddHours(10), 3, 11);
        // A cap of 9 stops the walk at 9 slots and flags it as capped.
        var capped = Backfilling.Walk(hourly, null, Midnight, Midnight.AddHours(10), 0, 9);
        // With 02:00 excluded, 00, 01 and 03 count as 3 slots in four steps, so a cap of 4 is not
        // reached.
        var excluded = Backfilling.Walk(hourly, noTwo, Midnight, Midnight.AddHours(4), 4, 4);
        // A cap of 3 is reached at the excluded 02:00, so only 00 and 01 count and the walk is
        // capped.
        var charged = Backfilling.Walk(hourly, noTwo, Midnight, Midnight.AddHours(4), 4, 3);

        Assert.Equal((10L, false), (open.Count, open.Capped));
        Assert.Equal([Midnight, Midnight.AddHours(1), Midnight.AddHours(2)], open.Slots);
        Assert.Equal((9L, true), (capped.Count, capped.Capped));
        Assert.Equal((3L, false), (excluded.Count, excluded.Capped));
        Assert.Equal([Midnight, Midnight.AddHours(1), Midnight.AddHours(3)], excluded.Slots);
        Assert.Equal((2L, true), (charged.Count, charged.Capped));
    }

    [Theory]
    [InlineData(5, 6, "The range holds 6 slots, more than the 5 allowed.")]
    [InlineData(100_000, 200_000, "The range holds more than 100000 slots, more than the 100000 allowed.")]
    public void Backfills_holding_too_many_slots_are_refused_and_schedule_nothing(int maxSlots, int hours, string error)
    {
        // An hourly trigger over n hours from Midnight holds n slots.
        Schedule("billing", "hourly", start: Midnight);

        // The first case reports the exact count of 6. The second reports only "more than" the
        // cap. In both cases no backfill trigger is left behind.
        var refusal = Assert.ThrowsAny<Exception>(() => Api.Backfill(Scheduler.SchedulerName, Key("billing", "hourly"),
            Midnight, Midnight.AddHours(hours), new BackfillOptions { MaxSlots = maxSlots }).AsTask().GetAwaiter().GetResult());

        Assert.Equal(error, refusal.Message);
        Assert.DoesNotContain(Scheduler.GetTriggerKeys(), key => key.Group == InProcessQuartzApiClient.BackfillGroup);
    }

    [Fact]
    public async Task Trigger_listing_filters_by_job_calendar_state_and_next_fire_and_pages()
    {
        Scheduler.AddCalendar("holidays", new CronCalendar(null, "* * * 25 DEC ?", TimeZoneInfo.Utc), false, false);
        for (var i = 0; i < 5; i++)
        {
            // Triggers g0 to g4 fire 1 to 5 hours from now, and the even-numbered ones use
            // holidays.
            Schedule("g" + i, "t", start: DateTimeOffset.UtcNow.AddHours(i + 1), calendar: i % 2 == 0 ? "holidays" : null);
        }
        // g3 is paused for the state filters.
        Scheduler.PauseTrigger(new TriggerKey("t", "g3"));

        // Joins the result groups with commas, so each filter's result reads as one string.
        async Task<string> Names(DashboardTriggerQuery query)
            => string.Join(',', (await Api.QueryTriggers(Scheduler.SchedulerName, query with { Take = 10 })).Items.Select(h => h.Group));

        // The job filter names g2's job, g2-t, and finds that trigger alone.
        Assert.Equal("g2", await Names(new() { Job = new JobKeyDto("g2", "g2-t") }));
        Assert.Equal("g0,g2,g4", await Names(new() { CalendarName = "holidays" }));
        Assert.Equal("g3", await Names(new() { State = TriggerState.Paused }));
        // g0 fires in 1 hour and g1 in 2 hours, both before the 2.5-hour bound; g2, at 3 hours, is
        // after it.
        Assert.Equal("g0,g1", await Names(new() { NextFireTimeBefore = DateTimeOffset.UtcNow.AddHours(2.5) }));
        var page = await Api.QueryTriggers(Scheduler.SchedulerName, new() { Skip = 2, Take = 2 });
        // Skip 2 with Take 2 returns the third and fourth of five triggers, with more left and a
        // total of 5.
        Assert.Equal(("g2,g3", true, 5), (string.Join(',', page.Items.Select(h => h.Group)), page.HasMore, page.TotalCount));
        // Waiting lists every trigger that is not paused, which leaves out g3.
        Assert.Equal("g0,g1,g2,g4", await Names(new() { State = TriggerState.Waiting }));

        // g5 fires as soon as the scheduler starts and its SlowJob keeps running, so g5 alone is
        // Executing; after the interrupt, no trigger is.
        Scheduler.ScheduleJob(JobBuilder.Create<SlowJob>().WithIdentity("slow", "g5").Build(), TriggerBuilder.Create()
            .WithIdentity("t", "g5").StartNow().WithSimpleSchedule(s => s.WithIntervalInSeconds(3600).RepeatForever()).Build());
        Scheduler.Start();
        Assert.True(SpinWait.SpinUntil(() => Scheduler.QueryFireInstances().Count == 1, 5000));
        Assert.Equal("g5", await Names(new() { State = TriggerState.Executing }));
        Scheduler.InterruptFireInstance(Scheduler.QueryFireInstances()[0].FireInstanceId);
        Assert.True(SpinWait.SpinUntil(() => Scheduler.QueryFireInstances().Count == 0, 5000));
        Assert.Equal("", await Names(new() { State = TriggerState.Executing }));
    }

    [Fact]
    public async Task Batch_pause_and_resume_report_only_the_triggers_they_changed()
    {
        Schedule("billing", "a");
        Schedule("billing", "b");
        Scheduler.PauseTrigger(new TriggerKey("a", "billing"));
        var keys = new[] { Key("billing", "a"), Key("billing", "b"), Key("billing", "gone") };

        // a is already paused and gone doesn't exist, so pausing changes only b.
        Assert.Equal([Key("billing", "b")], await Api.PauseTriggers(Scheduler.SchedulerName, keys));
        // Resuming then changes both a and b, and unscheduling a reports a.
        Assert.Equal([Key("billing", "a"), Key("billing", "b")], await Api.ResumeTriggers(Scheduler.SchedulerName, keys));
        Assert.Equal([Key("billing", "a")], await Api.UnscheduleJobs(Scheduler.SchedulerName, keys[..1]));
    }

    /// <summary>
    /// Its only constructor takes a string, and the test relies on creating this job failing, which
    /// puts the trigger into Error.
    /// </summary>
    public class UnmakeableJob(string unused) : IJob
    {
        public void Execute(IJobExecutionContext context) => _ = unused;
    }

    [Fact]
    public void Trigger_in_the_error_state_is_reset_from_the_detail_page()
    {
        var trigger = TriggerBuilder.Create().WithIdentity("broken", "billing").StartNow()
            .WithSimpleSchedule(s => s.WithIntervalInSeconds(3600).RepeatForever()).Build();
        Scheduler.ScheduleJob(JobBuilder.Create(typeof(UnmakeableJob)).WithIdentity("broken", "billing").Build(), trigger);
        var key = new TriggerKey("broken", "billing");
        // Before the scheduler starts, the trigger is not in Error, so the reset reports false.
        Assert.False(((StdScheduler) Scheduler).ResetTriggerFromErrorState(key));
        Scheduler.Start();
        Assert.True(SpinWait.SpinUntil(() => Scheduler.GetTriggerState(key) == TriggerState.Error, 5000));

        var page = Render<TriggerDetail>(p => p.Add(x => x.Group, "billing").Add(x => x.Name, "broken"));
        // The reset returns the trigger to Normal, and a success toast confirms it.
        page.FindAll("button").First(b => b.TextContent == "Reset error state").Click();

        Assert.Equal(TriggerState.Normal, Scheduler.GetTriggerState(key));
        Assert.Equal(ToastLevel.Success, Toasts.Messages.Single().Level);
    }

    [Fact]
    public void Trigger_detail_of_a_missing_trigger_says_not_found()
    {
        var page = Render<TriggerDetail>(p => p.Add(x => x.Group, "billing").Add(x => x.Name, "gone"));

        // A trigger the scheduler doesn't hold renders the not-found note in place of its details.
        Assert.Equal("Trigger not found.", page.Find(".qz-page p.qz-muted").TextContent);
    }
}
