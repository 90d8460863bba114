/*
 * An in-memory scheduler: jobs, triggers, trigger states and calendars live in dictionaries
 * guarded by storeLock, and a QuartzSchedulerThread is created on the first Start.
 * AcquireNextTrigger picks the earliest Normal trigger (on a tie, the higher priority), advances
 * it and returns a firing context. RunJob runs a firing on the calling pool thread, notifies
 * listeners, may schedule a retry and unblocks non-concurrent jobs. Changes to triggers or
 * calendars signal the thread so it rechecks what is due. Shutdown cannot be undone: it halts the
 * thread, cancels running firings through shutdownSource and unbinds the scheduler from
 * SchedulerRepository.
 */
using Quartz.Core;
using Quartz.Impl.Triggers;

namespace Quartz.Impl;

/// <summary>
/// The scheduler: keeps jobs, triggers and calendars in memory, and has its <see cref="QuartzSchedulerThread"/> fire
/// each trigger at its fire times and run the job on the pool.
/// </summary>
public partial class StdScheduler : IScheduler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(StdScheduler));

    /// <summary>
    /// Guards jobs, triggers, triggerStates, calendars and blockedJobs. StoreTrigger,
    /// RemoveTrigger, RemoveOrphanedJob, CalendarOf and SetStatesLocked expect the caller to hold
    /// it. TriggersOf, TriggerOrNone and AllTriggers take the lock themselves, which also works
    /// inside a held lock because Monitor locks are reentrant.
    /// </summary>
    private readonly object storeLock = new();
    private readonly Dictionary<JobKey, IJobDetail> jobs = new();
    private readonly Dictionary<TriggerKey, AbstractTrigger> triggers = new();
    /// <summary>
    /// Kept in step with triggers: StoreTrigger, RemoveTrigger, ScheduleRetry and RescheduleJob's
    /// restore write both, and code that indexes it directly relies on that.
    /// </summary>
    private readonly Dictionary<TriggerKey, TriggerState> triggerStates = new();
    private readonly Dictionary<string, ICalendar> calendars = new();
    /// <summary>
    /// Jobs that disallow concurrent execution and have a firing in flight; meanwhile their Normal
    /// triggers are Blocked, and triggers stored, reset or resumed for them start Blocked.
    /// </summary>
    private readonly HashSet<JobKey> blockedJobs = new();
    /// <summary>
    /// Each firing's token source is linked to this one, so Shutdown cancels the token of every
    /// running job.
    /// </summary>
    private readonly CancellationTokenSource shutdownSource = new();
    private readonly TaskSchedulingThreadPool threadPool;
    private QuartzSchedulerThread? schedulerThread;

    public StdScheduler(string schedulerName, TaskSchedulingThreadPool threadPool)
    {
        SchedulerName = schedulerName;
        this.threadPool = threadPool;
        threadPool.Initialize();
    }

    public string SchedulerName { get; }

    public string SchedulerInstanceId => "NON_CLUSTERED";

    public bool IsStarted => schedulerThread is not null;

    /// <summary>
    /// True before the first Start, when there is no thread yet, and while the thread is paused,
    /// but never after shutdown.
    /// </summary>
    public bool InStandbyMode => !IsShutdown && schedulerThread is not { Paused: false };

    public bool IsShutdown { get; private set; }

    public void Start()
    {
        lock (storeLock)
        {
            if (IsShutdown)
            {
                throw new SchedulerException("The Scheduler cannot be restarted after Shutdown() has been called.");
            }
            // The thread is created once and reused, so Start after Standby only unpauses it;
            // RunningSince keeps the time of the first Start.
            schedulerThread ??= new QuartzSchedulerThread(this, threadPool);
            schedulerThread.Paused = false;
            RunningSince ??= DateTimeOffset.UtcNow;
        }
        Log.Info($"Scheduler {SchedulerName} started.");
        NotifySchedulerListeners(SchedulerStatus.Running);
    }

    public void Standby()
    {
        // Before the first Start there is no thread, so Standby does nothing and notifies no
        // listener.
        if (schedulerThread is not null)
        {
            schedulerThread.Paused = true;
            NotifySchedulerListeners(SchedulerStatus.Standby);
        }
    }

    public void Shutdown(bool waitForJobsToComplete = false)
    {
        lock (storeLock)
        {
            if (IsShutdown)
            {
                return;
            }
            // Set under the lock so a concurrent Start sees it and refuses, and a second Shutdown
            // returns at once; the teardown below runs outside the lock.
            IsShutdown = true;
        }
        Log.Info($"Scheduler {SchedulerName} shutting down.");
        schedulerThread?.Halt();
        shutdownSource.Cancel();
        threadPool.Shutdown(waitForJobsToComplete);
        SchedulerRepository.Instance.Remove(this);
        NotifySchedulerListeners(SchedulerStatus.Shutdown);
    }

    public DateTimeOffset ScheduleJob(IJobDetail jobDetail, ITrigger trigger)
    {
        lock (storeLock)
        {
            if (jobs.ContainsKey(jobDetail.Key))
            {
                throw new ObjectAlreadyExistsException($"Unable to store Job: '{jobDetail.Key}', because one already exists with this identification.");
            }
            // The cast means only AbstractTrigger implementations can be scheduled. The trigger is
            // rebound to this job, whatever JobKey it carried.
            var stored = (AbstractTrigger) trigger;
            stored.JobKey = jobDetail.Key;
            // The trigger is stored before the job, so when StoreTrigger throws (duplicate key, no
            // fire time, unknown calendar), the job is not stored either.
            var first = StoreTrigger(stored, jobDetail);
            jobs[jobDetail.Key] = jobDetail;
            return first;
        }
    }

    public DateTimeOffset ScheduleJob(ITrigger trigger)
    {
        lock (storeLock)
        {
            if (!jobs.TryGetValue(trigger.JobKey, out var jobDetail))
            {
                throw new JobPersistenceException($"The job ({trigger.JobKey}) referenced by the trigger does not exist.");
            }
            return StoreTrigger((AbstractTrigger) trigger, jobDetail);
        }
    }

    public void AddJob(IJobDetail jobDetail, bool replace)
    {
        lock (storeLock)
        {
            if (!replace && jobs.ContainsKey(jobDetail.Key))
            {
                throw new ObjectAlreadyExistsException($"Unable to store Job: '{jobDetail.Key}', because one already exists with this identification.");
            }
            // A non-durable job is accepted, whether new or a replacement, only while a stored
            // trigger already names its key; a durable job can wait for triggers.
            if (!jobDetail.Durable && !triggers.Values.Any(t => t.JobKey.Equals(jobDetail.Key)))
            {
                throw new SchedulerException("Jobs added with no trigger must be durable.");
            }
            jobs[jobDetail.Key] = jobDetail;
        }
    }

    public bool DeleteJob(JobKey jobKey)
    {
        lock (storeLock)
        {
            // Each trigger of the job is removed and reported as unscheduled before the job
            // itself; the result reflects only whether the job was stored.
            foreach (var trigger in TriggersOf(jobKey))
            {
                RemoveTrigger(trigger.Key);
                NotifySchedulerListeners(listener => listener.JobUnscheduled(trigger.Key));
            }
            return jobs.Remove(jobKey);
        }
    }

    public bool UnscheduleJob(TriggerKey triggerKey)
    {
        lock (storeLock)
        {
            if (!triggers.TryGetValue(triggerKey, out var trigger))
            {
                return false;
            }
            RemoveTrigger(triggerKey);
            // Unscheduling the last trigger of a non-durable job deletes that job too.
            RemoveOrphanedJob(trigger.JobKey);
            NotifySchedulerListeners(listener => listener.JobUnscheduled(triggerKey));
            return true;
        }
    }

    public DateTimeOffset? RescheduleJob(TriggerKey triggerKey, ITrigger newTrigger)
    {
        lock (storeLock)
        {
            if (!triggers.TryGetValue(triggerKey, out var old))
            {
                return null;
            }
            var replacement = (AbstractTrigger) newTrigger;
            replacement.JobKey = old.JobKey;
            // The old state is captured before removal so a refused replacement is restored
            // exactly, for example still Paused; an accepted replacement starts Normal or Blocked,
            // not in the old state.
            var state = triggerStates[triggerKey];
            RemoveTrigger(triggerKey);
            try
            {
                return StoreTrigger(replacement, jobs[old.JobKey]);
            }
            catch (SchedulerException)
            {
                // A replacement that is refused leaves the stored trigger in place.
                triggers[triggerKey] = old;
                triggerStates[triggerKey] = state;
                throw;
            }
        }
    }

    public void TriggerJob(JobKey jobKey, JobDataMap? data = null)
    {
        lock (storeLock)
        {
            if (!jobs.TryGetValue(jobKey, out var jobDetail))
            {
                throw new JobPersistenceException($"No job stored as {jobKey}.");
            }
            // Starts now, with a fresh key in group MANUAL_TRIGGER on each call, so two manual
            // firings of one job never collide on a trigger key.
            var trigger = new SimpleTriggerImpl(new TriggerKey("MT_" + Guid.NewGuid().ToString("N"), "MANUAL_TRIGGER"),
                jobKey, DateTimeOffset.UtcNow, TimeSpan.Zero, 0);
            if (data is not null)
            {
                trigger.JobDataMap = new JobDataMap(data);
            }
            StoreTrigger(trigger, jobDetail);
        }
    }

    /// <summary>
    /// Each selects its triggers first; SetStates then changes only the ones whose current state
    /// allows the change.
    /// </summary>
    public void PauseJob(JobKey jobKey) => SetStates(TriggersOf(jobKey), TriggerState.Paused);

    public void ResumeJob(JobKey jobKey) => SetStates(TriggersOf(jobKey), TriggerState.Normal);

    public void PauseTrigger(TriggerKey triggerKey) => SetStates(TriggerOrNone(triggerKey), TriggerState.Paused);

    public void ResumeTrigger(TriggerKey triggerKey) => SetStates(TriggerOrNone(triggerKey), TriggerState.Normal);

    public void PauseAll() => SetStates(AllTriggers(), TriggerState.Paused);

    public void ResumeAll() => SetStates(AllTriggers(), TriggerState.Normal);

    public bool CheckExists(JobKey jobKey)
    {
        lock (storeLock)
        {
            return jobs.ContainsKey(jobKey);
        }
    }

    public bool CheckExists(TriggerKey triggerKey)
    {
        lock (storeLock)
        {
            return triggers.ContainsKey(triggerKey);
        }
    }

    public IJobDetail? GetJobDetail(JobKey jobKey)
    {
        lock (storeLock)
        {
            return jobs.GetValueOrDefault(jobKey);
        }
    }

    public ITrigger? GetTrigger(TriggerKey triggerKey)
    {
        lock (storeLock)
        {
            return triggers.GetValueOrDefault(triggerKey);
        }
    }

    public IReadOnlyList<ITrigger> GetTriggersOfJob(JobKey jobKey) => TriggersOf(jobKey);

    public TriggerState GetTriggerState(TriggerKey triggerKey)
    {
        lock (storeLock)
        {
            // An unknown key reports None rather than throwing.
            return triggerStates.GetValueOrDefault(triggerKey, TriggerState.None);
        }
    }

    public IReadOnlyList<JobKey> GetJobKeys()
    {
        lock (storeLock)
        {
            return jobs.Keys.ToList();
        }
    }

    public IReadOnlyList<TriggerKey> GetTriggerKeys()
    {
        lock (storeLock)
        {
            return triggers.Keys.ToList();
        }
    }

    public void AddCalendar(string calName, ICalendar calendar, bool replace, bool updateTriggers)
    {
        lock (storeLock)
        {
            if (!replace && calendars.ContainsKey(calName))
            {
                throw new ObjectAlreadyExistsException($"Unable to store Calendar: '{calName}', because one already exists with this identification.");
            }
            calendars[calName] = calendar;
            // Only triggers that already use this calendar name move their next fire time past the
            // times the new calendar excludes; without updateTriggers they keep the fire times
            // they had.
            if (updateTriggers)
            {
                foreach (var trigger in triggers.Values.Where(t => t.CalendarName == calName))
                {
                    trigger.NextFireTimeUtc = trigger.SkipExcluded(trigger.NextFireTimeUtc, calendar);
                }
            }
        }
        schedulerThread?.SignalSchedulingChange();
    }

    public bool DeleteCalendar(string calName)
    {
        lock (storeLock)
        {
            // Deletion is refused while any trigger names the calendar, so CalendarOf cannot lose
            // a calendar this way; a name never stored returns false.
            if (triggers.Values.Any(t => t.CalendarName == calName))
            {
                throw new JobPersistenceException("Calendar cannot be removed if it is referenced by a trigger!");
            }
            return calendars.Remove(calName);
        }
    }

    public ICalendar? GetCalendar(string calName)
    {
        lock (storeLock)
        {
            return calendars.GetValueOrDefault(calName);
        }
    }

    public IReadOnlyList<string> GetCalendarNames()
    {
        lock (storeLock)
        {
            return calendars.Keys.ToList();
        }
    }

    /// <summary>
    /// The trigger due first, or when none is due by <paramref name="noLaterThan"/>, the time the next one is due
    /// (null with no trigger at all). A due trigger is moved to its next fire time and handed back with the
    /// context of its firing.
    /// </summary>
    internal (JobExecutionContextImpl? Firing, DateTimeOffset? NextFireTime) AcquireNextTrigger(DateTimeOffset noLaterThan)
    {
        lock (storeLock)
        {
            // Only Normal triggers with a next fire time are candidates, so Paused, Blocked and
            // Error ones wait. The earliest time wins, and on equal times the higher Priority. For
            // example, A due 10:00 with priority 5, B due 10:00 with priority 7 and C due 09:59
            // with priority 1 are picked in the order C, B, A.
            var next = triggers.Values
                .Where(t => t.NextFireTimeUtc.HasValue && triggerStates[t.Key] == TriggerState.Normal)
                .OrderBy(t => t.NextFireTimeUtc)
                .ThenByDescending(t => t.Priority)
                .FirstOrDefault();
            // When nothing is due by noLaterThan, the earliest candidate's time (null with no
            // candidate) tells the caller when to look next.
            if (next is null || next.NextFireTimeUtc > noLaterThan)
            {
                return (null, next?.NextFireTimeUtc);
            }

            var jobDetail = jobs[next.JobKey];
            var scheduledFireTime = next.NextFireTimeUtc;
            var now = DateTimeOffset.UtcNow;
            // A retry is not one of the trigger's own fire times, so only those are skipped for overlap.
            var skipped = next.OverlapPolicy == OverlapPolicy.Skip && next.RetryAttempt == 0
                && firings.Values.Any(firing => firing.Trigger.Key.Equals(next.Key));
            if (skipped)
            {
                NotifyTriggerListeners(next.Key, listener => listener.TriggerSkipped(next, this));
            }
            else if (scheduledFireTime < now - MisfireThreshold)
            {
                // A misfire is a fire time more than MisfireThreshold (60 s) in the past. A
                // trigger due 10:00:00 and acquired at 10:01:30 is 90 s late, so listeners hear
                // TriggerMisfired, yet it still fires below.
                NotifyTriggerListeners(next.Key, listener => listener.TriggerMisfired(next, this));
            }
            // The trigger moves to its next fire time, honouring its calendar. A trigger with no
            // time left is removed, and so is its job if that job is non-durable and now has no
            // triggers.
            next.Triggered(CalendarOf(next), now);
            if (!next.MayFireAgain)
            {
                RemoveTrigger(next.Key);
                RemoveOrphanedJob(next.JobKey);
            }
            // A skipped trigger has been advanced but does not fire; returning (null, now) asks
            // the caller to look again at once.
            if (skipped)
            {
                return (null, now);
            }
            // Linked to shutdownSource, so InterruptFireInstance and Shutdown both cancel the
            // job's token; RunJob disposes the source when the firing ends.
            var interruption = CancellationTokenSource.CreateLinkedTokenSource(shutdownSource.Token);
            var firing = new JobExecutionContextImpl(this, jobDetail, next, scheduledFireTime, interruption.Token)
            {
                Interruption = interruption,
                RetryAttempt = next.RetryAttempt
            };
            // Registered before returning, so QueryFireInstances and the Skip overlap check see
            // the firing as running until RunJob's finally removes it.
            firings[firing.FireInstanceId] = firing;
            if (jobDetail.ConcurrentExecutionDisallowed)
            {
                blockedJobs.Add(jobDetail.Key);
                // Only the job's Normal triggers become Blocked; Paused or Error ones keep their
                // state.
                SetStatesLocked(TriggersOf(jobDetail.Key), TriggerState.Normal, TriggerState.Blocked);
            }
            return (firing, null);
        }
    }

    /// <summary>
    /// Runs one firing on the calling pool thread, telling the listeners. A job that throws is logged; one whose
    /// class cannot be made puts its trigger in the error state.
    /// </summary>
    internal void RunJob(JobExecutionContextImpl context)
    {
        // The state moves from Acquired to Executing once the pool thread takes up the firing.
        context.State = FireInstanceState.Executing;
        try
        {
            IJob job;
            try
            {
                // Each firing gets a fresh job instance through the parameterless constructor. A
                // type without one, a constructor that throws, or a type that is not an IJob lands
                // in the catch below.
                job = (IJob) Activator.CreateInstance(context.JobDetail.JobType)!;
            }
            catch (Exception e)
            {
                Log.Error($"An error occurred instantiating job to be executed. job= '{context.JobDetail.Key}'", e);
                lock (storeLock)
                {
                    // Only this trigger goes to Error, from any state, and stays there until
                    // ResetTriggerFromErrorState. The finally block still cleans up after the
                    // return.
                    SetStatesLocked(TriggerOrNone(context.Trigger.Key), null, TriggerState.Error);
                }
                NotifyTriggerListeners(context.Trigger.Key,
                    listener => listener.TriggerComplete(context.Trigger, context, SchedulerInstruction.SetTriggerError));
                return;
            }

            NotifyTriggerListeners(context.Trigger.Key, listener => listener.TriggerFired(context.Trigger, context));
            // A vetoed firing skips the job, the JobWasExecuted and TriggerComplete notifications
            // and the JobsExecuted count; the finally block still removes and unblocks it.
            if (VetoedByListeners(context))
            {
                return;
            }
            NotifyJobListeners(context.JobDetail.Key, listener => listener.JobToBeExecuted(context));
            JobExecutionException? jobException = null;
            try
            {
                job.Execute(context);
            }
            catch (Exception e)
            {
                Log.Error($"Job {context.JobDetail.Key} threw an unhandled Exception: ", e);
                // Any exception is wrapped into a JobExecutionException for the listeners and is
                // not rethrown, so the pool thread goes on after a failing job.
                jobException = e as JobExecutionException ?? new JobExecutionException(e);
            }
            // Measured from FireTimeUtc, which was set when AcquireNextTrigger built the context,
            // so the run time includes any wait for a pool thread.
            context.JobRunTime = DateTimeOffset.UtcNow - context.FireTimeUtc;
            // The retry is decided before listeners hear JobWasExecuted, so the context already
            // shows whether one is scheduled.
            context.RetryScheduled = ScheduleRetry(context, jobException is not null);
            Interlocked.Increment(ref jobsExecuted);
            NotifyJobListeners(context.JobDetail.Key, listener => listener.JobWasExecuted(context, jobException));
            NotifyTriggerListeners(context.Trigger.Key,
                listener => listener.TriggerComplete(context.Trigger, context, SchedulerInstruction.NoInstruction));
        }
        finally
        {
            // Runs on every path. The firing leaves the in-flight set before its token source is
            // disposed, so a later InterruptFireInstance finds nothing. A non-concurrent job is
            // unblocked here.
            firings.TryRemove(context.FireInstanceId, out _);
            context.Interruption?.Dispose();
            if (context.JobDetail.ConcurrentExecutionDisallowed)
            {
                lock (storeLock)
                {
                    blockedJobs.Remove(context.JobDetail.Key);
                    // Only Blocked triggers are released; ones paused during the run stay Paused.
                    SetStatesLocked(TriggersOf(context.JobDetail.Key), TriggerState.Blocked, TriggerState.Normal);
                }
            }
            // Triggers may be eligible again, or a retry may be due, so the thread rechecks.
            schedulerThread?.SignalSchedulingChange();
        }
    }

    /// <summary>
    /// After a failed firing whose trigger's retry policy has attempts left, has the trigger fire as the next attempt
    /// once the policy's delay has passed, and says so; otherwise the trigger goes on with its own fire times at
    /// attempt 0. A trigger that had no fire time left is stored again for its retry; one unscheduled meanwhile is not.
    /// </summary>
    private bool ScheduleRetry(JobExecutionContextImpl context, bool failed)
    {
        var trigger = (AbstractTrigger) context.Trigger;
        lock (storeLock)
        {
            // No retry when the run succeeded, there is no policy, the attempts are used up, or
            // the trigger was unscheduled while running (it is gone from the store yet still has
            // fire times). With MaxAttempts 3, a failing firing at RetryAttempt 2 schedules
            // attempt 3; if attempt 3 fails, retries stop and RetryAttempt goes back to 0.
            if (!failed || trigger.RetryPolicy is not { } policy || context.RetryAttempt >= policy.MaxAttempts
                || (!triggers.ContainsKey(trigger.Key) && trigger.MayFireAgain))
            {
                trigger.RetryAttempt = 0;
                return false;
            }
            // A trigger with no fire time left was removed by AcquireNextTrigger, so it is stored
            // again as Normal, and its job too if that was dropped; a trigger still stored keeps
            // its state.
            if (triggers.TryAdd(trigger.Key, trigger))
            {
                triggerStates[trigger.Key] = TriggerState.Normal;
                jobs.TryAdd(trigger.JobKey, context.JobDetail);
            }
            trigger.RetryAttempt = context.RetryAttempt + 1;
            // The retry time overwrites NextFireTimeUtc. For example, if DelayBefore(1) is 30 s,
            // attempt 1 is due 30 s from now, in place of the fire time the trigger had moved to.
            trigger.NextFireTimeUtc = DateTimeOffset.UtcNow + policy.DelayBefore(trigger.RetryAttempt);
            return true;
        }
    }

    private DateTimeOffset StoreTrigger(AbstractTrigger trigger, IJobDetail jobDetail)
    {
        if (triggers.ContainsKey(trigger.Key))
        {
            throw new ObjectAlreadyExistsException($"Unable to store Trigger: '{trigger.Key}', because one already exists with this identification.");
        }
        // The first fire time is computed before anything is stored, so a trigger that would never
        // fire, or that names a missing calendar, leaves the store untouched.
        var first = trigger.ComputeFirstFireTimeUtc(CalendarOf(trigger))
            ?? throw new SchedulerException($"Based on configured schedule, the given trigger '{trigger.Key}' will never fire.");
        triggers[trigger.Key] = trigger;
        // A new trigger for a non-concurrent job that is running starts Blocked.
        triggerStates[trigger.Key] = blockedJobs.Contains(jobDetail.Key) ? TriggerState.Blocked : TriggerState.Normal;
        schedulerThread?.SignalSchedulingChange();
        NotifySchedulerListeners(listener => listener.JobScheduled(trigger));
        return first;
    }

    private ICalendar? CalendarOf(ITrigger trigger)
    {
        if (trigger.CalendarName is null)
        {
            return null;
        }
        // A trigger that names a calendar not stored throws here rather than firing without that
        // calendar.
        return calendars.GetValueOrDefault(trigger.CalendarName)
            ?? throw new JobPersistenceException($"Calendar not found: {trigger.CalendarName}");
    }

    private void RemoveTrigger(TriggerKey triggerKey)
    {
        triggers.Remove(triggerKey);
        triggerStates.Remove(triggerKey);
    }

    private void RemoveOrphanedJob(JobKey jobKey)
    {
        // Durable jobs stay; a non-durable job is removed once no trigger names it.
        if (jobs.TryGetValue(jobKey, out var jobDetail) && !jobDetail.Durable && TriggersOf(jobKey).Count == 0)
        {
            jobs.Remove(jobKey);
        }
    }

    private List<ITrigger> TriggersOf(JobKey jobKey)
    {
        lock (storeLock)
        {
            // The trigger list is copied under the lock, so callers can iterate it while the store
            // changes.
            return triggers.Values.Where(t => t.JobKey.Equals(jobKey)).ToList<ITrigger>();
        }
    }

    private List<ITrigger> TriggerOrNone(TriggerKey triggerKey)
    {
        lock (storeLock)
        {
            return triggers.TryGetValue(triggerKey, out var trigger) ? [trigger] : [];
        }
    }

    private List<ITrigger> AllTriggers()
    {
        lock (storeLock)
        {
            return triggers.Values.ToList<ITrigger>();
        }
    }

    /// <summary>
    /// Pauses the triggers, or resumes the paused ones; a resumed trigger of a running job that disallows
    /// concurrent execution stays blocked.
    /// </summary>
    private void SetStates(List<ITrigger> selected, TriggerState state)
    {
        lock (storeLock)
        {
            foreach (var trigger in selected)
            {
                var resumed = blockedJobs.Contains(trigger.JobKey) ? TriggerState.Blocked : TriggerState.Normal;
                // Pausing touches only Normal or Blocked triggers, so Error stays Error. Resuming
                // touches only Paused triggers and drops their kept PauseInfo. A trigger resumed
                // while its non-concurrent job runs goes back to Blocked until RunJob's finally
                // releases it.
                if (state == TriggerState.Paused && triggerStates[trigger.Key] is TriggerState.Normal or TriggerState.Blocked)
                {
                    triggerStates[trigger.Key] = TriggerState.Paused;
                    NotifySchedulerListeners(listener => listener.TriggerPaused(trigger.Key));
                }
                else if (state == TriggerState.Normal && triggerStates[trigger.Key] == TriggerState.Paused)
                {
                    triggerStates[trigger.Key] = resumed;
                    triggerPauses.TryRemove(trigger.Key, out _);
                    NotifySchedulerListeners(listener => listener.TriggerResumed(trigger.Key));
                }
            }
        }
        schedulerThread?.SignalSchedulingChange();
    }

    /// <summary>
    /// Moves the triggers that are in state <paramref name="from"/> (any, when null) to <paramref name="to"/>.
    /// </summary>
    private void SetStatesLocked(List<ITrigger> selected, TriggerState? from, TriggerState to)
    {
        foreach (var trigger in selected)
        {
            // A trigger removed since it was selected has no state entry and is skipped.
            if (triggerStates.TryGetValue(trigger.Key, out var state) && (from is null || state == from))
            {
                triggerStates[trigger.Key] = to;
            }
        }
    }
}
