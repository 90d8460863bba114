namespace Quartz.Core;

/// <summary>
/// Listener which pauses a trigger once its job has exhausted
/// its retries.
/// </summary>
internal sealed class RetriesExhaustedPauseListener : ITriggerListener
{
    /// <summary>
    /// A separate constant from ListenerName; Name does not use it.
    /// </summary>
    internal const string Requester = "quartz:retries-exhausted";

    /// <summary>
    /// The listener's name.
    /// </summary>
    internal const string ListenerName = "Quartz.PauseTriggerWhenRetriesExhausted";

    /// <inheritdoc />
    public string Name => ListenerName;
}
