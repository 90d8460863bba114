/*
 * Shows an inline note that something is paused, with an optional reason and requester, the pause
 * time formatted through the injected SchedulerState, and the reason as a tooltip. Nothing renders
 * when Pause is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Shared;

public class PauseNote : ComponentBase
{
    [Inject]
    private SchedulerState Scheduler { get; set; } = null!;

    [Parameter]
    public PauseInfo? Pause { get; set; }

    private string Text
    {
        get
        {
            // The null-forgiving uses rely on BuildRenderTree returning before these properties
            // are read whenever Pause is null.
            string reasonPart = Pause!.Reason is { Length: > 0 } ? $"Paused: {Pause.Reason}" : "Paused";
            return $"{reasonPart} ({Attribution})";
        }
    }

    private string Attribution
    {
        get
        {
            string when = Scheduler.FormatInSelectedTimeZone(Pause!.PausedAtUtc, "u");
            return Pause.RequestedBy is { Length: > 0 } ? $"by {Pause.RequestedBy}, {when}" : when;
        }
    }

    /// <summary>
    /// Only null gets the fallback text; an empty reason gives an empty tooltip.
    /// </summary>
    private string Tooltip => Pause!.Reason ?? "No reason was given.";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Pause is null)
        {
            return;
        }

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "qz-pause-note");
        builder.AddAttribute(2, "title", Tooltip);
        builder.AddContent(3, Text);
        builder.CloseElement();
    }
}
