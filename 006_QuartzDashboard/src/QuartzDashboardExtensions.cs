using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Quartz.Dashboard.Components;
using Quartz.Dashboard.Services;
using Quartz.Extensibility;
using Quartz.Impl;

namespace Quartz.Dashboard;

/// <summary>
/// Adds the dashboard to an ASP.NET Core app: <see cref="AddQuartzDashboard"/> registers what its
/// pages use, <see cref="MapQuartzDashboard"/> serves its pages under "/quartz".
/// </summary>
public static class QuartzDashboardExtensions
{
    /// <summary>
    /// Registers the dashboard's services over the schedulers of this process, and interactive server
    /// rendering.
    /// </summary>
    public static IServiceCollection AddQuartzDashboard(this IServiceCollection services, Action<QuartzDashboardOptions>? configure = null)
    {
        services.AddRazorComponents().AddInteractiveServerComponents();
        services.AddOptions<QuartzDashboardOptions>();
        if (configure is not null)
        {
            services.Configure(configure);
        }

        services.TryAddSingleton<IQuartzApiClient, InProcessQuartzApiClient>();
        services.TryAddSingleton<DashboardActionLog>();
        services.TryAddSingleton<SchedulerAuthorization>();
        services.TryAddScoped<SchedulerState>();
        services.TryAddScoped<ToastService>();
        services.AddOptions<ExecutionHistoryOptions>();
        services.TryAddSingleton<IExecutionHistoryStore, InMemoryExecutionHistoryStore>();
        services.TryAddSingleton<ISchedulerEventSource, InProcessSchedulerEventSource>();
        return services;
    }

    /// <summary>
    /// Serves the dashboard's pages, its static files and the interactive server endpoints.
    /// </summary>
    public static WebApplication MapQuartzDashboard(this WebApplication app)
    {
        app.UseAntiforgery();
        app.MapStaticAssets();
        app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
        // Addresses below "/quartz" that no page claims still get the dashboard, which shows its
        // not-found page inside the layout.
        app.MapGet(DashboardLink.PathPrefix + "/{**path}", () => new RazorComponentResult<App>());
        // The schedulers already running record their history from now on; one made later does once the
        // dashboard has found it.
        foreach (var scheduler in SchedulerRepository.Instance.LookupAll().OfType<StdScheduler>())
        {
            scheduler.RecordExecutionHistory(app.Services);
        }
        return app;
    }
}
