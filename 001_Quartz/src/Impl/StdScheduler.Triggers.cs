using Quartz.Impl.Triggers;

namespace Quartz.Impl;

/// <summary>
/// Changing a stored trigger: taking it out of the error state, and changing its details.
/// </summary>
public partial class StdScheduler
{
    /// <summary>
    /// Lets a trigger in the error state fire again; false when it is not in that state.
    /// </summary>
    public bool ResetTriggerFromErrorState(TriggerKey triggerKey)
    {
        lock (storeLock)
        {
            if (!triggers.TryGetValue(triggerKey, out var trigger) || triggerStates[triggerKey] != TriggerState.Error)
            {
                return false;
            }
            triggerStates[triggerKey] = blockedJobs.Contains(trigger.JobKey) ? TriggerState.Blocked : TriggerState.Normal;
        }
        schedulerThread?.SignalSchedulingChange();
        return true;
    }

    /// <summary>
    /// Changes a copy of the stored trigger and stores it in its place, its fire times kept; a new
    /// calendar skips the times it excludes. False when no such trigger is stored.
    /// </summary>
    /// <exception cref="JobPersistenceException">The changed trigger names a calendar not stored; nothing changes.</exception>
    public bool UpdateTrigger(TriggerKey triggerKey, Action<AbstractTrigger> update)
    {
        lock (storeLock)
        {
            if (!triggers.TryGetValue(triggerKey, out var stored))
            {
                return false;
            }
            var changed = stored.Clone();
            update(changed);
            if (changed.CalendarName != stored.CalendarName)
            {
                changed.NextFireTimeUtc = changed.SkipExcluded(changed.NextFireTimeUtc, CalendarOf(changed));
            }
            triggers[triggerKey] = changed;
        }
        schedulerThread?.SignalSchedulingChange();
        return true;
    }
}
