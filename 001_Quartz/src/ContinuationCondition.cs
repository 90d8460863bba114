namespace Quartz;

/// <summary>
/// When a trigger that continues after another one fires: after any run of it, or only after a
/// successful or a failed one.
/// </summary>
public enum ContinuationCondition
{
    Always,
    OnSuccess,
    OnFailure
}
