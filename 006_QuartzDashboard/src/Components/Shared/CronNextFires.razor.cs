/*
 * Renders the next fire times of a cron expression, each in the dashboard's selected time zone
 * with a relative time beside it. Every parameter change rebuilds the list: state is cleared, then
 * the expression is walked forward from the current UTC instant, each found time seeding the next
 * lookup. A parse failure leaves an error message that rendering checks first, so the alert takes
 * the place of the list.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Shared;

/// <summary>
/// Renders a preview of upcoming fire times for a cron expression. Malformed expressions render an
/// inline error.
/// </summary>
public class CronNextFires : ComponentBase
{
    [Inject] private SchedulerState Scheduler { get; set; } = null!;
    /// <summary>
    /// Reused across renders and cleared at the start of each rebuild, so times from an earlier
    /// expression never linger.
    /// </summary>
    private readonly List<DateTimeOffset> _nextFires = [];
    private string? _error;

    /// <summary>The cron expression to evaluate. Null or blank renders nothing.</summary>
    [Parameter] public string? Expression { get; set; }

    /// <summary>How many future fire times to show. Defaults to five.</summary>
    [Parameter] public int Count { get; set; } = 5;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-cron-next-fires");

        // The error is checked before the empty case, so a bad expression shows the alert rather
        // than "No upcoming fire times".
        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(2);
            builder.AddComponentParameter(3, "Message", _error);
            builder.CloseComponent();
        }
        else if (_nextFires.Count == 0)
        {
            builder.AddMarkupContent(4, "<span class=\"qz-muted\">No upcoming fire times.</span>");
        }
        else
        {
            builder.OpenElement(5, "ul");
            builder.AddAttribute(6, "class", "qz-list");
            foreach (var fire in _nextFires)
            {
                builder.OpenElement(7, "li");
                builder.OpenElement(8, "span");
                builder.AddContent(9, Scheduler.FormatInSelectedTimeZone(fire, "u"));
                builder.CloseElement();
                builder.AddMarkupContent(10, "\r\n                    ");
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "qz-muted");
                builder.AddContent(13, "(");
                builder.OpenComponent<TimeAgo>(14);
                builder.AddComponentParameter(15, "Timestamp", (DateTimeOffset?)fire);
                builder.CloseComponent();
                builder.AddContent(16, ")");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        RebuildFireTimes();
    }

    private void RebuildFireTimes()
    {
        _nextFires.Clear();
        _error = null;

        if (string.IsNullOrWhiteSpace(Expression))
        {
            return;
        }

        try
        {
            var cron = new CronExpression(Expression);
            var next = DateTimeOffset.UtcNow;
            // A zero or negative Count still yields one time: Count = 0 gives limit 1, Count = 3
            // gives 3.
            var limit = Count <= 0 ? 1 : Count;
            for (var i = 0; i < limit; i++)
            {
                // Each lookup starts from the previous fire, so the times strictly increase; for
                // "0 0 * * * ?" at 10:15 this gives 11:00, then 12:00.
                var upcoming = cron.GetNextValidTimeAfter(next);
                // Null means nothing is left after that instant, so the list ends early with fewer
                // than Count entries.
                if (upcoming is null)
                {
                    break;
                }

                _nextFires.Add(upcoming.Value);
                next = upcoming.Value;
            }
        }
        catch (FormatException ex)
        {
            // Only parse failures are caught and shown inline, with the parser's own message after
            // the prefix.
            _error = $"Invalid cron expression: {ex.Message}";
        }
    }
}
