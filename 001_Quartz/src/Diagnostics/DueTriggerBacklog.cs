using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Quartz.Diagnostics;

using Quartz.Impl.AdoJobStore;

/// <summary>
/// The scheduler's newest look at how many triggers are due and how long the
/// oldest has been waiting.
/// </summary>
/// <remarks>
/// The wait is measured to the moment the snapshot was taken. A snapshot older
/// than the configured maximum age is not read.
/// </remarks>
internal sealed class DueTriggerBacklog
{
    /// <summary>
    /// Each publish replaces the whole snapshot, so a reader gets either the previous list or the
    /// new one, never a mix.
    /// </summary>
    private volatile Snapshot? current;
    // A group gone entirely is reported empty rather than missing, or its gauge
    // would hold its last value forever.
    private readonly HashSet<string?> groupsSeen = [null];

    private readonly TimeProvider timeProvider;
    private readonly TimeSpan maxAge;

    public DueTriggerBacklog(string schedulerName, string schedulerId, TimeProvider timeProvider, TimeSpan maxAge)
    {
        SchedulerName = schedulerName;
        SchedulerId = schedulerId;
        this.timeProvider = timeProvider;
        this.maxAge = maxAge;
    }

    public string SchedulerName { get; }

    public string SchedulerId { get; }

    internal void Publish(DateTimeOffset takenAt, List<DueTriggers> rows)
    {
        var counts = new List<DueTriggerCount>(Math.Max(rows.Count, groupsSeen.Count));
        var seen = new HashSet<string?>();
        foreach (var row in rows)
        {
            groupsSeen.Add(row.ExecutionGroup);
            seen.Add(row.ExecutionGroup);
            // A due time after takenAt yields zero, not a negative wait; taken at 10:00:05 with
            // the oldest due at 10:00:00 gives 5 seconds.
            var age = Math.Max(0d, (takenAt - row.EarliestDueUtc).TotalSeconds);
            counts.Add(new DueTriggerCount(row.ExecutionGroup, row.Count, age));
        }

        // Groups seen earlier but absent now report zero count and zero age; the null group is
        // always among them.
        foreach (var group in groupsSeen)
        {
            if (!seen.Contains(group))
            {
                counts.Add(new DueTriggerCount(group, 0, 0d));
            }
        }

        current = new Snapshot(takenAt, counts);
    }

    internal bool TryRead([NotNullWhen(true)] out List<DueTriggerCount>? counts)
    {
        // Read once, so the age check and the returned counts belong to one snapshot; a snapshot
        // exactly maxAge old is still read.
        var snapshot = current;
        if (snapshot is null || timeProvider.GetUtcNow() - snapshot.TakenAt > maxAge)
        {
            counts = null;
            return false;
        }

        counts = snapshot.Counts;
        return true;
    }

    private sealed record Snapshot(DateTimeOffset TakenAt, List<DueTriggerCount> Counts);
}

/// <summary>
/// How many triggers are due in one execution group and how long the oldest of
/// them has been waiting.
/// </summary>
[StructLayout(LayoutKind.Auto)]
internal readonly record struct DueTriggerCount(
    string? ExecutionGroup,
    long Count,
    double AgeSeconds);
