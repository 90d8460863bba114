namespace Quartz;

/// <summary>
/// What a trigger does when a fire time comes while its previous firing still runs.
/// </summary>
public enum OverlapPolicy
{
    /// <summary>The firing runs alongside the one still running.</summary>
    Allow,

    /// <summary>The firing is skipped, counted as a misfire for overlap.</summary>
    Skip
}
