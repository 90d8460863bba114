using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Quartz.Configuration;

/// <summary>
/// Links a scheduler's own service container to the application's, registered in the scheduler's container.
/// </summary>
internal sealed class ApplicationLink
{
    public ApplicationLink(IServiceProvider application)
    {
        Application = application;
    }

    public IServiceProvider Application { get; }

    /// <summary>
    /// Whether the open generic type is one of the options services.
    /// </summary>
    public static bool IsOptionsService(Type openGeneric) =>
        openGeneric == typeof(IOptions<>) || openGeneric == typeof(IOptionsSnapshot<>) || openGeneric == typeof(IOptionsMonitor<>);

    /// <summary>
    /// The options as the application configures them, else as the scheduler's own container does.
    /// </summary>
    public object? Options(IServiceProvider own, Type serviceType) =>
        Application.GetService(serviceType) ?? own.GetService(serviceType);
}
