namespace Quartz;

/// <summary>
/// Excludes times from the fire times of the triggers that name it.
/// </summary>
public interface ICalendar
{
    string? Description { get; set; }

    /// <summary>
    /// A calendar whose exclusions apply as well.
    /// </summary>
    ICalendar? CalendarBase { get; set; }

    bool IsTimeIncluded(DateTimeOffset timeUtc);

    DateTimeOffset GetNextIncludedTimeUtc(DateTimeOffset timeUtc);

    ICalendar Clone();
}
