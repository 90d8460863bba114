/*
 * Writes the whole HTML page in code. The head holds fixed meta tags, a base address and the
 * stylesheet link, followed by a HeadOutlet for head content that pages add. The body holds the
 * router component and the two script tags. Only the router runs interactively; the shell around
 * it is plain markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Quartz.Dashboard.Components;

/// <summary>
/// Root component of the dashboard's pages: the document with the stylesheet and the script, and
/// <see cref="Routes"/> rendered interactively on the server.
/// </summary>
public class App : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers 0 to 8 belong to their call sites. The renderer diffs by them, so
        // each must stay unique within this method and must not be renumbered at run time.
        builder.AddMarkupContent(0, "<!DOCTYPE html>\n");
        builder.OpenElement(1, "html");
        builder.AddAttribute(2, "lang", "en");
        builder.OpenElement(3, "head");
        // With base href "/", the relative asset paths below and the base-relative dashboard links
        // resolve from the site root.
        builder.AddMarkupContent(4,
            "<meta charset=\"utf-8\" />" +
            "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />" +
            "<base href=\"/\" />" +
            "<title>Scheduler dashboard</title>" +
            "<link rel=\"stylesheet\" href=\"_content/QuartzDashboard/quartz-dashboard.css\" />");
        builder.OpenComponent<HeadOutlet>(5);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(6, "body");
        builder.OpenComponent<Routes>(7);
        // The render mode is set on Routes alone, so the router and its pages run in a server
        // circuit while the document around them stays static.
        builder.AddComponentRenderMode(RenderMode.InteractiveServer);
        builder.CloseComponent();
        // These come after the router at the end of the body; blazor.web.js is what starts the
        // interactive circuit for Routes.
        builder.AddMarkupContent(8,
            "<script src=\"_content/QuartzDashboard/quartz-dashboard.js\"></script>" +
            "<script src=\"_framework/blazor.web.js\"></script>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
