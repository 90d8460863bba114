/*
 * Renders a page listing the cluster nodes recorded for the active scheduler, each with its state,
 * last check-in, check-in interval and counts of acquired and executing firings. LoadDataAsync is
 * the single loader: it clears all page state, then asks the API for the scheduler's details, its
 * nodes and its firings, and tallies the firings per node. Three callers drive it: the first load
 * in OnInitializedAsync, a five-second PeriodicTimer loop, and the scheduler-changed event. The
 * last two marshal through InvokeAsync and re-render afterwards. A flag makes overlapping calls
 * return at once, and Dispose unhooks the event and stops the loop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Pages;

/// <summary>
/// Cluster check-in state for the active scheduler: every check-in row the store holds, with the
/// firings each node has acquired or is executing. Refreshes on a five-second timer.
/// </summary>
[Route("/quartz/cluster")]
public class Cluster : ComponentBase, IDisposable
{
    /// <summary>
    /// Provides the active scheduler name, the window lookup, time-zone formatting and the change
    /// event this page subscribes to.
    /// </summary>
    [Inject]
    private SchedulerState Scheduler { get; set; } = default!;

    [Inject]
    private IQuartzApiClient Api { get; set; } = default!;

    private readonly List<ClusterNodeDto> _nodes = new();
    /// <summary>
    /// Keyed by scheduler instance id with ordinal comparison, so a firing counts toward a node
    /// only when its id matches that node's id exactly, case included.
    /// </summary>
    private readonly Dictionary<string, NodeFirings> _firingsByNode = new(StringComparer.Ordinal);

    /// <summary>
    /// Starts true so the spinner shows before the first load; it is only ever set false, so later
    /// refreshes never bring the spinner back.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Re-entrancy guard for LoadDataAsync, which the timer, the scheduler-changed event and the
    /// retry button can all call while a load is still awaiting.
    /// </summary>
    private bool _loadingInProgress;
    private bool _firingCountsArePartial;
    /// <summary>
    /// Number of firing items the last load received, shown in the partial-counts note.
    /// </summary>
    private int _firingsCounted;

    private string? _error;
    private PeriodicTimer? _refreshTimer;
    private CancellationTokenSource? _refreshLoopCancellation;
    private DateTimeOffset? _lastUpdatedAt;

    // Tri-state so an idle scheduler can render an explanation without overwriting a real error:
    //   null  = no scheduler is active, or its details didn't load
    //   true  = the scheduler's store is clustered
    //   false = the scheduler's store is not clustered
    private bool? _isClustered;

    // When the active scheduler is a window onto another cluster, the nodes listed are that
    // cluster's, and the dashboard is not one of them.
    private bool _isWindow;

    /// <summary>Firings a node has acquired or is executing.</summary>
    private readonly record struct NodeFirings(int Acquired, int Executing);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");

        RenderHeader(builder);
        RenderNotices(builder);
        RenderNodeTable(builder);
        RenderPartialCountsNote(builder);

        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "qz-page-header");
        builder.AddMarkupContent(12, "<h1>Cluster</h1>\n");
        builder.AddMarkupContent(13, "<span class=\"qz-muted\" style=\"font-size: var(--qz-font-size-xs);\">Auto-refreshes every 5s</span>\n");

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "qz-muted");
        builder.AddAttribute(16, "style", "font-size: var(--qz-font-size-xs);");
        builder.AddContent(17, "Last updated: ");
        builder.AddContent(18, FormatLastUpdated(_lastUpdatedAt));
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The spinner and error alert are independent and can both appear. The window note takes
    /// precedence over the not-clustered note, and when _isClustered is null neither is shown.
    /// </summary>
    private void RenderNotices(RenderTreeBuilder builder)
    {
        if (_isLoading)
        {
            builder.OpenComponent<LoadingSpinner>(20);
            builder.CloseComponent();
        }

        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(21);
            builder.AddComponentParameter(22, "Message", _error);
            // Retry calls LoadDataAsync directly; if a load is already running, the click does
            // nothing.
            builder.AddComponentParameter(23, "OnRetry", EventCallback.Factory.Create(this, LoadDataAsync));
            builder.CloseComponent();
        }

        if (_isWindow)
        {
            builder.AddMarkupContent(24,
                "<p class=\"qz-muted\">These are the nodes of the cluster this window reads, from the check-ins they write. " +
                "The dashboard is not one of them. A scheduler whose store is not clustered writes no check-in row, " +
                "so it shows no nodes here however well it is running.</p>");
        }
        else if (_isClustered == false)
        {
            builder.AddMarkupContent(25,
                "<p class=\"qz-muted\">This scheduler is not clustered: its job store keeps no check-in state, " +
                "so the only node is this one.</p>");
        }
    }

    private void RenderNodeTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(30, "table");
        builder.AddAttribute(31, "class", "qz-table");
        builder.AddMarkupContent(32,
            "<thead><tr><th>Node</th><th>State</th><th>Last check-in</th>" +
            "<th>Check-in interval</th><th>Acquired</th><th>Executing</th></tr></thead>");

        builder.OpenElement(33, "tbody");
        if (_nodes.Count == 0)
        {
            builder.AddMarkupContent(34, "<tr><td colspan=\"6\" class=\"qz-muted\">No nodes to show.</td></tr>");
        }
        else
        {
            foreach (var node in _nodes)
            {
                RenderNodeRow(builder, node);
            }
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Cells follow the header order. Rows carry no key, so the renderer matches them to the
    /// previous render by position.
    /// </summary>
    private void RenderNodeRow(RenderTreeBuilder builder, ClusterNodeDto node)
    {
        builder.OpenElement(40, "tr");

        builder.OpenElement(41, "td");
        builder.AddContent(42, node.InstanceId);
        // The "(this node)" marker follows the DTO's IsCurrentNode flag, not a comparison made on
        // this page.
        if (node.IsCurrentNode)
        {
            builder.AddMarkupContent(43, "<span class=\"qz-muted\">&nbsp;(this node)</span>");
        }
        builder.CloseElement();

        builder.OpenElement(44, "td");
        builder.OpenComponent<StateIndicator>(45);
        builder.AddComponentParameter(46, "State", node.State.ToString());
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(47, "td");
        if (node.LastCheckInUtc.HasValue)
        {
            // Prints the absolute time in the user's selected zone with the "u" format, followed
            // by a relative age from TimeAgo.
            builder.AddContent(48, Scheduler.FormatInSelectedTimeZone(node.LastCheckInUtc, "u"));
            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "class", "qz-muted");
            builder.AddContent(51, "\u00A0(");
            builder.OpenComponent<TimeAgo>(52);
            builder.AddComponentParameter(53, "Timestamp", node.LastCheckInUtc);
            builder.CloseComponent();
            builder.AddContent(54, ")");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(55, "<span class=\"qz-muted\">&#8212;</span>");
        }
        builder.CloseElement();

        builder.OpenElement(56, "td");
        builder.AddContent(57, FormatInterval(node.CheckInInterval));
        builder.CloseElement();

        builder.OpenElement(58, "td");
        // A node that appears in no firing gets zeros here; a firing whose instance id matches no
        // listed node is counted but never shown.
        builder.AddContent(59, AcquiredOn(node.InstanceId));
        builder.CloseElement();

        builder.OpenElement(60, "td");
        builder.AddContent(61, ExecutingOn(node.InstanceId));
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderPartialCountsNote(RenderTreeBuilder builder)
    {
        // Shown only when the last firings query reported more items than it returned.
        if (!_firingCountsArePartial)
        {
            return;
        }

        builder.OpenElement(70, "p");
        builder.AddAttribute(71, "class", "qz-muted");
        builder.AddMarkupContent(72, "The per-node counts are taken from the first ");
        builder.AddContent(73, _firingsCounted);
        builder.AddMarkupContent(74, " firings; there are more in flight.");
        builder.CloseElement();
    }

    /// <summary>
    /// The refresh loop starts before the first load is awaited. Its first tick comes five seconds
    /// later, and a tick that lands during a load finds the guard set and skips.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Scheduler.OnSchedulerChanged += OnSchedulerChanged;

        _refreshLoopCancellation = new CancellationTokenSource();
        _refreshTimer = new PeriodicTimer(TimeSpan.FromSeconds(5));
        // Fire-and-forget: the loop handles its own cancellation and disposal exceptions, so the
        // task is discarded.
        _ = RunRefreshLoopAsync(_refreshLoopCancellation.Token);

        await LoadDataAsync();
    }

    private async void OnSchedulerChanged(object? sender, EventArgs e)
    {
        // The event may be raised off the renderer's context, so the load and the re-render are
        // marshalled through InvokeAsync.
        await InvokeAsync(async () =>
        {
            await LoadDataAsync();
            StateHasChanged();
        });
    }

    private async Task RunRefreshLoopAsync(CancellationToken cancellationToken)
    {
        if (_refreshTimer is null)
        {
            return;
        }

        try
        {
            // The loop ends either when Dispose cancels the token, which throws
            // OperationCanceledException into the outer catch, or when the timer is disposed,
            // which makes the wait return false.
            while (await _refreshTimer.WaitForNextTickAsync(cancellationToken))
            {
                try
                {
                    await InvokeAsync(async () =>
                    {
                        await LoadDataAsync();
                        StateHasChanged();
                    });
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                    // The renderer is gone; the loop will end when the timer disposes.
                }
                catch (Exception ex)
                {
                    // Any other failure keeps the loop running; the message appears in _error on
                    // the next render.
                    _error = ex.Message;
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    private async Task LoadDataAsync()
    {
        // An overlapping call returns without loading or rendering anything new; the load already
        // running fills in the data.
        if (_loadingInProgress)
        {
            return;
        }

        _loadingInProgress = true;
        _error = null;

        try
        {
            var schedulerName = Scheduler.ActiveSchedulerName;
            // State is cleared before any await, so a render during the load shows an empty table.
            // A failure part-way leaves only what had loaded before it, plus the error.
            _nodes.Clear();
            _firingsByNode.Clear();
            _firingCountsArePartial = false;
            _firingsCounted = 0;
            _isClustered = null;

            // Computed before the name is checked, so a missing or unknown scheduler simply gives
            // false.
            _isWindow = Scheduler.Find(schedulerName)?.IsWindow ?? false;

            if (!string.IsNullOrWhiteSpace(schedulerName))
            {
                // If this call throws, the catch records the error and nodes, firings and
                // clustering all stay cleared.
                var detail = await Api.GetScheduler(schedulerName);
                _isClustered = detail.Clustered;

                _nodes.AddRange(await Api.QueryClusterNodes(schedulerName));

                // Count firings per instance so each node can say how much work it holds.
                var firings = await Api.QueryFireInstances(
                    schedulerName,
                    new DashboardFireInstanceQuery { State = null });

                foreach (var fire in firings.Items)
                {
                    // A node seen for the first time starts from default, which is zero acquired
                    // and zero executing.
                    var existing = _firingsByNode.TryGetValue(
                         fire.SchedulerInstanceId, out var held) ? held : default;

                    // Any state other than Acquired is tallied as executing. For example, firings
                    // on n1 (Acquired, Executing) and n2 (Acquired) give n1 = 1 acquired, 1
                    // executing and n2 = 1 acquired, 0 executing.
                    _firingsByNode[fire.SchedulerInstanceId] = fire.State != FireInstanceState.Acquired
                        ? existing with { Executing = existing.Executing + 1 }
                        : existing with { Acquired = existing.Acquired + 1 };
                }

                _firingsCounted = firings.Items.Count;
                _firingCountsArePartial = firings.HasMore;
            }
            // No scheduler: _isClustered stays null.
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            // Runs on failure too, so "Last updated" moves forward even when the load errored; it
            // also stamps the time of skipped-nothing loads only, since an overlapping call
            // returns before the try.
            _lastUpdatedAt = DateTimeOffset.UtcNow;
            _isLoading = false;
            _loadingInProgress = false;
        }
    }

    /// <summary>Counts of the given node's firings, with zeros when the node owns none.</summary>
    private int AcquiredOn(string instanceId) =>
        _firingsByNode.TryGetValue(instanceId, out var held) ? held.Acquired : 0;

    private int ExecutingOn(string instanceId) =>
        _firingsByNode.TryGetValue(instanceId, out var held) ? held.Executing : 0;

    /// <summary>
    /// The custom format shows only the hours, minutes and seconds components and drops days. A
    /// 90-second interval gives "00:01:30", and 1 day 2 hours gives "02:00:00". A missing interval
    /// gives an em dash.
    /// </summary>
    private static string FormatInterval(TimeSpan? interval) =>
        interval?.ToString("hh\\:mm\\:ss") ?? "—";

    /// <summary>
    /// Before the first load finishes, the value passed here is still null.
    /// </summary>
    private string FormatLastUpdated(DateTimeOffset? lastUpdatedAt) =>
        Scheduler.FormatInSelectedTimeZone(lastUpdatedAt, "HH:mm:ss");

    /// <summary>
    /// Order matters: unsubscribing first stops new event-driven loads. Cancelling then ends the
    /// pending timer wait before the token source and timer are disposed.
    /// </summary>
    public void Dispose()
    {
        Scheduler.OnSchedulerChanged -= OnSchedulerChanged;
        _refreshLoopCancellation?.Cancel();
        _refreshLoopCancellation?.Dispose();
        _refreshTimer?.Dispose();
    }
}
