/*
 * Wraps another service provider so that requests for ILoggerFactory get
 * LogProviderLoggerFactory.Instance, and requests for the provider itself or its "is service"
 * interfaces get the wrapper. Everything else, including every keyed lookup, goes to the inner
 * provider. IsService reports the same intercepted types before asking the inner container.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz.Diagnostics;

namespace Quartz.Configuration;

#pragma warning disable PUB0001

/// <summary>
/// Service provider which makes <see cref="LogProviderLoggerFactory.Instance" />
/// available even when the application container has no such service, so that
/// a scheduler's own component services can use <see cref="ILogger{TCategoryName}" />
/// with the process-wide log provider.
/// </summary>
internal sealed class AmbientLoggerFactoryProvider : IKeyedServiceProvider, IServiceProviderIsKeyedService, IServiceProviderIsService
{
    private readonly IServiceProvider inner;

    public AmbientLoggerFactoryProvider(IServiceProvider inner)
    {
        this.inner = inner;
    }

    public object? GetService(Type serviceType)
    {
        if (serviceType == typeof(ILoggerFactory))
        {
            return LogProviderLoggerFactory.Instance;
        }
        // Returning this instead of forwarding means consumers that resolve IServiceProvider stay
        // inside the wrapper, so their own ILoggerFactory lookups still get the override.
        if (serviceType == typeof(IServiceProvider) ||
            serviceType == typeof(IServiceProviderIsService) ||
            serviceType == typeof(IServiceProviderIsKeyedService))
        {
            return this;
        }

        return inner.GetService(serviceType);
    }

    public object? GetKeyedService(Type serviceType, object? serviceKey) =>
        inner.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        inner.GetRequiredKeyedService(serviceType, serviceKey);

    /// <summary>
    /// The comparison with true makes a container without IServiceProviderIsService answer false
    /// instead of null.
    /// </summary>
    public bool IsService(Type serviceType) =>
        serviceType == typeof(ILoggerFactory) ||
        serviceType == typeof(IServiceProvider) ||
        serviceType == typeof(IServiceProviderIsService) ||
        serviceType == typeof(IServiceProviderIsKeyedService) ||
        inner.GetService<IServiceProviderIsService>()?.IsService(serviceType) == true;

    /// <summary>
    /// Keyed lookups are not intercepted, so a keyed ILoggerFactory comes only from the inner
    /// provider.
    /// </summary>
    public bool IsKeyedService(Type serviceType, object? serviceKey) =>
        inner.GetService<IServiceProviderIsKeyedService>()?.IsKeyedService(serviceType, serviceKey) == true;
}
