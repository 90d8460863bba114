namespace Quartz.Dashboard.Services;

/// <summary>
/// The trigger to put in the place of a stored one.
/// </summary>
public sealed record RescheduleRequest(ITrigger NewTrigger);
