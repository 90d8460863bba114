namespace Quartz.Dashboard.Services;

/// <summary>
/// What the trigger pages read from and do to a scheduler's triggers.
/// </summary>
public partial interface IQuartzApiClient
{
    /// <summary>
    /// A page of trigger headers, each with its state, schedule, execution group, continuation and pause.
    /// </summary>
    ValueTask<PagedResult<TriggerHeaderDto>> QueryTriggers(string schedulerName, DashboardTriggerQuery query);

    ValueTask<PagedResult<GroupDto>> QueryTriggerGroups(string schedulerName, DashboardGroupQuery query);

    /// <summary>
    /// The trigger; null when there is none.
    /// </summary>
    ValueTask<ITrigger?> GetTrigger(string schedulerName, TriggerKeyDto trigger);

    /// <summary>
    /// <see cref="TriggerState.None"/> for a trigger there is none of.
    /// </summary>
    ValueTask<TriggerState> GetTriggerState(string schedulerName, TriggerKeyDto trigger);

    /// <summary>
    /// The pause of a paused trigger; null otherwise.
    /// </summary>
    ValueTask<PauseInfo?> GetTriggerPause(string schedulerName, TriggerKeyDto trigger);

    /// <summary>
    /// Pauses the trigger and keeps the details; false when it is gone or could not be paused.
    /// </summary>
    ValueTask<bool> PauseTriggerWith(string schedulerName, TriggerKeyDto trigger, PauseDetails details);

    /// <summary>
    /// False when the trigger is gone or was not paused.
    /// </summary>
    ValueTask<bool> ResumeTrigger(string schedulerName, TriggerKeyDto trigger);

    /// <summary>
    /// The keys that were paused by this call.
    /// </summary>
    ValueTask<List<TriggerKeyDto>> PauseTriggers(string schedulerName, IReadOnlyList<TriggerKeyDto> triggers);

    /// <summary>
    /// The keys that were resumed by this call.
    /// </summary>
    ValueTask<List<TriggerKeyDto>> ResumeTriggers(string schedulerName, IReadOnlyList<TriggerKeyDto> triggers);

    /// <summary>
    /// Removes the trigger, and its job when that is left with no trigger and is not durable.
    /// </summary>
    ValueTask<bool> UnscheduleJob(string schedulerName, TriggerKeyDto trigger);

    /// <summary>
    /// The keys that were removed by this call.
    /// </summary>
    ValueTask<List<TriggerKeyDto>> UnscheduleJobs(string schedulerName, IReadOnlyList<TriggerKeyDto> triggers);

    /// <summary>
    /// False when the trigger is gone or not in the error state.
    /// </summary>
    ValueTask<bool> ResetTriggerFromErrorState(string schedulerName, TriggerKeyDto trigger);

    /// <summary>
    /// Puts the request's trigger in the place of the stored one.
    /// </summary>
    ValueTask RescheduleJob(string schedulerName, TriggerKeyDto trigger, RescheduleRequest request);

    /// <summary>
    /// False when the trigger is gone.
    /// </summary>
    ValueTask<bool> UpdateTriggerDetails(string schedulerName, TriggerKeyDto trigger, TriggerDetailsUpdate update);

    /// <summary>
    /// Schedules one firing of the trigger's job for each of its times from <paramref name="from"/>
    /// up to, not including, <paramref name="toExclusive"/> that has none scheduled yet.
    /// </summary>
    ValueTask<BackfillResult> Backfill(string schedulerName, TriggerKeyDto trigger, DateTimeOffset from, DateTimeOffset toExclusive, BackfillOptions options);
}
