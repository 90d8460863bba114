/*
 * Renders the action log as a table. Entries come from the DashboardActionLog service, and each
 * timestamp is formatted through this circuit's SchedulerState, so times follow the time zone
 * selected there. The log is read only while rendering, and nothing here listens for new entries.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Pages;

/// <summary>
/// The action log: every action taken from the dashboard, newest first, with its outcome.
/// </summary>
[Route("/quartz/actions")]
public class Actions : ComponentBase
{
    [Inject]
    private DashboardActionLog ActionLog { get; set; } = default!;

    [Inject]
    private SchedulerState Scheduler { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");
        builder.AddMarkupContent(2, "<h1>Action Log</h1>");

        // Asks for as many entries as the Capacity constant. ToList lets the code check Count and
        // then walk the entries once.
        var entries = ActionLog.GetLatest(DashboardActionLog.Capacity).ToList();
        // On an empty log the page's div is closed before returning, which keeps the open and
        // close calls balanced.
        if (entries.Count == 0)
        {
            builder.AddMarkupContent(3, "<p class=\"qz-muted\">No actions yet.</p>");
            builder.CloseElement();
            return;
        }

        builder.OpenElement(4, "table");
        builder.AddAttribute(5, "class", "qz-table");
        builder.AddAttribute(6, "data-testid", "action-log");
        builder.AddMarkupContent(7, "<thead><tr><th>Time</th><th>Scheduler</th><th>Action</th><th>Target</th><th>Outcome</th></tr></thead>");
        builder.OpenElement(8, "tbody");
        // Every row reuses sequence numbers 9 to 25. With no key set, the renderer matches rows by
        // their position.
        foreach (var entry in entries)
        {
            builder.OpenElement(9, "tr");
            builder.OpenElement(10, "td");
            // The "u" format gives a sortable text of the form yyyy-MM-dd HH:mm:ssZ.
            builder.AddContent(11, Scheduler.FormatInSelectedTimeZone(entry.Timestamp, "u"));
            builder.CloseElement();
            builder.OpenElement(12, "td");
            builder.AddContent(13, entry.SchedulerName);
            builder.CloseElement();
            builder.OpenElement(14, "td");
            builder.AddContent(15, entry.Action);
            builder.CloseElement();
            builder.OpenElement(16, "td");
            builder.AddAttribute(17, "class", "qz-table-cell-mono");
            builder.AddContent(18, entry.Target);
            builder.CloseElement();
            builder.OpenElement(19, "td");
            builder.OpenElement(20, "span");
            // The class depends only on Succeeded, so a "No effect" entry still gets the error
            // badge.
            builder.AddAttribute(21, "class", entry.Succeeded ? "qz-badge qz-badge-success" : "qz-badge qz-badge-error");
            // A false outcome without detail is an action that found nothing to do.
            builder.AddContent(22, entry.Succeeded ? "Succeeded" : entry.Detail is null ? "No effect" : "Failed");
            builder.CloseElement();
            // The detail follows the badge for any outcome, including a success, with a leading
            // space to separate it from the badge text.
            if (entry.Detail is not null)
            {
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "qz-muted");
                builder.AddContent(25, " " + entry.Detail);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
