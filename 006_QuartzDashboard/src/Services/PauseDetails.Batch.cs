namespace Quartz.Dashboard.Services;

public sealed partial record PauseDetails
{
    /// <summary>
    /// True when no reason was given, so a pause without details says as much.
    /// </summary>
    public static bool SaysNothing(PauseDetails details) => string.IsNullOrWhiteSpace(details.Reason);
}
