namespace Quartz.Dashboard.Services;

/// <summary>
/// One job or trigger group and whether it is paused.
/// </summary>
public sealed record GroupDto(string Name, bool Paused);
