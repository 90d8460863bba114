using Microsoft.Extensions.DependencyInjection;
using Quartz.HttpApiContract;

namespace Quartz.Extensibility;

/// <summary>
/// Streams a scheduler's events as they happen.
/// </summary>
public interface ISchedulerEventSource
{
    /// <summary>
    /// The scheduler's events from now on, until <paramref name="cancellationToken"/> is cancelled.
    /// </summary>
    IAsyncEnumerable<SchedulerEvent> Subscribe(string schedulerName, CancellationToken cancellationToken);
}

/// <summary>
/// Finds the event source an application registered.
/// </summary>
public static class SchedulerEventSources
{
    /// <summary>
    /// The registered source; null when the application registers none.
    /// </summary>
    public static ISchedulerEventSource? For(IServiceProvider services, string schedulerName)
        => services.GetService<ISchedulerEventSource>();
}
