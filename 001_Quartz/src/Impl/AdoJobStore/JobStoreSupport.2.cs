/*
 * Resumes paused triggers in the ADO.NET job store and applies a trigger's misfire handling while
 * counting consecutive failures of that handling. ResumeTrigger reads the trigger's stored status
 * and fire time. When the scheduler is running it lets UpdateMisfiredTrigger deal with a past-due
 * fire time, and otherwise it moves the row out of its paused state. UpdateTriggerToNextFire calls
 * the trigger's own misfire update. On failure it counts the streak through the shared
 * fireFailures tracker and, once MaxConsecutiveFireFailures is reached, stores the error state.
 * Changes to that tracker are registered with conn.AfterCommit rather than made at once.
 * RecoveryMarkers recognises triggers that replay a recovered job.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Quartz.Impl.AdoJobStore.Common;
using Quartz.Impl.Matchers;
using Quartz.Logging;
using Quartz.Simpl;
using Quartz.Spi;
using Quartz.Util;

namespace Quartz.Impl.AdoJobStore
{
    /// <summary>
    /// Contains base functionality for ADO.NET-based <see cref="Quartz.IScheduler" /> <see cref="Spi.IJobStore" /> implementations.
    /// </summary>
    public abstract partial class JobStoreSupport : AdoConstants, IJobStore, INextVersionJobStore
    {
        public virtual async Task ResumeTrigger(ConnectionAndTransactionHolder conn, TriggerKey triggerKey, CancellationToken cancellationToken = default)
        {
            try
            {
                var ts = await Delegate.SelectTriggerStatus(conn, triggerKey, cancellationToken).ConfigureAwait(false);

                // A missing trigger, or one without a real next fire time, has nothing to resume,
                // so the method returns without changing anything.
                if (ts == null || !ts.NextFireTimeUtc.HasValue || ts.NextFireTimeUtc.Value == DateTimeOffset.MinValue)
                {
                    return;
                }

                // The paused flavour is read before any update so that the matching paused state
                // can be passed below as the state the row is expected to leave.
                bool blocked = "PAUSED_BLOCKED".Equals(ts.Status);

                // The target is the waiting state unless CheckBlockedState picks a blocked one for
                // this job.
                string? newState = await CheckBlockedState(conn, ts.JobKey, StateWaiting, cancellationToken).ConfigureAwait(false);
                var misfired = false;
                // For example, with a next fire at 10:00 and the current time 10:05 while running,
                // the misfire path runs first.
                if (schedulerRunning && ts.NextFireTimeUtc.Value < SystemTime.UtcNow())
                {
                    misfired = await UpdateMisfiredTrigger(conn, triggerKey, newState!, true, cancellationToken).ConfigureAwait(false);
                }

                // When the misfire path reports that it handled the trigger, the plain
                // paused-to-new-state update is skipped.
                if (!misfired)
                {
                    if (blocked)
                    {
                        await Delegate.UpdateTriggerStateFromOtherState(conn, triggerKey, newState!, StatePausedBlocked, cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        await Delegate.UpdateTriggerStateFromOtherState(conn, triggerKey, newState!, StatePaused, cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is wrapped with the trigger key so callers see a
                // JobPersistenceException.
                throw new JobPersistenceException("Couldn't resume trigger '" + triggerKey + "': " + e.Message, e);
            }
        }

        /// <summary>
        /// Applies a trigger's misfire handling and tracks consecutive failures of it.
        /// </summary>
        /// <param name="trig">The trigger.</param>
        /// <param name="cal">The calendar.</param>
        /// <param name="conn">The DB connection.</param>
        /// <param name="cancellationToken">The cancellation instruction.</param>
        /// <returns><c>null</c> when the misfire handling was applied; otherwise what happened,
        /// see <see cref="MisfireOutcome" />.</returns>
        private async Task<MisfireOutcome?> UpdateTriggerToNextFire(
            IOperableTrigger trig,
            ICalendar? cal,
            ConnectionAndTransactionHolder conn,
            CancellationToken cancellationToken = default)
        {
            TriggerKey triggerKey = trig.Key;
            // Taken before UpdateAfterMisfire mutates the trigger, so the failure count refers to
            // the missed fire itself.
            DateTimeOffset? previousFireTime = trig.GetPreviousFireTimeUtc();
            try
            {
                trig.UpdateAfterMisfire(cal);
                // A success ends any streak, but the tracker is only touched when it holds entries
                // and this connection decides its own outcome.
                if (!fireFailures.IsEmpty && DecidesOwnOutcome(conn))
                {
                    conn.AfterCommit(() => ClearFireFailures(triggerKey));
                }

                return null;
            }
            catch (Exception e)
            {
                Log.ErrorException(string.Format("Misfire handling of trigger {0} failed; the trigger is left as it was, to be handled again, and the rest goes on without it", triggerKey), e);
            }

            // Counting is off when the limit is zero or negative, or when the outcome is decided
            // elsewhere.
            if (MaxConsecutiveFireFailures <= 0 || !DecidesOwnOutcome(conn))
            {
                return MisfireOutcome.Failed;
            }

            DateTimeOffset now = SystemTime.UtcNow();
            int? failCount = fireFailures.MisfireFailuresWithOneMore(triggerKey, previousFireTime, now, MisfireThreshold);
            // Without a count nothing is recorded and the failure is simply reported.
            if (!failCount.HasValue)
            {
                return MisfireOutcome.Failed;
            }

            // With a limit of 3, a count of 2 records one more failure after commit, while a count
            // of 3 parks the trigger below.
            if (failCount.Value < MaxConsecutiveFireFailures)
            {
                conn.AfterCommit(() => RecordFireFailure(triggerKey));
                return MisfireOutcome.Failed;
            }

            // The failure streak has reached the limit: the trigger is parked in the error state.
            int parkedAfter = failCount.Value;
            await Delegate.UpdateTriggerState(conn, triggerKey, StateError, cancellationToken).ConfigureAwait(false);
            conn.AfterCommit(() => RecordError(triggerKey));
            conn.AfterCommit(() => PersistTriggerMisfireRetryState(triggerKey, previousFireTime, parkedAfter, now));
            return MisfireOutcome.StoredError;
        }

        /// <summary>
        /// StoredError tells the caller that the row was already set to the error state.
        /// </summary>
        private enum MisfireOutcome
        {
            Applied,
            Failed,
            StoredError
        }

        private enum ReapplyOutcome
        {
            Replace,
            ReplaceKeepingPause,
            KeepRow,
            RowMoved
        }
    }

    internal static class RecoveryMarkers
    {
        // Returns true if the trigger belongs to the recovery group and its job data carries
        // the original trigger's name.
        internal static bool ReplaysARecovery(TriggerKey firedTriggerKey, JobDataMap jobDataMap)
        {
            // Both conditions are required: the recovery group name alone is not enough without
            // the original trigger name in the job data.
            return firedTriggerKey.Group == "RECOVERING_JOBS"
                   && jobDataMap.ContainsKey(SchedulerConstants.FailedJobOriginalTriggerName);
        }
    }
}
