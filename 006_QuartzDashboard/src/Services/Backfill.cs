namespace Quartz.Dashboard.Services;

/// <summary>
/// How a backfill fires its slots: at most <see cref="MaxSlots"/> of them, each started
/// <see cref="Spacing"/> after the one before (all now when zero).
/// </summary>
public sealed record BackfillOptions
{
    public int MaxSlots { get; init; } = 1000;
    public TimeSpan Spacing { get; init; }
}

/// <summary>
/// What a backfill did: the slots the range holds, the firings it scheduled, and the slots that
/// already had a backfill firing scheduled.
/// </summary>
public sealed record BackfillResult(long SlotsFound, int Scheduled, int AlreadyScheduled);
