namespace Quartz.Impl;

/// <summary>
/// The state a trigger's continuation wiring reduces to for the purpose of
/// rejecting a loop.
/// </summary>
/// <param name="Held">
/// Whether the trigger is held.
/// </param>
/// <param name="WaitsFor">
/// The trigger this one waits for, if any.
/// </param>
internal readonly record struct ContinuationLink(bool Held, TriggerKey? WaitsFor)
{
    /// <summary>
    /// Default has Held false and WaitsFor null, so the link waits for nothing.
    /// </summary>
    public static ContinuationLink NotHeld => default;
}
