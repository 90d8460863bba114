namespace Quartz.Dashboard.Services;

/// <summary>
/// Why and by whom a pause was asked for; stored with the pause as its <see cref="PauseInfo"/>.
/// </summary>
public sealed partial record PauseDetails(string? Reason, string? RequestedBy);
