namespace Quartz.Impl;

/// <summary>
/// A scheduler that knows which triggers the process declared at startup.
/// </summary>
internal interface IStartupDeclarationsScheduler
{
    ValueTask<bool?> IsDeclaredAtStartup(TriggerKey triggerKey, CancellationToken cancellationToken = default);
}
