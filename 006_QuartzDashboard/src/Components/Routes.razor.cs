/*
 * Picks the page to render by turning the current URI into a path relative to the dashboard and
 * matching it against the dashboard route table. A match renders that page inside DashboardLayout
 * and moves focus to its h1. No match renders a not-found message with a link back to the
 * dashboard home. The match is recomputed on every location change, and the handler is removed on
 * dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Options;
using Quartz.Dashboard.Components.Layout;

namespace Quartz.Dashboard.Components;

/// <summary>
/// Top-level routing component for the dashboard. Matches the request path against the
/// dashboard's own route table (see <see cref="DashboardRouteTable"/>), then renders the matched page
/// with the dashboard layout. Falls back to a simple NotFound message when no route matches.
/// </summary>
public class Routes : ComponentBase, IDisposable
{
    [Inject]
    private IOptions<QuartzDashboardOptions> Options { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Null means the URI is outside the dashboard or matched no route; both cases show the
    /// not-found view.
    /// </summary>
    private RouteData? _routeData;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_routeData is not null)
        {
            builder.OpenComponent<RouteView>(0);
            builder.AddComponentParameter(1, nameof(RouteView.RouteData), _routeData);
            builder.AddComponentParameter(2, nameof(RouteView.DefaultLayout), typeof(DashboardLayout));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n    ");
            builder.OpenComponent<FocusOnNavigate>(4);
            builder.AddComponentParameter(5, nameof(FocusOnNavigate.RouteData), _routeData);
            builder.AddComponentParameter(6, nameof(FocusOnNavigate.Selector), "h1");
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<LayoutView>(7);
        builder.AddComponentParameter(8, nameof(LayoutView.Layout), typeof(DashboardLayout));
        builder.AddComponentParameter(9, nameof(LayoutView.ChildContent), (RenderFragment)RenderNotFound);
        builder.CloseComponent();
    }

    private void RenderNotFound(RenderTreeBuilder content)
    {
        content.OpenElement(10, "div");
        content.AddAttribute(11, "class", "qz-page");
        content.AddMarkupContent(12, "<h1>Not Found</h1>\r\n            ");
        content.AddMarkupContent(13, "<p class=\"qz-muted\">The requested page was not found.</p>\r\n            ");
        content.OpenElement(14, "a");
        content.AddAttribute(15, "href", DashboardLink.To(Options.Value, ""));
        content.AddAttribute(16, "class", "qz-button");
        content.AddContent(17, "Return to Dashboard");
        content.CloseElement();
        content.CloseElement();
    }

    protected override void OnInitialized()
    {
        Navigation.LocationChanged += OnLocationChanged;
        // Computes the route for the initial URI before the first render.
        UpdateRouteData(Navigation.Uri);
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        UpdateRouteData(e.Location);
        // LocationChanged can be raised off the renderer's context, so the re-render is marshalled
        // through InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    private void UpdateRouteData(string uri)
    {
        // A null relative path skips route matching entirely.
        var relativePath = DashboardLink.ToDashboardRelativePath(uri, Navigation.BaseUri, Options.Value);
        _routeData = relativePath is null ? null : DashboardRouteTable.Match(relativePath, Options.Value);
    }

    public void Dispose()
    {
        Navigation.LocationChanged -= OnLocationChanged;
    }
}
