/*
 * Checks Quartz's own scheduling rules directly, with no scheduler running. It covers cron
 * next-fire times in UTC and in a zone with a daylight-saving gap, refused cron syntax,
 * simple-trigger repeat counts, and a trigger stepping past missed and calendar-excluded times. A
 * small calendar that admits only even minutes drives the last case.
 */
using Quartz.Impl.Triggers;

namespace Quartz.Tests;

/// <summary>
/// The rules fire times follow: cron fields and their edge cases, simple repeat counts, calendars.
/// </summary>
public class FireTimeTests
{
    /// <summary>
    /// Appending "Z" makes every string parse as UTC, whatever the machine's zone is.
    /// </summary>
    private static DateTimeOffset Utc(string time) => DateTimeOffset.Parse(time + "Z").ToUniversalTime();

    /// <summary>
    /// Traced cases: 22-2 wraps past midnight, so after 02:00 the next hour is 22:00. Friday noon
    /// with MON-FRI moves to Monday the 9th. Day-of-week 1 is Sunday, so Thursday the 5th leads to
    /// the 8th. 29 FEB waits for the leap year 2028. Month names match in any case, and 2027 limits
    /// the year.
    /// </summary>
    [Theory]
    [InlineData("0 15 10 * * ?", "2026-03-05 10:15:00", "2026-03-06 10:15:00")]
    [InlineData("0 0/5 * * * ?", "2026-03-05 10:07:30", "2026-03-05 10:10:00")]
    [InlineData("0 0 22-2 * * ?", "2026-03-05 02:00:00", "2026-03-05 22:00:00")]
    [InlineData("0 0 12 ? * MON-FRI", "2026-03-06 12:00:00", "2026-03-09 12:00:00")]
    [InlineData("0 0 12 ? * 1", "2026-03-05 00:00:00", "2026-03-08 12:00:00")]
    [InlineData("0 30 9 1,15 * ?", "2026-03-02 00:00:00", "2026-03-15 09:30:00")]
    [InlineData("0 0 0 29 FEB ?", "2026-03-01 00:00:00", "2028-02-29 00:00:00")]
    [InlineData("0 0 0 1 JAN,jul ? 2027", "2026-03-01 00:00:00", "2027-01-01 00:00:00")]
    public void CronNextFireTimes(string expression, string after, string expected)
    {
        var cron = new CronExpression(expression) { TimeZone = TimeZoneInfo.Utc };

        Assert.Equal(Utc(expected), cron.GetNextValidTimeAfter(Utc(after)));
    }

    [Fact]
    public void CronReadsItsFieldsInItsTimeZoneAndSkipsTheSpringGap()
    {
        var cron = new CronExpression("0 30 2 * * ?") { TimeZone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin") };

        // 02:30 does not exist in Berlin on 29 March 2026; the next one is the day after, at 00:30 UTC (CEST).
        Assert.Equal(Utc("2026-03-30 00:30:00"), cron.GetNextValidTimeAfter(Utc("2026-03-28 02:00:00")));
        // The instant is matched in the expression's zone: 00:30 UTC is 02:30 CEST and matches,
        // while 02:30 UTC is 04:30 CEST and does not.
        Assert.True(cron.IsSatisfiedBy(Utc("2026-03-30 00:30:00")));
        Assert.False(cron.IsSatisfiedBy(Utc("2026-03-30 02:30:00")));
    }

    [Fact]
    public void CronWithNoMatchingTimeHasNoNextTime()
    {
        // February never has a 30th, so no time matches and the result is null.
        Assert.Null(new CronExpression("0 0 0 30 FEB ?").GetNextValidTimeAfter(DateTimeOffset.UtcNow));
    }

    /// <summary>
    /// In order: only five fields, a second of 60, `?` in both day fields, values in both day
    /// fields, an unknown month name, and a step of zero. The constructor and the builder must each
    /// throw FormatException.
    /// </summary>
    [Theory]
    [InlineData("0 15 10 * *")]
    [InlineData("60 15 10 * * ?")]
    [InlineData("0 0 0 ? * ?")]
    [InlineData("0 0 0 1 * MON")]
    [InlineData("0 0 0 * FOO ?")]
    [InlineData("0 0/0 * * * ?")]
    public void MalformedCronIsRefused(string expression)
    {
        Assert.Throws<FormatException>(() => new CronExpression(expression));
        Assert.Throws<FormatException>(() => TriggerBuilder.Create().WithCronSchedule(expression));
    }

    [Fact]
    public void SimpleTriggerCountsFromItsStartAndStopsAfterItsRepeats()
    {
        // A repeat count of 2 means three fires, at 0, 10 and 20 s. Asking before the start gives
        // the start, and asking at 20 s or later gives null.
        var start = Utc("2026-03-05 10:00:00");
        var trigger = (ISimpleTrigger) TriggerBuilder.Create().StartAt(start)
            .WithSimpleSchedule(x => x.WithIntervalInSeconds(10).WithRepeatCount(2)).Build();

        Assert.Equal(start, trigger.GetFireTimeAfter(start.AddDays(-1)));
        Assert.Equal(start.AddSeconds(10), trigger.GetFireTimeAfter(start));
        Assert.Equal(start.AddSeconds(20), trigger.GetFireTimeAfter(start.AddSeconds(19)));
        Assert.Null(trigger.GetFireTimeAfter(start.AddSeconds(20)));

        // Without a schedule the trigger fires once, at its start, and has nothing after it.
        var once = TriggerBuilder.Create().StartAt(start).Build();
        Assert.Null(once.GetFireTimeAfter(start));
    }

    [Fact]
    public void TriggeredSkipsTimesMissedAndTimesTheCalendarExcludes()
    {
        var start = Utc("2026-03-05 10:00:00");
        var trigger = (SimpleTriggerImpl) TriggerBuilder.Create().StartAt(start)
            .WithSimpleSchedule(x => x.WithIntervalInSeconds(10).RepeatForever()).Build();
        var calendar = new EvenMinutesOnly();

        // 10:00 falls in an even minute, so the first fire time is the start itself.
        Assert.Equal(start, trigger.ComputeFirstFireTimeUtc(calendar));
        // With 10:01:35 given, the times 10:01:40 and 10:01:50 fall in odd minutes and are
        // skipped. The next fire time is therefore 10:02:00, and the previous one becomes the
        // start.
        trigger.Triggered(calendar, start.AddSeconds(95));

        Assert.Equal(start, trigger.PreviousFireTimeUtc);
        Assert.Equal(start.AddMinutes(2), trigger.NextFireTimeUtc);
    }

    /// <summary>
    /// Admits only times in even minutes. GetNextIncludedTimeUtc throws, so the tests pass only if
    /// that method is never called.
    /// </summary>
    private sealed class EvenMinutesOnly : ICalendar
    {
        public string? Description { get; set; }

        public ICalendar? CalendarBase { get; set; }

        public bool IsTimeIncluded(DateTimeOffset timeUtc) => timeUtc.Minute % 2 == 0;

        public DateTimeOffset GetNextIncludedTimeUtc(DateTimeOffset timeUtc) => throw new NotSupportedException();

        public ICalendar Clone() => this;
    }
}
