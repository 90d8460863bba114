using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Quartz.Dashboard.Components.Shared;

namespace Quartz.Dashboard.Components.Layout;

/// <summary>
/// Frame of every page: the sidebar with the navigation, the scheduler selector above the page, and
/// the toasts.
/// </summary>
public class DashboardLayout : LayoutComponentBase
{
    [Inject]
    private INavigationInterception NavigationInterception { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-layout");

        builder.OpenElement(2, "aside");
        builder.AddAttribute(3, "class", "qz-sidebar");
        builder.OpenComponent<NavMenu>(4);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "qz-main");
        builder.OpenElement(7, "header");
        builder.AddAttribute(8, "class", "qz-topbar");
        builder.OpenComponent<SchedulerSelector>(9);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(10, "main");
        builder.AddAttribute(11, "class", "qz-content");
        builder.AddContent(12, Body);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<ToastHost>(13);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Links between the pages are followed inside the circuit, so the chosen scheduler and the toasts
    /// stay, and <see cref="Routes"/> picks the page.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await NavigationInterception.EnableNavigationInterceptionAsync();
        }
    }
}
