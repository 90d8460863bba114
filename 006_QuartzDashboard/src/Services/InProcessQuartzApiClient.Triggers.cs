/*
 * Carries out the trigger calls of the in-process client: paging trigger headers and groups,
 * reading, pausing, resuming, removing, rescheduling and editing single triggers, and backfilling
 * a trigger's missed times. Each method resolves the scheduler with Find and turns the dashboard
 * key into a TriggerKey with KeyOf. Bulk calls run the matching single-key step for each key and
 * return only the keys that step reports as changed. The Pause and Resume helpers decide this by
 * reading the trigger state before the change and, for pausing, again after it. Backfill asks
 * Backfilling.Walk for the slots in a range, refuses ranges that are too large, then schedules one
 * one-shot trigger per slot in BackfillGroup.
 */
using System.Globalization;
using Quartz.Impl;
using Quartz.Impl.Triggers;

namespace Quartz.Dashboard.Services;

/// <summary>
/// The trigger members of <see cref="IQuartzApiClient"/> over the schedulers of this process.
/// </summary>
public partial class InProcessQuartzApiClient
{
    /// <summary>
    /// Group of the one-shot triggers a backfill schedules.
    /// </summary>
    public const string BackfillGroup = "BACKFILL";

    /// <summary>
    /// The most times a backfill walks through: one past the most slots an order may hold.
    /// </summary>
    private const long BackfillWalkCap = 100_001L;

    public async ValueTask<PagedResult<TriggerHeaderDto>> QueryTriggers(string schedulerName, DashboardTriggerQuery query)
    {
        var scheduler = Find(schedulerName);
        // JobKey takes the name first and the group second, the reverse of the dto's order.
        var page = await scheduler.QueryTriggers(new TriggerQuery
        {
            GroupContains = query.GroupContains,
            NameContains = query.NameContains,
            Job = query.Job is { } job ? new JobKey(job.Name, job.Group) : null,
            CalendarName = query.CalendarName,
            State = query.State,
            NextFireTimeBefore = query.NextFireTimeBefore,
            Skip = query.Skip,
            Take = query.Take
        });
        var triggers = (await scheduler.GetTriggers(page.Items.Select(header => header.Key).ToList()))
            .ToDictionary(trigger => trigger.Key);
        var headers = page.Items
            .Where(header => triggers.ContainsKey(header.Key))
            .Select(header => HeaderOf(scheduler, triggers[header.Key], header.State))
            .ToList();
        return new PagedResult<TriggerHeaderDto>(headers, page.HasMore, page.TotalCount);
    }

    public ValueTask<PagedResult<GroupDto>> QueryTriggerGroups(string schedulerName, DashboardGroupQuery query)
    {
        var scheduler = Find(schedulerName);
        // Groups are compared and sorted ordinally. A key whose trigger has vanished gives null
        // from GetTrigger and is dropped by OfType. The paused filter runs before paging, so Skip
        // and Take count only matching groups.
        var groups = scheduler.GetTriggerKeys()
            .GroupBy(key => key.Group, StringComparer.Ordinal)
            .OrderBy(group => group.Key, StringComparer.Ordinal)
            .Select(group => new GroupDto(group.Key, IsPaused(scheduler, group.Select(scheduler.GetTrigger).OfType<ITrigger>().ToList())))
            .Where(group => query.Paused is null || group.Paused == query.Paused)
            .ToList();
        return ValueTask.FromResult(PagedResult<GroupDto>.Of(groups, query.Skip, query.Take));
    }

    public ValueTask<ITrigger?> GetTrigger(string schedulerName, TriggerKeyDto trigger)
        => ValueTask.FromResult(Find(schedulerName).GetTrigger(KeyOf(trigger)));

    public ValueTask<TriggerState> GetTriggerState(string schedulerName, TriggerKeyDto trigger)
        => ValueTask.FromResult(Find(schedulerName).GetTriggerState(KeyOf(trigger)));

    public ValueTask<PauseInfo?> GetTriggerPause(string schedulerName, TriggerKeyDto trigger)
        => ValueTask.FromResult(Find(schedulerName).GetTriggerPause(KeyOf(trigger)));

    public ValueTask<bool> PauseTriggerWith(string schedulerName, TriggerKeyDto trigger, PauseDetails details)
    {
        var scheduler = Find(schedulerName);
        var key = KeyOf(trigger);
        // Pauses with the caller's details stamped at the current UTC time. The result is the
        // state read afterwards, so a missing trigger, whose state is None, gives false, and a
        // trigger that was already paused gives true.
        scheduler.PauseTrigger(key, new PauseInfo(details.Reason, details.RequestedBy, DateTimeOffset.UtcNow));
        return ValueTask.FromResult(scheduler.GetTriggerState(key) == TriggerState.Paused);
    }

    public ValueTask<bool> ResumeTrigger(string schedulerName, TriggerKeyDto trigger)
        => ValueTask.FromResult(Resume(Find(schedulerName), KeyOf(trigger)));

    public ValueTask<List<TriggerKeyDto>> PauseTriggers(string schedulerName, IReadOnlyList<TriggerKeyDto> triggers)
    {
        var scheduler = Find(schedulerName);
        // The Where predicate performs the pause itself, and ToList runs it exactly once per key,
        // in the given order. These pauses carry no PauseInfo, unlike PauseTriggerWith.
        return ValueTask.FromResult(triggers.Where(trigger => Pause(scheduler, KeyOf(trigger))).ToList());
    }

    public ValueTask<List<TriggerKeyDto>> ResumeTriggers(string schedulerName, IReadOnlyList<TriggerKeyDto> triggers)
    {
        var scheduler = Find(schedulerName);
        return ValueTask.FromResult(triggers.Where(trigger => Resume(scheduler, KeyOf(trigger))).ToList());
    }

    public ValueTask<bool> UnscheduleJob(string schedulerName, TriggerKeyDto trigger)
        => ValueTask.FromResult(Find(schedulerName).UnscheduleJob(KeyOf(trigger)));

    public ValueTask<List<TriggerKeyDto>> UnscheduleJobs(string schedulerName, IReadOnlyList<TriggerKeyDto> triggers)
    {
        var scheduler = Find(schedulerName);
        // Each key is unscheduled as it is enumerated. A key stays in the result only when
        // UnscheduleJob returned true.
        return ValueTask.FromResult(triggers.Where(trigger => scheduler.UnscheduleJob(KeyOf(trigger))).ToList());
    }

    public ValueTask<bool> ResetTriggerFromErrorState(string schedulerName, TriggerKeyDto trigger)
    {
        return ValueTask.FromResult(Find(schedulerName).ResetTriggerFromErrorState(KeyOf(trigger)));
    }

    public ValueTask RescheduleJob(string schedulerName, TriggerKeyDto trigger, RescheduleRequest request)
    {
        var key = KeyOf(trigger);
        // A null result from RescheduleJob is turned into SchedulerException, so a missing trigger
        // throws, as required of methods that return a plain ValueTask.
        _ = Find(schedulerName).RescheduleJob(key, request.NewTrigger)
            ?? throw new SchedulerException($"No trigger stored as {key}.");
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// A retry policy that is not stored text of one, or a calendar the scheduler does not hold, is
    /// refused and nothing changes.
    /// </summary>
    public ValueTask<bool> UpdateTriggerDetails(string schedulerName, TriggerKeyDto trigger, TriggerDetailsUpdate update)
    {
        var scheduler = Find(schedulerName);
        RetryPolicy? retryPolicy = null;
        // The policy text is parsed before the stored trigger is touched, so bad text throws
        // FormatException and nothing changes. Empty text skips parsing and leaves retryPolicy
        // null.
        if (update.RetryPolicy is { Length: > 0 } text && !RetryPolicy.TryParse(text, out retryPolicy, out var error))
        {
            throw new FormatException($"Retry policy: {error}");
        }

        // Each null field of the update leaves its property as stored. For the retry policy, null
        // leaves it alone, empty text clears it, and other text sets the parsed policy. The result
        // of UpdateTrigger is passed back as the method's result.
        var updated = scheduler.UpdateTrigger(KeyOf(trigger), stored =>
        {
            if (update.Description is { } description)
            {
                // Blank turns an empty string into null, so sending an empty description, calendar
                // name or execution group clears that value.
                stored.Description = Blank(description);
            }
            if (update.Priority is { } priority)
            {
                stored.Priority = priority;
            }
            if (update.CalendarName is { } calendarName)
            {
                stored.CalendarName = Blank(calendarName);
            }
            if (update.MisfireInstruction is { } misfireInstruction)
            {
                stored.MisfireInstruction = misfireInstruction;
            }
            if (update.ExecutionGroup is { } executionGroup)
            {
                stored.ExecutionGroup = Blank(executionGroup);
            }
            if (update.RetryPolicy is not null)
            {
                stored.RetryPolicy = retryPolicy;
            }
            if (update.PreferredNode is { } preferredNode)
            {
                stored.PreferredNode = preferredNode;
            }
            if (update.OverlapPolicy is { } overlapPolicy)
            {
                stored.OverlapPolicy = overlapPolicy;
            }
            if (update.JobDataMap is { } jobDataMap)
            {
                stored.JobDataMap = new JobDataMap(jobDataMap);
            }
        });
        return ValueTask.FromResult(updated);
    }

    /// <summary>
    /// Each slot gets a one-shot trigger of the job in <see cref="BackfillGroup"/>, named after the
    /// trigger and the slot; a slot whose trigger is still waiting counts as already scheduled. A
    /// range holding more slots than the options allow is refused.
    /// </summary>
    public ValueTask<BackfillResult> Backfill(string schedulerName, TriggerKeyDto trigger, DateTimeOffset from, DateTimeOffset toExclusive, BackfillOptions options)
    {
        var scheduler = Find(schedulerName);
        var key = KeyOf(trigger);
        // A missing trigger throws instead of returning an empty result.
        var stored = scheduler.GetTrigger(key) ?? throw new SchedulerException($"No trigger stored as {key}.");
        // The trigger's calendar, if it names one, goes to the walk along with the trigger itself.
        var calendar = stored.CalendarName is { } calendarName ? scheduler.GetCalendar(calendarName) : null;
        // The walk is bounded by both MaxSlots and BackfillWalkCap and reports Count, Capped and
        // the Slots found.
        var walk = Backfilling.Walk(stored, calendar, from, toExclusive, options.MaxSlots, BackfillWalkCap);
        // When a range is refused, nothing is scheduled. For example, with MaxSlots 1000 and 1500
        // slots found, the message reads "The range holds 1500 slots, more than the 1000 allowed".
        // A capped walk reports "more than 100000".
        if (walk.Capped || walk.Count > options.MaxSlots)
        {
            throw new InvalidOperationException(string.Create(CultureInfo.InvariantCulture,
                $"The range holds {(walk.Capped ? "more than " + (BackfillWalkCap - 1) : walk.Count)} slots, more than the {options.MaxSlots} allowed."));
        }

        var scheduled = 0;
        var alreadyScheduled = 0;
        // Now is read once, so every spacing offset counts from the same starting time.
        var now = DateTimeOffset.UtcNow;
        foreach (var slot in walk.Slots)
        {
            // The slot time is written in UTC at one-second precision with invariant culture. Two
            // slots within the same second therefore share a trigger key, and the second one
            // counts as already scheduled.
            var slotText = slot.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            var slotKey = new TriggerKey($"{key}@{slotText}", BackfillGroup);
            if (scheduler.CheckExists(slotKey))
            {
                alreadyScheduled++;
                continue;
            }

            var builder = TriggerBuilder.Create()
                .WithIdentity(slotKey)
                .ForJob(stored.JobKey)
                .StartAt(now + options.Spacing * scheduled)
                .WithDescription($"Backfill of {key} for {slotText}")
                .WithPriority(stored.Priority);
            // Each one-shot trigger gets the stored trigger's job data entries and priority. Its
            // calendar, misfire instruction and execution group are not copied.
            foreach (var (dataKey, value) in stored.JobDataMap)
            {
                builder.UsingJobData(dataKey, value);
            }
            scheduler.ScheduleJob(builder.Build());
            scheduled++;
        }
        // SlotsFound counts every slot in the range, including those that were already scheduled.
        return ValueTask.FromResult(new BackfillResult(walk.Count, scheduled, alreadyScheduled));
    }

    private static TriggerHeaderDto HeaderOf(StdScheduler scheduler, ITrigger trigger, TriggerState state)
        => new(
            trigger.Key.Group,
            trigger.Key.Name,
            TriggerDisplay.TypeName(trigger),
            ScheduleDescriber.Describe(trigger) ?? TriggerDisplay.TypeName(trigger),
            state,
            trigger.ExecutionGroup ?? string.Empty)
        {
            ContinuesAfter = trigger.Continuation.Parent is { } parent ? new TriggerKeyDto(parent.Group, parent.Name) : null,
            ContinuationCondition = trigger.Continuation.Parent is null ? null : trigger.Continuation.When,
            Pause = scheduler.GetTriggerPause(trigger.Key)
        };

    /// <summary>
    /// TriggerKey takes the name first and the group second.
    /// </summary>
    private static TriggerKey KeyOf(TriggerKeyDto trigger) => new(trigger.Name, trigger.Group);

    /// <summary>
    /// Only the empty string becomes null. Whitespace-only text is kept as it is.
    /// </summary>
    private static string? Blank(string value) => value.Length == 0 ? null : value;

    /// <summary>
    /// True when the trigger was not paused before and is now.
    /// </summary>
    private static bool Pause(IScheduler scheduler, TriggerKey key)
    {
        // A trigger that is already paused, or missing (state None), is left untouched and not
        // reported.
        if (scheduler.GetTriggerState(key) is TriggerState.Paused or TriggerState.None)
        {
            return false;
        }
        scheduler.PauseTrigger(key);
        // The state is read again, so true means the trigger really went from not paused to
        // paused.
        return scheduler.GetTriggerState(key) == TriggerState.Paused;
    }

    private static bool Resume(IScheduler scheduler, TriggerKey key)
    {
        // Only a trigger that is paused now is resumed. Any other state, including a missing
        // trigger, gives false.
        if (scheduler.GetTriggerState(key) != TriggerState.Paused)
        {
            return false;
        }
        scheduler.ResumeTrigger(key);
        return true;
    }
}
