using System.Collections.Concurrent;

namespace Quartz.Impl;

/// <summary>
/// Pausing with the reason, requester and time kept for each paused trigger; resuming forgets them.
/// </summary>
public partial class StdScheduler
{
    private readonly ConcurrentDictionary<TriggerKey, PauseInfo> triggerPauses = new();

    /// <summary>
    /// Pauses the job's triggers, as <see cref="PauseJob(JobKey)"/> does, and keeps
    /// <paramref name="pause"/> for each of them.
    /// </summary>
    public void PauseJob(JobKey jobKey, PauseInfo pause)
    {
        PauseJob(jobKey);
        KeepPause(TriggersOf(jobKey), pause);
    }

    /// <summary>
    /// Pauses the trigger, as <see cref="PauseTrigger(TriggerKey)"/> does, and keeps
    /// <paramref name="pause"/> while it stays paused.
    /// </summary>
    public void PauseTrigger(TriggerKey triggerKey, PauseInfo pause)
    {
        PauseTrigger(triggerKey);
        KeepPause(TriggerOrNone(triggerKey), pause);
    }

    /// <summary>
    /// Pauses every trigger, as <see cref="PauseAll()"/> does, and keeps <paramref name="pause"/> for each.
    /// </summary>
    public void PauseAll(PauseInfo pause)
    {
        PauseAll();
        KeepPause(AllTriggers(), pause);
    }

    /// <summary>
    /// The pause kept for the trigger while it stays paused; null once it is resumed or gone.
    /// </summary>
    public PauseInfo? GetTriggerPause(TriggerKey triggerKey)
    {
        if (!triggerPauses.TryGetValue(triggerKey, out var pause))
        {
            return null;
        }
        if (GetTriggerState(triggerKey) == TriggerState.Paused)
        {
            return pause;
        }
        triggerPauses.TryRemove(KeyValuePair.Create(triggerKey, pause));
        return null;
    }

    private void KeepPause(List<ITrigger> selected, PauseInfo pause)
    {
        foreach (var trigger in selected)
        {
            if (GetTriggerState(trigger.Key) == TriggerState.Paused)
            {
                triggerPauses[trigger.Key] = pause;
            }
        }
    }
}
