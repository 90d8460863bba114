namespace Quartz.Dashboard.Services;

/// <summary>
/// Adds a calendar under Name, or replaces it when Replace is set.
/// </summary>
public sealed record AddCalendarRequest(string Name, ICalendar Calendar, bool Replace, bool UpdateTriggers);
