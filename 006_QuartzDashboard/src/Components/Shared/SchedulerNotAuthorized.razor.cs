/*
 * Renders a fixed not-authorized alert panel, naming the scheduler in bold when a non-blank name
 * is passed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Quartz.Dashboard.Components.Shared;

/// <summary>Shown when the user is not authorized to view a scheduler.</summary>
public class SchedulerNotAuthorized : ComponentBase
{
    [Parameter]
    public string? SchedulerName { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "qz-empty");
        builder.AddAttribute(4, "role", "alert");
        builder.AddMarkupContent(5, "<p class=\"qz-empty-title\">Not authorized</p>");

        builder.OpenElement(6, "p");
        builder.AddAttribute(7, "class", "qz-empty-description");
        // A blank or whitespace name falls back to the generic sentence. The two branches use
        // separate sequence numbers so the renderer's diff can tell them apart.
        if (string.IsNullOrWhiteSpace(SchedulerName))
        {
            builder.AddContent(8, "You are not authorized to view this scheduler.");
        }
        else
        {
            builder.AddContent(9, "You are not authorized to view scheduler ");
            builder.OpenElement(10, "strong");
            // The name is added as text, not as markup.
            builder.AddContent(11, SchedulerName);
            builder.CloseElement();
            builder.AddContent(12, ".");
        }

        // Appended after either sentence, inside the same paragraph.
        builder.AddContent(13, " Pick another one from the scheduler list above.");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
