namespace Quartz;

/// <summary>
/// Adds to a scheduler what it does not do by itself, for as long as the scheduler lives.
/// </summary>
public interface ISchedulerPlugin
{
    /// <summary>
    /// Attaches the plugin to the scheduler, under the given name.
    /// </summary>
    ValueTask Initialize(string pluginName, IScheduler scheduler, CancellationToken cancellationToken = default);

    ValueTask Start(CancellationToken cancellationToken = default);
}
