/*
 * Shows a coloured dot with an optional text label for a free-form state string. StateClass maps
 * the string to one of six style keys by keyword. The render puts that key into the class, the raw
 * State into the tooltip and DisplayState into the label.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Quartz.Dashboard.Components.Shared;

public class StateIndicator : ComponentBase
{
    [Parameter]
    public string? State { get; set; }

    [Parameter]
    public bool ShowLabel { get; set; } = true;

    /// <summary>
    /// A null, empty or whitespace State is labelled "Unknown"; any other text is shown unchanged.
    /// </summary>
    private string DisplayState => !string.IsNullOrWhiteSpace(State) ? State : "Unknown";

    private string StateClass
    {
        get
        {
            // Matching is a case-insensitive substring search in which the first matching group
            // wins, so the order of the checks decides mixed text. For example, "Completed with
            // error" contains "error" and becomes "error", not "success".
            var normalized = (State ?? string.Empty).Trim().ToLowerInvariant();
            if (normalized.Contains("error") || normalized.Contains("failed") || normalized.Contains("shutdown"))
            {
                return "error";
            }

            if (normalized.Contains("pause") || normalized.Contains("standby") || normalized.Contains("blocked")
                || normalized.Contains("overdue"))
            {
                return "paused";
            }

            if (normalized.Contains("awaiting"))
            {
                return "awaiting";
            }

            if (normalized.Contains("executing"))
            {
                return "executing";
            }

            if (normalized.Contains("normal") || normalized.Contains("running") || normalized.Contains("complete")
                || normalized.Contains("alive"))
            {
                return "success";
            }

            // Null, blank and unmatched states all fall through to "info".
            return "info";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", $"qz-state-indicator qz-state-{StateClass}");
        builder.AddAttribute(2, "title", State);
        builder.AddMarkupContent(3, "<span class=\"qz-state-dot\"></span>");
        if (ShowLabel)
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "qz-state-label");
            builder.AddContent(6, DisplayState);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
