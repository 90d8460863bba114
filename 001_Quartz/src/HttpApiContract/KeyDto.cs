namespace Quartz.HttpApiContract;

/// <summary>
/// Shared wire type for a <see cref="JobKey"/> or <see cref="TriggerKey"/>.
/// </summary>
public record KeyDto(string Group, string Name);
