using Microsoft.Extensions.DependencyInjection;

namespace Quartz.Configuration;

#pragma warning disable PUB0001

/// <summary>
/// Resolves services from a scheduler's own service container first and falls
/// back to the application's <see cref="ApplicationLink" /> service provider.
///
/// This lets quartz jobs get hold of application services (e.g. a DbContext)
/// regardless of how the scheduler container was built.
/// </summary>
internal sealed class ApplicationFallbackServiceProvider : IKeyedServiceProvider
{
    private readonly IServiceProvider own;
    private readonly ApplicationLink link;

    private ApplicationFallbackServiceProvider(IServiceProvider own, ApplicationLink link)
    {
        this.own = own;
        this.link = link;
    }

    /// <summary>
    /// Returns a provider which resolves services from the own container first
    /// and then from the application container, if one is linked.
    /// </summary>
    public static IServiceProvider For(IServiceProvider provider)
    {
        var link = provider.GetService<ApplicationLink>();
        // Without a linked application there is nothing to fall back to, so the provider is
        // returned unwrapped.
        if (link is null)
        {
            return provider;
        }

        IServiceProvider fallback = new ApplicationFallbackServiceProvider(provider, link);
        return fallback;
    }

    public object? GetService(Type serviceType)
    {
        // Only closed generic types are checked here; open definitions fall through to the normal
        // lookup.
        if (serviceType.IsConstructedGenericType && ApplicationLink.IsOptionsService(serviceType.GetGenericTypeDefinition()))
        {
            // must read from the application, so that a configure callback
            // registered on the application container is honored
            return link.Options(own, serviceType);
        }

        // The own container wins; the application is consulted only when the own container returns
        // null.
        return own.GetService(serviceType) ?? link.Application.GetService(serviceType);
    }

    public object? GetKeyedService(Type serviceType, object? serviceKey) =>
        Keyed(own, serviceType, serviceKey) ?? Keyed(link.Application, serviceType, serviceKey);

    /// <summary>
    /// Throws only after both containers have failed to resolve the key.
    /// </summary>
    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException(
            $"No service for type '{serviceType}' with key '{serviceKey}' has been registered, either in the " +
            "scheduler's own container or in the application's.");

    /// <summary>
    /// A provider that does not implement IKeyedServiceProvider is treated as having no keyed
    /// services.
    /// </summary>
    private static object? Keyed(IServiceProvider provider, Type serviceType, object? serviceKey) =>
        (provider as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
}
