/*
 * Shows how long ago a timestamp was as short text such as "5m ago". It rerenders every thirty
 * seconds, so the text keeps ageing without new parameters. A timer started on initialization
 * requests each rerender, and Dispose stops it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Quartz.Dashboard.Components.Shared;

public class TimeAgo : ComponentBase, IDisposable
{
    private System.Threading.Timer? _timer;

    [Parameter]
    public DateTimeOffset? Timestamp { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "qz-time-ago");
        builder.AddContent(2, FormatTimeAgo(Timestamp));
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        _timer = new System.Threading.Timer(OnTimerTick, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
    }

    private void OnTimerTick(object? state)
    {
        // The timer calls back on a thread-pool thread, so the rerender is dispatched through
        // InvokeAsync.
        _ = InvokeAsync(StateHasChanged);
    }

    private static string FormatTimeAgo(DateTimeOffset? timestamp)
    {
        if (timestamp is null)
        {
            return "never";
        }

        var elapsed = DateTimeOffset.UtcNow - timestamp.Value;
        if (elapsed < TimeSpan.Zero)
        {
            elapsed = TimeSpan.Zero;
        }

        if (elapsed < TimeSpan.FromMinutes(1))
        {
            // Whole seconds under one minute. A zero elapsed time, including a future timestamp
            // clamped above, shows as "1s ago".
            return $"{Math.Max(1, elapsed.Seconds)}s ago";
        }

        if (elapsed < TimeSpan.FromHours(1))
        {
            return $"{elapsed.Minutes}m ago";
        }

        // Each branch uses the truncated component for its range, so 90 minutes gives Hours 1 and
        // "1h ago".
        if (elapsed < TimeSpan.FromDays(1))
        {
            return $"{elapsed.Hours}h ago";
        }

        return $"{elapsed.Days}d ago";
    }

    public void Dispose()
    {
        _timer?.Dispose();
    }
}
