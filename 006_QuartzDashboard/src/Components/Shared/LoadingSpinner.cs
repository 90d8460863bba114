/*
 * Emits one fixed piece of markup: a spinner icon hidden from screen readers next to the text,
 * inside a status role so assistive tools announce it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Quartz.Dashboard.Components.Shared;

/// <summary>
/// Shown while a page loads.
/// </summary>
public class LoadingSpinner : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0,
            "<div class=\"qz-loading\" role=\"status\"><span class=\"qz-spinner\" aria-hidden=\"true\"></span><span>Loading…</span></div>");
    }
}
