namespace Quartz.Dashboard.Services;

/// <summary>
/// Turning times into and out of the selected time zone, for the inputs that take wall-clock times.
/// </summary>
public partial class SchedulerState
{
    public DateTimeOffset ConvertToSelectedTimeZone(DateTimeOffset value)
        => TimeZoneInfo.ConvertTime(value, TimeZoneInfo.FindSystemTimeZoneById(SelectedTimeZoneId));

    /// <summary>
    /// The instant a wall-clock time in the selected zone names. A time the zone skips or repeats is
    /// read with the zone's standard offset.
    /// </summary>
    public DateTimeOffset FromSelectedTimeZone(DateTime localWallTime)
    {
        var local = DateTime.SpecifyKind(localWallTime, DateTimeKind.Unspecified);
        return new DateTimeOffset(local, TimeZoneInfo.FindSystemTimeZoneById(SelectedTimeZoneId).GetUtcOffset(local));
    }
}
