/*
 * Streams a live feed of one in-process scheduler's activity. Subscribe finds the scheduler by
 * name, attaches one EventListener as job, trigger and scheduler listener, and yields whatever
 * that listener writes into its channel. Each scheduler callback becomes a SchedulerEvent stamped
 * with the current UTC time and the scheduler's instance id. The callback writes the event without
 * waiting, so the scheduler is not held up by a slow reader. When enumeration ends, the listener
 * is taken off all three lists again.
 */
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Quartz.Extensibility;
using Quartz.HttpApiContract;
using Quartz.Impl;

namespace Quartz.Dashboard.Services;

/// <summary>
/// <see cref="ISchedulerEventSource"/> over the schedulers of this process: a subscription listens to the
/// scheduler's jobs, triggers and state until it is cancelled.
/// </summary>
public class InProcessSchedulerEventSource : ISchedulerEventSource
{
    /// <summary>
    /// Because this is an async iterator, the lookup and the listener registration run on the first
    /// MoveNextAsync, not when Subscribe is called. An unknown name therefore throws at the first
    /// step of await foreach.
    /// </summary>
    public async IAsyncEnumerable<SchedulerEvent> Subscribe(string schedulerName, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var scheduler = SchedulerRepository.Instance.Lookup(schedulerName)
            ?? throw new SchedulerException($"No scheduler named '{schedulerName}' runs in this process.");
        // Each subscription gets its own listener, and with it its own channel and its own unique
        // name.
        var listener = new EventListener(scheduler.SchedulerInstanceId);
        scheduler.ListenerManager.AddJobListener(listener, Matchers.AllJobs());
        scheduler.ListenerManager.AddTriggerListener(listener, Matchers.AllTriggers());
        scheduler.ListenerManager.AddSchedulerListener(listener);
        try
        {
            // Nothing here completes the channel's writer. The loop ends only when the token is
            // cancelled, in which case ReadAllAsync throws OperationCanceledException, or when the
            // consumer stops enumerating; either way the finally block runs.
            await foreach (var schedulerEvent in listener.Events.Reader.ReadAllAsync(cancellationToken))
            {
                yield return schedulerEvent;
            }
        }
        finally
        {
            // Job and trigger listeners are removed by name, which is why Name carries a fresh
            // Guid: two subscriptions to the same scheduler do not remove each other's listener.
            scheduler.ListenerManager.RemoveJobListener(listener.Name);
            scheduler.ListenerManager.RemoveTriggerListener(listener.Name);
            scheduler.ListenerManager.RemoveSchedulerListener(listener);
        }
    }

    /// <summary>
    /// Turns what the scheduler tells its listeners into events.
    /// </summary>
    private sealed class EventListener(string schedulerInstanceId) : IJobListener, ITriggerListener, ISchedulerListener
    {
        /// <summary>
        /// The channel is unbounded, so TryWrite in Raise succeeds without waiting, and events pile
        /// up here if the reader falls behind.
        /// </summary>
        public Channel<SchedulerEvent> Events { get; } = Channel.CreateUnbounded<SchedulerEvent>();

        public string Name { get; } = "dashboard-live-" + Guid.NewGuid().ToString("N");

        public ValueTask JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default)
            => Raise(Of(SchedulerEventKind.JobToBeExecuted, context));

        /// <summary>
        /// A vetoed run is reported as a JobWasExecuted event with Vetoed set, not as a kind of its
        /// own.
        /// </summary>
        public ValueTask JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default)
            => Raise(Of(SchedulerEventKind.JobWasExecuted, context) with { Vetoed = true });

        /// <summary>
        /// A job whose token was cancelled while it ran was interrupted.
        /// </summary>
        public ValueTask JobWasExecuted(IJobExecutionContext context, JobExecutionException? jobException, CancellationToken cancellationToken = default)
        {
            // An interrupted run sends two events in this order: JobInterrupted, then the usual
            // JobWasExecuted with run time and exception message. Raise completes synchronously,
            // so ignoring its first result loses nothing.
            if (context.CancellationToken.IsCancellationRequested)
            {
                Raise(Of(SchedulerEventKind.JobInterrupted, context));
            }
            return Raise(Of(SchedulerEventKind.JobWasExecuted, context) with
            {
                RunTime = context.JobRunTime,
                ExceptionMessage = jobException?.Message
            });
        }

        public ValueTask TriggerFired(ITrigger trigger, IJobExecutionContext context, CancellationToken cancellationToken = default)
            => Raise(Of(SchedulerEventKind.TriggerFired, context));

        /// <summary>
        /// Always lets the job run; this listener only watches.
        /// </summary>
        public ValueTask<bool> VetoJobExecution(ITrigger trigger, IJobExecutionContext context, CancellationToken cancellationToken = default)
            => ValueTask.FromResult(false);

        public ValueTask TriggerMisfired(ITrigger trigger, IScheduler scheduler, CancellationToken cancellationToken = default)
            => Raise(Of(SchedulerEventKind.TriggerMisfired, trigger));

        public ValueTask TriggerSkipped(ITrigger trigger, IScheduler scheduler, CancellationToken cancellationToken = default)
            => Raise(Of(SchedulerEventKind.TriggerMisfired, trigger));

        /// <summary>
        /// Only a firing that leaves its trigger in error is news; the others end with JobWasExecuted.
        /// </summary>
        public ValueTask TriggerComplete(ITrigger trigger, IJobExecutionContext context, SchedulerInstruction triggerInstructionCode, CancellationToken cancellationToken = default)
            => triggerInstructionCode == SchedulerInstruction.SetTriggerError
                ? Raise(Of(SchedulerEventKind.TriggerComplete, context))
                : ValueTask.CompletedTask;

        public ValueTask SchedulerStateChanged(SchedulerStatus status, CancellationToken cancellationToken = default)
            => Raise(new SchedulerEvent(SchedulerEventKind.SchedulerStateChanged, DateTimeOffset.UtcNow, schedulerInstanceId) { Status = status });

        public ValueTask JobScheduled(ITrigger trigger, CancellationToken cancellationToken = default)
            => Raise(Of(SchedulerEventKind.JobScheduled, trigger));

        public ValueTask JobUnscheduled(TriggerKey triggerKey, CancellationToken cancellationToken = default)
            => Raise(Of(SchedulerEventKind.JobUnscheduled, triggerKey));

        public ValueTask TriggerPaused(TriggerKey triggerKey, CancellationToken cancellationToken = default)
            => Raise(Of(SchedulerEventKind.TriggerPaused, triggerKey));

        public ValueTask TriggerResumed(TriggerKey triggerKey, CancellationToken cancellationToken = default)
            => Raise(Of(SchedulerEventKind.TriggerResumed, triggerKey));

        /// <summary>
        /// Adds the fire instance id, so a run's TriggerFired, JobToBeExecuted and JobWasExecuted
        /// events can be matched up.
        /// </summary>
        private SchedulerEvent Of(SchedulerEventKind kind, IJobExecutionContext context)
            => Of(kind, context.Trigger) with { FireInstanceId = context.FireInstanceId };

        private SchedulerEvent Of(SchedulerEventKind kind, ITrigger trigger)
            => new(kind, DateTimeOffset.UtcNow, schedulerInstanceId)
            {
                JobKey = new KeyDto(trigger.JobKey.Group, trigger.JobKey.Name),
                TriggerKey = new KeyDto(trigger.Key.Group, trigger.Key.Name)
            };

        /// <summary>
        /// Only the trigger key is known here, so these events leave JobKey unset.
        /// </summary>
        private SchedulerEvent Of(SchedulerEventKind kind, TriggerKey triggerKey)
            => new(kind, DateTimeOffset.UtcNow, schedulerInstanceId) { TriggerKey = new KeyDto(triggerKey.Group, triggerKey.Name) };

        private ValueTask Raise(SchedulerEvent schedulerEvent)
        {
            Events.Writer.TryWrite(schedulerEvent);
            return ValueTask.CompletedTask;
        }
    }
}
