using System.Collections.Concurrent;

namespace Quartz.Impl;

/// <summary>
/// Pausing with the reason, requester and time kept for each paused trigger.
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
        foreach (var trigger in TriggersOf(jobKey))
        {
            if (GetTriggerState(trigger.Key) == TriggerState.Paused)
            {
                triggerPauses[trigger.Key] = pause;
            }
        }
    }

    /// <summary>
    /// Resumes the job's triggers, as <see cref="ResumeJob(JobKey)"/> does, and forgets the pauses kept
    /// for them, so a later pause without details shows none.
    /// </summary>
    public void ResumeJobForgettingPause(JobKey jobKey)
    {
        ResumeJob(jobKey);
        foreach (var trigger in TriggersOf(jobKey))
        {
            triggerPauses.TryRemove(trigger.Key, out _);
        }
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
}
