namespace Quartz;

/// <summary>
/// A page of the triggers a scheduler holds, ordered by group and name. Each filter left null matches
/// every trigger; Take 0 asks for the total only.
/// </summary>
public sealed record TriggerQuery
{
    /// <summary>Part of the group, in any case.</summary>
    public string? GroupContains { get; init; }

    /// <summary>Part of the name, in any case.</summary>
    public string? NameContains { get; init; }

    /// <summary>Only the triggers of this job.</summary>
    public JobKey? Job { get; init; }

    public string? CalendarName { get; init; }

    public TriggerState? State { get; init; }

    /// <summary>Only triggers due to fire before this time.</summary>
    public DateTimeOffset? NextFireTimeBefore { get; init; }

    public int Skip { get; init; }

    public int Take { get; init; }
}

/// <summary>
/// One trigger of a <see cref="TriggerQuery"/> page, with its state when the page was read.
/// </summary>
public sealed record TriggerHeader(TriggerKey Key, JobKey JobKey, TriggerState State);
