/*
 * Renders a small statistic card. The outer div's class carries the Color parameter, a header
 * holds the title and, when given, an icon, and a value div sits below the header. All four inputs
 * are component parameters, and the card holds no state of its own, so each render rebuilds it
 * entirely from them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Quartz.Dashboard.Components.Shared;

public class StatCard : ComponentBase
{
    [Parameter]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string Value { get; set; } = "0";

    [Parameter]
    public string Icon { get; set; } = string.Empty;

    [Parameter]
    public string Color { get; set; } = "info";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // Color becomes a class suffix, so the default "info" yields "qz-stat-card
        // qz-stat-card-info".
        builder.AddAttribute(1, "class", $"qz-stat-card qz-stat-card-{Color}");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "qz-stat-card-header");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "qz-stat-card-title");
        builder.AddContent(6, Title);
        builder.CloseElement();
        // A null, empty or whitespace Icon renders no icon span at all, leaving only the title in
        // the header.
        if (!string.IsNullOrWhiteSpace(Icon))
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "qz-stat-card-icon");
            builder.AddContent(9, Icon);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(10, "\r\n    ");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "qz-stat-card-value");
        builder.AddContent(13, Value);
        builder.CloseElement();

        builder.CloseElement();
    }
}
