namespace Quartz.Dashboard.Services;

/// <summary>
/// Trigger key as the pages pass it around; equal when group and name are.
/// </summary>
public sealed record TriggerKeyDto(string Group, string Name);
