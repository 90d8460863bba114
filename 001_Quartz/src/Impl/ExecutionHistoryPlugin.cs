/*
 * Records each vetoed firing, completed execution, misfire and overlap skip of every job and
 * trigger in a scheduler as a history entry in an IExecutionHistoryStore taken from the service
 * provider. The options and logger are resolved together once into RecordingParts, and the store
 * once into ResolvedStore, both cached through LazyInitializer so that concurrent listener
 * callbacks share one resolution. Initialize resolves the store early and exposes the Store method
 * through a StdScheduler's resources. Each recording callback writes nothing when recording is
 * disabled or no store is registered, and ignores an ObjectDisposedException from a disposed
 * store.
 */
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Quartz.Diagnostics;
using Quartz.Extensibility;

namespace Quartz.Impl;

// Records execution and misfire history for a scheduler by listening to all of its jobs
// and triggers, and publishes the history store into the scheduler's resources.
internal sealed class ExecutionHistoryPlugin : ISchedulerPlugin, IJobListener, ITriggerListener
{
    internal const string PluginName = "quartzExecutionHistory";
    private readonly IServiceProvider serviceProvider;
    private readonly TimeProvider timeProvider;
    /// <summary>
    /// Cached options and logger: null until Parts is first read, then set once through
    /// LazyInitializer.
    /// </summary>
    private RecordingParts? parts;
    /// <summary>
    /// Wraps the store so that "no store registered" is cached too; LazyInitializer treats a null
    /// field as not yet initialized, so an unwrapped null would be resolved again on every call.
    /// </summary>
    private ResolvedStore? store;

    public ExecutionHistoryPlugin(IServiceProvider serviceProvider, TimeProvider timeProvider)
    {
        this.serviceProvider = serviceProvider;
        // A null clock falls back to the system clock, so the timestamps on entries are real UTC
        // times.
        this.timeProvider = timeProvider ?? TimeProvider.System;
    }

    public string Name { get; private set; } = PluginName;

    public ValueTask Initialize(string pluginName, IScheduler scheduler, CancellationToken cancellationToken = default)
    {
        // The name given in the scheduler configuration replaces the default PluginName.
        Name = pluginName;
        // Resolved now and held while the scheduler lives.
        Store();

        if (scheduler is StdScheduler concrete)
        {
            // Passes the Store method rather than its result, so every lookup through the
            // resources goes through the same enable check and cached resolution.
            concrete.scheduler.resources.ExecutionHistory = Store;
        }

        // Matching all jobs and all triggers means no firing is left out of the history.
        scheduler.ListenerManager.AddJobListener(this, Quartz.Matchers.AllJobs());
        scheduler.ListenerManager.AddTriggerListener(this, Quartz.Matchers.AllTriggers());
        return ValueTask.CompletedTask;
    }

    public ValueTask Start(CancellationToken cancellationToken = default)
    {
        return ValueTask.CompletedTask;
    }

    public ValueTask JobToBeExecuted(IJobExecutionContext context, CancellationToken cancellationToken = default)
    {
        return ValueTask.CompletedTask;
    }

    public ValueTask JobExecutionVetoed(IJobExecutionContext context, CancellationToken cancellationToken = default)
    {
        try
        {
            IExecutionHistoryStore? history = Store();
            if (history is null)
            {
                return ValueTask.CompletedTask;
            }

            // A veto is stored as a misfire entry, stamped with the current UTC time from the
            // clock.
            MisfireHistoryEntry entry = ExecutionHistoryEntries.Vetoed(context, timeProvider.GetUtcNow());
            if (context is JobExecutionContextImpl internalContext)
            {
                // Only the internal context type can carry the recorded entry, so a custom context
                // gets the store write but no attached entry.
                internalContext.RecordedMisfire = entry;
            }
            return history.AddMisfire(entry, cancellationToken);
        }
        catch (ObjectDisposedException)
        {
            // The store was disposed while the scheduler is still running.
            return ValueTask.CompletedTask;
        }
    }

    public ValueTask JobWasExecuted(IJobExecutionContext context, JobExecutionException? jobException, CancellationToken cancellationToken = default)
    {
        try
        {
            // One options snapshot decides both whether recording is enabled and how the input is
            // capped, so the two decisions cannot disagree.
            ExecutionHistoryOptions? bounds = Bounds();
            IExecutionHistoryStore? history = Store(bounds);
            if (history is null)
            {
                return ValueTask.CompletedTask;
            }

            (string? input, bool inputTooLarge) = RecordedInput(context, bounds);
            ExecutionHistoryEntry entry = ExecutionHistoryEntries.Execution(context, jobException, Logger, NewEntryId(), input, inputTooLarge);
            if (context is JobExecutionContextImpl internalContext)
            {
                internalContext.RecordedExecution = entry;
            }
            // Stores that track trigger status are also told whether this was the trigger's last
            // firing; for a one-shot trigger after its only run, MayFireAgain is false, so true is
            // passed.
            return history is ITriggerStatusHistoryStore current
                ? current.AddExecution(entry, !context.Trigger.MayFireAgain, cancellationToken)
                : history.AddExecution(entry, cancellationToken);
        }
        catch (ObjectDisposedException)
        {
            return ValueTask.CompletedTask;
        }
    }

    public ValueTask TriggerFired(ITrigger trigger, IJobExecutionContext context, CancellationToken cancellationToken = default)
    {
        return ValueTask.CompletedTask;
    }

    public ValueTask<bool> VetoJobExecution(ITrigger trigger, IJobExecutionContext context, CancellationToken cancellationToken = default)
    {
        return new ValueTask<bool>(false);
    }

    public ValueTask TriggerMisfired(ITrigger trigger, IScheduler scheduler, CancellationToken cancellationToken = default)
    {
        try
        {
            IExecutionHistoryStore? history = Store();
            if (history is null)
            {
                return ValueTask.CompletedTask;
            }

            // Records when the misfire was noticed alongside the trigger's next fire time.
            MisfireHistoryEntry entry = new MisfireHistoryEntry(scheduler.SchedulerName, scheduler.SchedulerInstanceId, trigger.Key.Group, trigger.Key.Name, trigger.JobKey, timeProvider.GetUtcNow(), trigger.NextFireTimeUtc);
            return history.AddMisfire(entry, cancellationToken);
        }
        catch (ObjectDisposedException)
        {
            return ValueTask.CompletedTask;
        }
    }

    public ValueTask TriggerSkipped(ITrigger trigger, IScheduler scheduler, CancellationToken cancellationToken = default)
    {
        try
        {
            IExecutionHistoryStore? history = Store();
            if (history is null)
            {
                return ValueTask.CompletedTask;
            }

            MisfireHistoryEntry entry = new MisfireHistoryEntry(scheduler.SchedulerName, scheduler.SchedulerInstanceId, trigger.Key.Group, trigger.Key.Name, trigger.JobKey, timeProvider.GetUtcNow(), trigger.NextFireTimeUtc)
            {
                Reason = MisfireReason.Overlap,
            };
            return history.AddMisfire(entry, cancellationToken);
        }
        catch (ObjectDisposedException)
        {
            return ValueTask.CompletedTask;
        }
    }

    public ValueTask TriggerComplete(ITrigger trigger, IJobExecutionContext context, SchedulerInstruction triggerInstructionCode, CancellationToken cancellationToken = default)
    {
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens.
    /// </summary>
    internal static string NewEntryId() => Guid.NewGuid().ToString("N");

    /// <summary>
    /// The input to record for a firing and whether it was over the limit. The second value
    /// is not derivable from the first, because a job that never set the entry is the
    /// ordinary case and says nothing.
    /// </summary>
    internal static (string? Input, bool InputTooLarge) RecordedInput(IJobExecutionContext context, ExecutionHistoryOptions? bounds)
    {
        // Input is recorded only when RecordInput is set and the merged map holds a string under
        // the key; null options, a missing key or a non-string value all give (null, false), so
        // nothing is flagged.
        if (bounds is { RecordInput: true } && context.MergedJobDataMap.TryGetValue("QRTZ_JOB_INPUT", out object? value) && value is string input)
        {
            // With MaxInputBytes 4, "abcd" is 4 UTF-8 bytes and is kept; "ééé" is 6 bytes, so it
            // becomes (null, true).
            return Fits(input, bounds.MaxInputBytes) ? (input, false) : (null, true);
        }
        return (null, false);
    }

    /// <summary>
    /// Applies the input cap to an entry: an input over the limit is dropped and flagged.
    /// </summary>
    internal static ExecutionHistoryEntry WithinInputCap(ExecutionHistoryEntry entry, int maxInputBytes)
    {
        string? input = entry.Input;
        // A null input passes through unchanged; an input over the cap yields a copy made with
        // "with", and the original entry is left untouched.
        return input is null || Fits(input, maxInputBytes) ? entry : entry with { Input = null, InputTooLarge = true };
    }

    /// <summary>
    /// Counts UTF-8 bytes rather than characters, and a size equal to the limit still fits.
    /// </summary>
    private static bool Fits(string input, int maxInputBytes) => Encoding.UTF8.GetByteCount(input) <= maxInputBytes;

    private ILogger Logger
    {
        get
        {
            return Parts.Logger;
        }
    }

    /// <summary>
    /// Resolved the first time it is needed rather than when the plugin is built.
    /// </summary>
    private RecordingParts Parts
    {
        get
        {
            // The volatile read skips EnsureInitialized once the value is set; under a race
            // ResolveParts may run more than once, but only one result is kept.
            return
                Volatile.Read(in parts) ??
                LazyInitializer.EnsureInitialized(ref parts, ResolveParts);
        }
    }

    private RecordingParts ResolveParts()
    {
        // Both services are optional. Without options, Bounds stays null, which leaves recording
        // enabled and input recording off.
        IOptions<ExecutionHistoryOptions>?      bounds = serviceProvider.GetService<IOptions<ExecutionHistoryOptions>>();
        ILoggerFactory?                         loggerFactory = serviceProvider.GetService<ILoggerFactory>();
        // Without a logger factory in the container, the logger comes from LogProvider instead.
        ILogger<ExecutionHistoryPlugin>? logger = loggerFactory?.CreateLogger<ExecutionHistoryPlugin>()
                                                                      ?? LogProvider.CreateLogger<ExecutionHistoryPlugin>();
        return new RecordingParts(bounds, logger);
    }

    /// <summary>
    /// The history store, resolved once on first use; null when recording is disabled.
    /// </summary>
    private IExecutionHistoryStore? Store()
    {
        return Store(Bounds());
    }

    private IExecutionHistoryStore? Store(ExecutionHistoryOptions? bounds)
    {
        // A MaxEntriesPerScheduler of zero or less disables recording before anything is resolved;
        // null options do not disable it.
        if (bounds is { MaxEntriesPerScheduler: <= 0 })
        {
            return null;
        }

        // Value is null when the container has no store, and that result stays cached.
        return (
            Volatile.Read(in store) ??
            LazyInitializer.EnsureInitialized(ref store, ResolveStore)
        ).Value;
    }

    private ResolvedStore ResolveStore()
    {
        return new ResolvedStore(HistoryStore());
    }

    private ExecutionHistoryOptions? Bounds()
    {
        return Parts.Bounds?.Value;
    }

    private IExecutionHistoryStore? HistoryStore()
    {
        try
        {
            // An InvalidOperationException becomes a configuration error only when a scope can
            // resolve the store; otherwise the filter is false and the original exception
            // propagates.
            return serviceProvider.GetService<IExecutionHistoryStore>();
        }
        catch (InvalidOperationException exception) when (ResolvesOnlyInAScope())
        {
            Throw.SchedulerConfigException("IExecutionHistoryStore, or a service it depends on, is registered as a scoped service, and this container validates scopes, so it will not resolve the store outside one. The execution history is recorded outside any scope, by one recorder per scheduler that holds the store for the scheduler's lifetime. Register the history store and what it depends on as singletons.", exception);
            return null;
        }
    }

    private bool ResolvesOnlyInAScope()
    {
        try
        {
            // A short-lived scope probes whether the store resolves inside a scope.
            IServiceScope scope = serviceProvider.CreateScope();
            try
            {
                return scope.ServiceProvider.GetService<IExecutionHistoryStore>() is not null;
            }
            finally
            {
                // Asynchronous disposal is preferred so that scoped services implementing only
                // IAsyncDisposable are disposed too; it blocks until disposal finishes.
                if (scope is IAsyncDisposable asyncScope)
                {
                    asyncScope.DisposeAsync().AsTask().GetAwaiter().GetResult();
                }
                else
                {
                    scope.Dispose();
                }
            }
        }
        catch (InvalidOperationException)
        {
            // If resolving inside a scope also fails, the error is not about scope validation, so
            // the filter lets the original exception through.
            return false;
        }
    }

    /// <summary>
    /// Options and logger are held together so that a single lazy initialization publishes both.
    /// </summary>
    private sealed record RecordingParts(IOptions<ExecutionHistoryOptions>? Bounds, ILogger Logger);

    /// <summary>
    /// Holds a store that may be null, so that a missing registration is remembered.
    /// </summary>
    private sealed record ResolvedStore(IExecutionHistoryStore? Value);
}
