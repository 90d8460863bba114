using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Quartz.Core;
using Quartz.Impl.AdoJobStore.Common;
using Quartz.Impl.Calendar;
using Quartz.Impl.Matchers;
using Quartz.Impl.Triggers;
using Quartz.Logging;
using Quartz.Simpl;
using Quartz.Spi;
using Quartz.Util;

namespace Quartz.Impl.AdoJobStore
{
    /// <summary>
    /// Contains base functionality for ADO.NET-based JobStore implementations.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class contains prototype methods, mostly related to transaction and
    /// lock management, that traditional (non-clustered) JDBC opperated
    /// JobStores may use as necessary.
    /// </para>
    /// </remarks>
    /// <see cref="StdAdoProviders.SqlServerDelegate" />
    /// <see cref="ISemaphore" />
    /// <see cref="ITypeLoadHelper" />
    public abstract partial class JobStoreSupport : AdoConstants, IJobStore, INextVersionJobStore
    {
        /// <summary>
        /// Fire the given triggers as one DB transaction. When the fire of a trigger fails, the batch is
        /// fired again without it; the results of all triggers are returned in their original order.
        /// </summary>
        protected virtual async Task<IReadOnlyCollection<TriggerFiredResult>> ExecuteFireValidationInTransaction(
            IReadOnlyCollection<IOperableTrigger> triggers,
            CancellationToken cancellationToken = default)
        {
            // The outer call takes no lock: each attempt below takes the trigger lock itself, and an
            // outer lock, held under another requestor or bound to the outer transaction, would
            // keep that attempt waiting forever.
            return await ExecuteInNonManagedTXLock<IReadOnlyCollection<TriggerFiredResult>>(null!, async (conn) =>
            {
                var attempt = triggers as IReadOnlyList<IOperableTrigger> ?? triggers.ToList();
                TriggerFiredResult[]? lastEffectiveResult = null;
                List<int>? toFireIndexes = null;
                List<KeyValuePair<TriggerKey, int>>? fireFaults = null;
                List<TriggerFiredResult> firedResult;
                while (true)
                {
                    try
                    {
                        // The inner call opens its own lock and transaction for each attempt, so a
                        // failing trigger rolls back only that attempt, not the outer call. The
                        // validator runs only if the commit throws, and treats the batch as
                        // applied only when no result carries an error and the database holds
                        // each fired trigger's new next fire time.
                        firedResult = await ExecuteInNonManagedTXLock(LockTriggerAccess, conn =>
                            FireBatch(conn, attempt, cancellationToken), async (conn, res) =>
                            {
                                var errors = res.Where(x => x is { Error: not null }).ToList();
                                if (errors.Count > 0)
                                {
                                    foreach (var trigger in errors)
                                    {
                                        Log.ErrorFormat("Caught exception: " + trigger.Error!.Message, trigger.Error);
                                    }

                                    return false;
                                }
                                foreach (var trigger in attempt)
                                {
                                    var status = await Delegate.SelectTriggerStatus(conn, trigger.Key, cancellationToken).ConfigureAwait(false);
                                    if (status?.NextFireTimeUtc != trigger.GetNextFireTimeUtc())
                                    {
                                        return false;
                                    }
                                }
                                return true;
                            },
                            cancellationToken: cancellationToken).ConfigureAwait(false);

                        break;
                    }
                    catch (TriggerFireFailedException tffe)
                    {
                        var ex = tffe.InnerException;
                        if (ex is JobPersistenceException)
                        {
                            Log.ErrorFormat("Caught job persistence exception: " + ex.Message, ex);
                        }
                        else
                        {
                            Log.ErrorFormat("Caught exception: " + ex.Message, ex);
                        }

                        // we don't want to fail the whole batch in cases of fire only fail, but remove the failed trigger from the bast and fire rest
                        lastEffectiveResult ??= new TriggerFiredResult[triggers.Count];
                        // Created only on the first failure; while no trigger has failed,
                        // lastEffectiveResult stays null and firedResult is returned as is.
                        toFireIndexes ??= Enumerable.Range(0, triggers.Count).ToList();
                        // tffe.Index is a position in the current, already reduced attempt, so it
                        // is mapped back through toFireIndexes to the position in the original
                        // batch. Removing the entry keeps both lists aligned for the next failure.
                        lastEffectiveResult[toFireIndexes[tffe.Index]] = new TriggerFiredResult(ex);
                        toFireIndexes.RemoveAt(tffe.Index);

                        // record the fire failure and, when the configured threshold is reached,
                        // remember the trigger so it gets parked
                        if (MaxConsecutiveFireFailures > 0)
                        {
                            // The attempt lookup must happen before the attempt list is rebuilt
                            // below, since tffe.Index refers to the current attempt.
                            var reached = fireFailures.RecordFailure(tffe.TriggerKey, attempt[tffe.Index].GetPreviousFireTimeUtc());
                            // Parking is deferred until the final results are built; the list
                            // holds each trigger key with the failure count it reached.
                            if (reached >= MaxConsecutiveFireFailures)
                            {
                                (fireFaults ??= new List<KeyValuePair<TriggerKey, int>>()).Add(
                                    new KeyValuePair<TriggerKey, int>(tffe.TriggerKey, reached));
                            }
                        }

                        var newAttempt = new List<IOperableTrigger>(capacity: attempt.Count - 1);
                        for (var j = 0; j < attempt.Count; j++)
                        {
                            if (j != tffe.Index)
                            {
                                newAttempt.Add(attempt[j]);
                            }
                        }
                        attempt = newAttempt;

                        Log.Warn(string.Format(
                            "Fire of trigger {0} failed; the batch of {1} trigger(s) is rolled back and fired again without it, {2} trigger(s) left",
                            tffe.TriggerKey, triggers.Count, newAttempt.Count));

                        // Each pass removes one trigger, so the loop ends after at most as many
                        // retries as there are triggers.
                        if (newAttempt.Count > 0)
                        {
                            // retry the rest of the batch, the failed trigger is not fired again
                            continue;
                        }

                        // Every trigger failed, so nothing was fired; every result slot is already
                        // filled from lastEffectiveResult.
                        firedResult = new List<TriggerFiredResult>();
                        break;
                    }
                }

                // Runs on the triggers that were actually fired in the last attempt, not on the
                // whole input batch.
                ForgetFireFailures(attempt, firedResult);

                if (lastEffectiveResult is null)
                {
                    return firedResult;
                }

                // there was a failure so we later step on this batch
                // let's unroll move of indexes
                var result = new List<TriggerFiredResult>(lastEffectiveResult.Length);
                var i = 0;
                foreach (var r in lastEffectiveResult)
                {
                    // Results are rebuilt in input order: a slot already filled holds a fire
                    // failure, and each empty slot takes the next entry of firedResult, which is
                    // in the order of the triggers still fired. E.g. with 4 triggers where index 1
                    // failed, slots 0, 2 and 3 take firedResult[0], [1] and [2].
                    result.Add(r ?? firedResult[i++]);
                }

                if (fireFaults is not null)
                {
                    // Runs only after the results are built. fireFaults is only set after a
                    // failure, which means lastEffectiveResult is not null here.
                    await ParkFailingTriggers(fireFaults, cancellationToken).ConfigureAwait(false);
                }

                return result;
            }, null, cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        // Execute an operation validating the result on a transaction. Retry the execute
        // operation on transient failures.
        
        protected virtual async Task<T> ExecuteInNonManagedTXLock<T>(
            string lockName,
            Func<ConnectionAndTransactionHolder, Task<T>> txCallback,
            Func<ConnectionAndTransactionHolder, T, Task<bool>>? txValidator,
            Guid? requestorId = null,
            CancellationToken cancellationToken = default)
        {
            await EnsureOptionalColumnsProbed(cancellationToken).ConfigureAwait(false);

            if (requestorId == null)
            {
                // Prefers the caller id from the ambient context, so nested calls on the same flow
                // share one lock requestor. Only when there is none is a new id generated.
                requestorId = Context.CallerId.Value;
                if (requestorId == null)
                {
                    requestorId = Guid.NewGuid();
                }
            }

            var inApplicationOwnedTransaction = InApplicationOwnedTransaction;
            // Inside a transaction owned by the application, a retry cannot start a fresh
            // transaction, so only one attempt is made. Otherwise, for example, 3 retries give 4
            // attempts.
            var maxAttempts = (inApplicationOwnedTransaction ? 0 : MaxTransientRetries) + 1;

            for (var attempt = 1; attempt <= maxAttempts; attempt++)
            {
                var lockHeld = false;
                ConnectionAndTransactionHolder? connection = null;

                try
                {
                    try
                    {
                        if (lockName != null)
                        {
                            // If we aren't using db locks, then delay getting DB connection
                            // until after acquiring the lock since it isn't needed.
                            if (LockHandler.RequiresConnection)
                            {
                                // With a connection-bound lock, the connection must exist before
                                // the lock is taken. Otherwise a null connection is passed and the
                                // connection is opened after the lock is held.
                                connection = GetNonManagedTXConnection();
                            }

                            lockHeld = await LockHandler.ObtainLock(requestorId.Value, connection!, lockName, cancellationToken).ConfigureAwait(false);
                        }

                        if (connection == null)
                        {
                            connection = GetNonManagedTXConnection();
                        }

                        var result = await txCallback(connection).ConfigureAwait(false);

                        try
                        {
                            CommitConnection(connection, false);
                        }
                        catch (JobPersistenceException ex)
                        {
                            // A failed commit is rolled back first. The validator then runs in a
                            // new locked transaction to check whether the work was applied after
                            // all.
                            RollbackConnection(connection, ex);

                            // if we can't even validate errors, then just throw.
                            if (txValidator == null)
                            {
                                throw;
                            }

                            // otherwise check whether the transaction was applied after all
                            if (!await RetryExecuteInNonManagedTXLock(lockName, async txConnection =>
                                await txValidator(txConnection, result).ConfigureAwait(false), requestorId, cancellationToken).ConfigureAwait(false))
                            {
                                throw;
                            }
                        }

                        var sigTime = connection.SignalSchedulingChangeOnTxCompletion;
                        // Inside a transaction owned by the application, the signal waits for that
                        // commit. The same applies to a locked operation when not every operation
                        // is locked, even without a signal time.
                        if (inApplicationOwnedTransaction && (sigTime != null || lockName != null && !LockAllOperations))
                        {
                            SignalSchedulingChangeOnApplicationCommit(connection, sigTime);
                        }
                        else if (sigTime != null)
                        {
                            SignalSchedulingChangeImmediately(sigTime);
                        }

                        // Runs only after a successful commit or a validated commit failure, never
                        // on rollback.
                        connection.RunAfterCommit();

                        return result;
                    }
                    catch (JobPersistenceException ex)
                    {
                        RollbackConnection(connection!, ex);
                        // On the last attempt, or when the fault is not transient, the original
                        // exception is rethrown unchanged.
                        if (attempt < maxAttempts && IsTransient(ex))
                        {
                            Log.WarnException($"Transient exception on attempt {attempt} of {maxAttempts} in ExecuteInNonManagedTXLock, will retry after {TransientRetryInterval}", ex);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (Exception ex)
                    {
                        RollbackConnection(connection!, ex);

                        // Any other exception is wrapped and is never retried.
                        throw new JobPersistenceException("Unexpected runtime exception: " + ex.Message, ex);
                    }
                }
                finally
                {
                    try
                    {
                        // The lock is released, and the connection cleaned up, on every attempt
                        // whether it succeeded or failed, before any retry delay. The nested
                        // finally ensures cleanup still runs if the release throws.
                        await ReleaseLock(requestorId.Value, lockName, lockHeld, cancellationToken).ConfigureAwait(false);
                    }
                    finally
                    {
                        CleanupConnection(connection);
                    }
                }

                // Reached only after a transient fault that will be retried; success returns and
                // every other path throws.
                await Task.Delay(TransientRetryInterval, cancellationToken).ConfigureAwait(false);
            }
            
            throw new InvalidOperationException("ExecuteInNonManagedTXLock retry loop exited unexpectedly");
        }
    }
}
