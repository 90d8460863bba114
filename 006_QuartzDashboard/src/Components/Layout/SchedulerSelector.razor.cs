/*
 * Renders a scheduler dropdown and a status area for the active scheduler, reading and writing the
 * shared SchedulerState. On init it subscribes to the state's change event, loads schedulers
 * through the API client and keeps the ones Authorization.Filter returns. It falls back to the
 * default name when none is active, then fetches status. A dropdown change and a state-change
 * event both end in UpdateStatusAsync. That method sets either _schedulerStatus, plus a node count
 * for window schedulers, or a fallback _statusLabel, and the render picks the indicator or the
 * label from those fields.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Layout;

public class SchedulerSelector : ComponentBase, IDisposable
{
    /// <summary>
    /// When non-null, the render shows the indicator component; otherwise it shows a waiting dot
    /// with _statusLabel.
    /// </summary>
    private SchedulerStatus? _schedulerStatus;
    private string _statusLabel = "Loading…";
    /// <summary>
    /// Set only for schedulers where IsWindow is true; null hides the node count.
    /// </summary>
    private int? _nodeCount;

    [Inject] private SchedulerAuthorization Authorization { get; set; } = null!;
    [Inject] private IQuartzApiClient ApiClient { get; set; } = null!;
    [Inject] private SchedulerState SchedulerState { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-scheduler-selector");

        builder.OpenElement(2, "select");
        builder.AddAttribute(3, "class", "qz-scheduler-select");
        // The value and onchange attributes are wired by hand, so the selected option follows
        // SchedulerState.ActiveSchedulerName. OnSchedulerChanged writes the choice back.
        builder.AddAttribute(4, "value", SchedulerState.ActiveSchedulerName);
        builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSchedulerChanged));
        builder.AddAttribute(6, "aria-label", "Select scheduler");

        // The placeholder option has an empty value, which OnSchedulerChanged ignores.
        if (SchedulerState.AvailableSchedulers.Count == 0)
        {
            builder.OpenElement(7, "option");
            builder.AddAttribute(8, "value");
            builder.AddMarkupContent(9, "Loading…");
            builder.CloseElement();
        }
        else
        {
            foreach (var scheduler in SchedulerState.AvailableSchedulers)
            {
                builder.OpenElement(10, "option");
                builder.AddAttribute(11, "value", scheduler.SchedulerName);
                // Schedulers that are not created stay in the list but cannot be selected.
                builder.AddAttribute(12, "disabled", !scheduler.IsCreated);
                builder.AddContent(13, SchedulerLabel(scheduler));
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.AddMarkupContent(14, "\n\n    ");

        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "qz-scheduler-status");

        if (_schedulerStatus is { } status)
        {
            builder.OpenComponent<SchedulerStatusIndicator>(17);
            builder.AddComponentParameter(18, "Status", status);
            builder.AddComponentParameter(19, "Large", true);
            builder.CloseComponent();

            if (_nodeCount is { } nodeCount)
            {
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "qz-muted");
                // Starts with a non-breaking space. A count of 1 renders " (1 node)" and a count
                // of 3 renders " (3 nodes)".
                builder.AddContent(22, "\u00A0(");
                builder.AddContent(23, nodeCount);
                builder.AddContent(24, " ");
                builder.AddContent(25, nodeCount == 1 ? "node" : "nodes");
                builder.AddContent(26, ")");
                builder.CloseElement();
            }
        }
        else
        {
            builder.AddMarkupContent(27, "<span class=\"qz-state-dot qz-state-dot-lg qz-state-waiting\" aria-hidden=\"true\"></span>\n            ");
            builder.OpenElement(28, "span");
            builder.AddContent(29, _statusLabel);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The "not created" suffix takes precedence over the origin. For example, a remote scheduler
    /// that is not created shows "X (not created)", not "X (remote)".
    /// </summary>
    private static string SchedulerLabel(SchedulerHeaderDto scheduler)
    {
        if (!scheduler.IsCreated)
        {
            return scheduler.DisplayName + " (not created)";
        }

        return scheduler.Origin switch
        {
            SchedulerOrigin.Remote => scheduler.DisplayName + " (remote)",
            SchedulerOrigin.Window => scheduler.DisplayName + " (window)",
            _ => scheduler.DisplayName
        };
    }

    protected override async Task OnInitializedAsync()
    {
        // Subscribes before loading, so state changes raised during the load also trigger a status
        // update.
        SchedulerState.OnSchedulerChanged += OnStateChanged;
        await LoadSchedulersAsync();
    }

    private async Task LoadSchedulersAsync()
    {
        try
        {
            var discovered = await ApiClient.GetSchedulers();
            // Only schedulers passed by Authorization.Filter reach the shared state, stored as a
            // read-only view.
            SchedulerState.AvailableSchedulers = (await Authorization.Filter(discovered)).AsReadOnly();

            // An active name that is already set is kept; the default applies only when none has
            // been chosen.
            if (SchedulerState.ActiveSchedulerName is null)
            {
                SchedulerState.ActiveSchedulerName = SchedulerState.DefaultSchedulerName;
            }

            await UpdateStatusAsync();
        }
        catch
        {
            // Any failure in discovery, filtering or the first status update ends here and leaves
            // the "Unavailable" label.
            _statusLabel = "Unavailable";
            _schedulerStatus = null;
        }
    }

    private async Task OnSchedulerChanged(ChangeEventArgs e)
    {
        // The empty value from the placeholder option is ignored, so the active scheduler never
        // becomes blank.
        var name = e.Value?.ToString();
        if (!string.IsNullOrEmpty(name))
        {
            SchedulerState.ActiveSchedulerName = name;
            await UpdateStatusAsync();
        }
    }

    private async Task UpdateStatusAsync()
    {
        // Cleared first, so a count from the previously selected scheduler is never shown for the
        // new one.
        _nodeCount = null;

        if (SchedulerState.ActiveSchedulerName is null)
        {
            return;
        }

        var scheduler = SchedulerState.Find(SchedulerState.ActiveSchedulerName);
        // A name that is not in the list, where Find returns null, is not treated as "not created"
        // and continues to the authorization check.
        if (scheduler is not null && !scheduler.IsCreated)
        {
            _statusLabel = "Not created";
            _schedulerStatus = null;
            return;
        }

        var authorized = await Authorization.IsAuthorized(SchedulerState.ActiveSchedulerName);
        if (!authorized)
        {
            _statusLabel = "Not authorized";
            _schedulerStatus = null;
            return;
        }

        try
        {
            var info = await ApiClient.GetScheduler(SchedulerState.ActiveSchedulerName);
            _schedulerStatus = info.Status;

            // Looked up again after the awaits, so the IsWindow check reads the list as it is at
            // that point.
            scheduler = SchedulerState.Find(SchedulerState.ActiveSchedulerName);
            if (scheduler is not null && scheduler.IsWindow)
            {
                var nodes = await ApiClient.QueryClusterNodes(SchedulerState.ActiveSchedulerName);
                _nodeCount = nodes.Count;
            }
        }
        catch
        {
            // An API failure here is absorbed, and the status area shows "Unknown" instead of
            // stale data.
            _statusLabel = "Unknown";
            _schedulerStatus = null;
            _nodeCount = null;
        }
    }

    public void Dispose()
    {
        // Unsubscribes from the shared state so it stops calling back into this component.
        SchedulerState.OnSchedulerChanged -= OnStateChanged;
    }

    /// <summary>
    /// async void is needed to match the event signature; UpdateStatusAsync catches its own API
    /// failures, but an authorization failure would surface here unobserved. The update and the
    /// render run on the renderer's context, as the event can be raised off it.
    /// </summary>
    private async void OnStateChanged(object? sender, EventArgs e)
    {
        await InvokeAsync(async () =>
        {
            await UpdateStatusAsync();
            // A render is requested explicitly, because a change raised through SchedulerState
            // does not come from this component's own event handlers.
            StateHasChanged();
        });
    }
}
