namespace Quartz;

/// <summary>
/// Why, by whom and when something was paused.
/// </summary>
public sealed record PauseInfo(string? Reason, string? RequestedBy, DateTimeOffset PausedAtUtc);
