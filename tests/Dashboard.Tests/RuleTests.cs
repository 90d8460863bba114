/*
 * Checks the rules the pages rest on, calling the dashboard's services directly rather than
 * through clicks: how links and routes are formed and decoded, how the in-process API client pages
 * listings and records pauses, and how the cron calendar excludes times. The link and route checks
 * work from the options' path prefix, here "quartz". The client checks build jobs through
 * DashboardTest and compare the client's answers with the scheduler's own calls. The calendar
 * check also schedules a trigger against a stored calendar.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Dashboard;
using Quartz.Dashboard.Components;
using Quartz.Dashboard.Components.Pages;
using Quartz.Dashboard.Services;
using Quartz.Impl;
using Quartz.Impl.Calendar;

namespace Dashboard.Tests;

/// <summary>
/// The rules the pages rest on: addresses and routes, the in-process client's listings and pauses,
/// and the cron calendar.
/// </summary>
public class RuleTests : DashboardTest
{
    [Fact]
    public void Links_stay_base_relative_and_routes_decode_each_segment()
    {
        // An empty path gives the prefix with no trailing slash.
        Assert.Equal("quartz", DashboardLink.To(Options, ""));
        Assert.Equal("quartz/jobs?group=a", DashboardLink.To(Options, "jobs?group=a"));
        Assert.Equal("quartz/jobs?group=a", DashboardLink.ToBaseRelative("http://h/quartz/jobs?group=a", "http://h/"));
        // "quartzx" shares the prefix's letters but not a whole segment, so it is outside the
        // dashboard.
        Assert.Null(DashboardLink.ToDashboardRelativePath("http://h/quartzx/jobs", "http://h/", Options));
        Assert.Null(DashboardLink.ToDashboardRelativePath("http://other/quartz", "http://h/", Options));

        // Segments are split before decoding, so "a%2Fb" stays one group "a/b"; the query is
        // dropped.
        var relative = DashboardLink.ToDashboardRelativePath("http://h/quartz/jobs/a%2Fb/n%20m?x=1", "http://h/", Options)!;
        var route = DashboardRouteTable.Match(relative, Options)!;
        Assert.Equal(typeof(JobDetail), route.PageType);
        Assert.Equal("a/b", route.RouteValues["Group"]);
        Assert.Equal("n m", route.RouteValues["Name"]);
        // A single segment after "jobs" fits no route.
        Assert.Null(DashboardRouteTable.Match("jobs/a", Options));

        NewScheduler("rules-routes");
        var navigation = Services.GetRequiredService<NavigationManager>();
        // An unknown dashboard path renders Not Found; the Routes component then follows later
        // navigation.
        navigation.NavigateTo("quartz/nowhere");
        var routes = Render<Routes>();
        Assert.Contains("Not Found", routes.Markup);
        navigation.NavigateTo("quartz/actions");
        routes.WaitForAssertion(() => Assert.Contains("Action Log", routes.Find("h1").TextContent));
    }

    [Fact]
    public async Task Client_pages_listings_and_keeps_a_pause_only_while_paused()
    {
        var scheduler = NewScheduler("rules-client");
        var api = Services.GetRequiredService<IQuartzApiClient>();
        foreach (var name in new[] { "a", "b", "c" })
        {
            AddJob(scheduler, "g", name);
        }

        // Take 0 returns no items but still the total count of three.
        var totalOnly = await api.QueryJobs("rules-client", new DashboardJobQuery { Take = 0 });
        Assert.Equal((0, false, 3), (totalOnly.Items.Count, totalOnly.HasMore, totalOnly.TotalCount));
        // Skipping "a" and taking one gives "b", with "c" left over, so HasMore holds.
        var page = await api.QueryJobs("rules-client", new DashboardJobQuery { Skip = 1, Take = 1 });
        Assert.Equal(("b", true), (page.Items.Single().Name, page.HasMore));

        // A run fired by hand leaves a complete trigger behind; it does not keep the group from being paused.
        scheduler.TriggerJob(new JobKey("a", "g"));
        foreach (var name in new[] { "a", "b", "c" })
        {
            // Each pause replaces the group's recorded pause, so the last one, with reason "c", is
            // what the group keeps.
            Assert.True(await api.PauseJobWith("rules-client", new JobKeyDto("g", name), new PauseDetails(name, "ops")));
        }
        var groups = await api.QueryJobGroups("rules-client", new DashboardGroupQuery { Take = 10 });
        Assert.True(groups.Items.Single().Paused);
        Assert.Equal("c", (await api.GetJobGroupPause("rules-client", "g"))!.Reason);

        // Resuming any job of the group clears the group's pause.
        Assert.True(await api.ResumeJob("rules-client", new JobKeyDto("g", "c")));
        Assert.Null(await api.GetJobGroupPause("rules-client", "g"));
        // A pause made through the scheduler, not the client, carries no pause details.
        scheduler.PauseJob(new JobKey("c", "g"));
        var triggers = await api.GetTriggersOfJob("rules-client", new JobKeyDto("g", "c"));
        Assert.Null(triggers.Single().Pause);

        // An unknown job gives false for pause, resume and delete, but triggering it throws.
        Assert.False(await api.PauseJobWith("rules-client", new JobKeyDto("g", "gone"), new PauseDetails(null, null)));
        Assert.False(await api.ResumeJob("rules-client", new JobKeyDto("g", "gone")));
        Assert.False(await api.DeleteJob("rules-client", new JobKeyDto("g", "gone")));
        await Assert.ThrowsAsync<JobPersistenceException>(() => api.TriggerJob("rules-client", new JobKeyDto("g", "gone")).AsTask());
        await Assert.ThrowsAsync<SchedulerException>(() => api.GetScheduler("rules-none").AsTask());
    }

    [Fact]
    public void Cron_calendar_excludes_the_seconds_its_expression_names()
    {
        var nights = new CronCalendar(null, "* * 0-5 ? * *", TimeZoneInfo.Utc);
        // 03:30 falls in hours 0 to 5 and is excluded; 06:30 is included.
        var night = new DateTimeOffset(2030, 1, 1, 3, 30, 0, TimeSpan.Zero);
        Assert.False(nights.IsTimeIncluded(night));
        Assert.True(nights.IsTimeIncluded(night.AddHours(3)));
        // From 05:59:58 the next included instant is 06:00:00 exactly.
        Assert.Equal(new DateTimeOffset(2030, 1, 1, 6, 0, 0, TimeSpan.Zero), nights.GetNextIncludedTimeUtc(new DateTimeOffset(2030, 1, 1, 5, 59, 58, TimeSpan.Zero)));

        // Chained onto nights: 03:30 stays excluded by the base, 07:00 by minute zero, while 07:30
        // passes both.
        var minuteZero = new CronCalendar(nights, "* 0 * ? * *", TimeZoneInfo.Utc);
        Assert.False(minuteZero.IsTimeIncluded(night));
        Assert.False(minuteZero.IsTimeIncluded(night.AddHours(4).AddMinutes(-30)));
        Assert.True(minuteZero.IsTimeIncluded(night.AddHours(4)));

        var scheduler = NewScheduler("rules-calendar");
        scheduler.AddCalendar("nights", nights, replace: false, updateTriggers: false);
        AddJob(scheduler, "g", "hourly", calendar: "nights");
        // The first fire, an hour from now, is moved past hours 0 to 5 when it falls there, so its
        // hour is 6 or later.
        var next = scheduler.GetTrigger(new TriggerKey("hourly-trigger", "g"))!.NextFireTimeUtc!.Value;
        Assert.True(next.UtcDateTime.Hour >= 6);
    }
}
