/*
 * Renders the dashboard sidebar: a brand block, then a nav list of section headings and links
 * whose hrefs DashboardLink builds from the options and a sub-route. The active link comes from
 * _currentRelativePath, the browser URI reduced to a dashboard-relative leaf path. That path is
 * set once in OnInitialized and again on every LocationChanged event, which also re-renders the
 * menu. NavClass compares each link's route with it, and Dispose removes the handler that
 * OnInitialized subscribed.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Options;
using Quartz.Dashboard;

namespace Quartz.Dashboard.Components.Layout;

/// <summary>
/// Subscribes to NavigationManager.LocationChanged while alive, so it must be disposed to release
/// that handler.
/// </summary>
public class NavMenu : ComponentBase, IDisposable
{
    private const string BrandMarkup =
        "<div class=\"qz-sidebar-brand\">" +
        "<svg class=\"qz-sidebar-brand-logo\" viewBox=\"0 0 28 28\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\" aria-hidden=\"true\">" +
        "<circle cx=\"14\" cy=\"14\" r=\"13\" stroke=\"currentColor\" stroke-width=\"2\"></circle>" +
        "<circle cx=\"14\" cy=\"14\" r=\"3\" fill=\"currentColor\"></circle>" +
        "<line x1=\"14\" y1=\"3\" x2=\"14\" y2=\"8\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"></line>" +
        "<line x1=\"14\" y1=\"20\" x2=\"14\" y2=\"25\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"></line>" +
        "<line x1=\"3\" y1=\"14\" x2=\"8\" y2=\"14\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"></line>" +
        "<line x1=\"20\" y1=\"14\" x2=\"25\" y2=\"14\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\"></line>" +
        "</svg>" +
        "<span class=\"qz-sidebar-brand-text\">Quartz.NET</span>" +
        "</div>";

    /// <summary>
    /// Every nav icon is IconStart, its own shapes, then IconEnd. All icons therefore share an
    /// 18x18 viewBox and a stroke drawn in currentColor, so they take the link's text color.
    /// </summary>
    private const string IconStart =
        "<svg class=\"qz-nav-icon\" viewBox=\"0 0 18 18\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">";
    private const string IconEnd = "</svg>";

    private const string DashboardIcon = IconStart +
        "<rect x=\"1\" y=\"1\" width=\"7\" height=\"7\" rx=\"1\"></rect>" +
        "<rect x=\"10\" y=\"1\" width=\"7\" height=\"7\" rx=\"1\"></rect>" +
        "<rect x=\"1\" y=\"10\" width=\"7\" height=\"7\" rx=\"1\"></rect>" +
        "<rect x=\"10\" y=\"10\" width=\"7\" height=\"7\" rx=\"1\"></rect>" + IconEnd;

    private const string JobsIcon = IconStart +
        "<rect x=\"2\" y=\"2\" width=\"14\" height=\"14\" rx=\"2\"></rect>" +
        "<line x1=\"6\" y1=\"6\" x2=\"12\" y2=\"6\"></line>" +
        "<line x1=\"6\" y1=\"9\" x2=\"12\" y2=\"9\"></line>" +
        "<line x1=\"6\" y1=\"12\" x2=\"9\" y2=\"12\"></line>" + IconEnd;

    private const string TriggersIcon = IconStart +
        "<circle cx=\"9\" cy=\"9\" r=\"7\"></circle>" +
        "<polyline points=\"9,5 9,9 12,11\"></polyline>" + IconEnd;

    private const string CalendarsIcon = IconStart +
        "<rect x=\"2\" y=\"3\" width=\"14\" height=\"13\" rx=\"2\"></rect>" +
        "<line x1=\"2\" y1=\"7\" x2=\"16\" y2=\"7\"></line>" +
        "<line x1=\"6\" y1=\"1\" x2=\"6\" y2=\"4\"></line>" +
        "<line x1=\"12\" y1=\"1\" x2=\"12\" y2=\"4\"></line>" + IconEnd;

    private const string ExecutingIcon = IconStart +
        "<polygon points=\"6,3 15,9 6,15\"></polygon>" + IconEnd;

    private const string SchedulersIcon = IconStart +
        "<rect x=\"2\" y=\"2\" width=\"14\" height=\"4\" rx=\"1\"></rect>" +
        "<rect x=\"2\" y=\"7\" width=\"14\" height=\"4\" rx=\"1\"></rect>" +
        "<rect x=\"2\" y=\"12\" width=\"14\" height=\"4\" rx=\"1\"></rect>" +
        "<line x1=\"5\" y1=\"4\" x2=\"5\" y2=\"4\"></line>" +
        "<line x1=\"5\" y1=\"9\" x2=\"5\" y2=\"9\"></line>" +
        "<line x1=\"5\" y1=\"14\" x2=\"5\" y2=\"14\"></line>" + IconEnd;

    private const string ClusterIcon = IconStart +
        "<circle cx=\"9\" cy=\"3\" r=\"2\"></circle>" +
        "<circle cx=\"3\" cy=\"14\" r=\"2\"></circle>" +
        "<circle cx=\"15\" cy=\"14\" r=\"2\"></circle>" +
        "<line x1=\"9\" y1=\"5\" x2=\"4\" y2=\"12\"></line>" +
        "<line x1=\"9\" y1=\"5\" x2=\"14\" y2=\"12\"></line>" +
        "<line x1=\"5\" y1=\"14\" x2=\"13\" y2=\"14\"></line>" + IconEnd;

    private const string HistoryIcon = IconStart +
        "<polyline points=\"1,9 4,6 7,9\"></polyline>" +
        "<path d=\"M4,6 L4,13 A5,5 0 1,0 14,13\"></path>" +
        "<polyline points=\"12,10 12,13 15,13\"></polyline>" + IconEnd;

    private const string LiveIcon = IconStart +
        "<path d=\"M4,4 A7.07,7.07 0 0,1 14,4\"></path>" +
        "<path d=\"M6,7 A4.24,4.24 0 0,1 12,7\"></path>" +
        "<circle cx=\"9\" cy=\"11\" r=\"1.5\" fill=\"currentColor\"></circle>" + IconEnd;

    private const string ActionsIcon = IconStart +
        "<line x1=\"3\" y1=\"4\" x2=\"15\" y2=\"4\"></line>" +
        "<line x1=\"3\" y1=\"9\" x2=\"15\" y2=\"9\"></line>" +
        "<line x1=\"3\" y1=\"14\" x2=\"15\" y2=\"14\"></line>" +
        "<circle cx=\"6\" cy=\"4\" r=\"1\" fill=\"currentColor\"></circle>" +
        "<circle cx=\"12\" cy=\"9\" r=\"1\" fill=\"currentColor\"></circle>" +
        "<circle cx=\"8\" cy=\"14\" r=\"1\" fill=\"currentColor\"></circle>" + IconEnd;

    /// <summary>
    /// Null when the current URI could not be mapped to a dashboard-relative path; in that state no
    /// link is marked active.
    /// </summary>
    private string? _currentRelativePath;

    [Inject] private IOptions<QuartzDashboardOptions> Options { get; set; } = null!;
    [Inject] private NavigationManager NavigationManager { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The brand block sits before the nav element, so it is not part of the link list.
        builder.AddMarkupContent(0, BrandMarkup);

        builder.OpenElement(1, "nav");
        builder.OpenElement(2, "ul");
        builder.AddAttribute(3, "class", "qz-sidebar-nav");

        // Section headings are plain li elements inside the same ul, placed between the link items
        // rather than nesting them.
        RenderSection(builder, "Overview");
        // The empty route is the dashboard home, and NavClass handles it separately.
        RenderNavItem(builder, "", "Dashboard", DashboardIcon);

        RenderSection(builder, "Management");
        RenderNavItem(builder, "jobs", "Jobs", JobsIcon);
        RenderNavItem(builder, "triggers", "Triggers", TriggersIcon);
        RenderNavItem(builder, "calendars", "Calendars", CalendarsIcon);

        RenderSection(builder, "Monitoring");
        RenderNavItem(builder, "executing", "Executing", ExecutingIcon);
        RenderNavItem(builder, "schedulers", "Schedulers", SchedulersIcon);
        RenderNavItem(builder, "cluster", "Cluster", ClusterIcon);
        RenderNavItem(builder, "history", "History", HistoryIcon);
        RenderNavItem(builder, "live", "Live Logs", LiveIcon);
        RenderNavItem(builder, "actions", "Action Log", ActionsIcon);

        // Closes the ul and then the nav, in reverse order of opening.
        builder.CloseElement();
        builder.CloseElement();
    }

    private static void RenderSection(RenderTreeBuilder builder, string title)
    {
        // The same sequence number is used on every call, as for content produced in a loop, so
        // the renderer matches headings by their position in the output.
        builder.AddMarkupContent(4, "<li class=\"qz-sidebar-section\">" + title + "</li>");
    }

    private void RenderNavItem(RenderTreeBuilder builder, string route, string text, string iconMarkup)
    {
        // Sequence numbers 5 to 11 repeat for every item, so diffs between renders match items by
        // their order; reordering the calls changes which elements get updated.
        builder.OpenElement(5, "li");
        builder.AddAttribute(6, "class", "qz-nav-item");
        builder.OpenElement(7, "a");
        // NavClass returns either "qz-nav-active" or an empty string, so an inactive link keeps
        // only the base class.
        builder.AddAttribute(8, "class", "qz-nav-link " + NavClass(route));
        builder.AddAttribute(9, "href", Link(route));
        builder.AddMarkupContent(10, iconMarkup);
        builder.AddMarkupContent(11, "<span class=\"qz-nav-link-text\">" + text + "</span>");
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        UpdateCurrentRelativePath(NavigationManager.Uri);
        NavigationManager.LocationChanged += OnLocationChanged;
    }

    /// <summary>
    /// Reads Options.Value on every call, so each href follows the configured dashboard path.
    /// </summary>
    private string Link(string subPath) => DashboardLink.To(Options.Value, subPath);

    private void UpdateCurrentRelativePath(string uri)
    {
        // The absolute URI is first made relative to the app base and dashboard path. When that
        // gives a path, DashboardRouteTable.ResolveLeaf turns it into the value that NavClass
        // compares against.
        var relative = DashboardLink.ToDashboardRelativePath(uri, NavigationManager.BaseUri, Options.Value);
        _currentRelativePath = relative is null
            ? null
            : DashboardRouteTable.ResolveLeaf(relative, Options.Value);
    }

    private string NavClass(string route)
    {
        var current = _currentRelativePath;
        if (current is null)
        {
            return string.Empty;
        }

        if (route.Length == 0)
        {
            // Home is active only when the path is exactly empty, so it is not highlighted
            // together with another section.
            return current.Length == 0 ? "qz-nav-active" : string.Empty;
        }

        // A route matches itself or anything under it, ignoring case. For example, current
        // "Jobs/details" with route "jobs" is active through the "jobs/" prefix, while current
        // "jobsx" is not, because the prefix includes the slash.
        bool active = current.Equals(route, StringComparison.OrdinalIgnoreCase)
                      || current.StartsWith(route + "/", StringComparison.OrdinalIgnoreCase);
        return active ? "qz-nav-active" : string.Empty;
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        UpdateCurrentRelativePath(e.Location);
        // The event can arrive outside the renderer's context, so StateHasChanged is dispatched
        // through InvokeAsync; the returned task is not awaited.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Removes the handler that OnInitialized added, so the NavigationManager no longer holds this
    /// component.
    /// </summary>
    public void Dispose() => NavigationManager.LocationChanged -= OnLocationChanged;
}
