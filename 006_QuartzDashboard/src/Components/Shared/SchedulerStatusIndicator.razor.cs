/*
 * Renders a coloured status dot with an optional text label for a scheduler status, choosing CSS
 * classes from the status and the size flag.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Quartz.Dashboard.Components.Shared;

public class SchedulerStatusIndicator : ComponentBase
{
    [Parameter]
    public SchedulerStatus Status { get; set; }

    [Parameter]
    public bool ShowLabel { get; set; } = true;

    [Parameter]
    public bool Large { get; set; }

    private string DotClass => Large
        ? $"qz-state-dot qz-state-dot-lg {StatusModifier}"
        : $"qz-state-dot {StatusModifier}";

    /// <summary>
    /// Any value not matched here gets the waiting style.
    /// </summary>
    private string StatusModifier => Status switch
    {
        SchedulerStatus.Created => "qz-state-created",
        SchedulerStatus.Running => "qz-state-running",
        SchedulerStatus.Standby => "qz-state-standby",
        SchedulerStatus.ShuttingDown => "qz-state-shutting-down",
        SchedulerStatus.Shutdown => "qz-state-shutdown",
        _ => "qz-state-waiting",
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The enum name, such as ShuttingDown, serves as both label and title, so hovering still
        // shows the status when ShowLabel is false.
        string statusText = Status.ToString();

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "qz-state-indicator");
        builder.AddAttribute(2, "title", statusText);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", DotClass);
        // The dot is hidden from screen readers; the label or the title carries the meaning.
        builder.AddAttribute(5, "aria-hidden", "true");
        builder.CloseElement();

        if (ShowLabel)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "qz-state-label");
            builder.AddContent(8, statusText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
