namespace Quartz.Dashboard;

public static partial class DisplayValueHelper
{
    /// <summary>
    /// When a continuing trigger is released: "always", "on success" or "on failure".
    /// </summary>
    public static string FormatContinuationCondition(ContinuationCondition condition) => condition switch
    {
        ContinuationCondition.OnSuccess => "on success",
        ContinuationCondition.OnFailure => "on failure",
        _ => "always"
    };
}
