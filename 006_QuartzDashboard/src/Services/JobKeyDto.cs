namespace Quartz.Dashboard.Services;

/// <summary>
/// Job key as the pages pass it around.
/// </summary>
public sealed record JobKeyDto(string Group, string Name);
