/*
 * Renders a Blazor page that lists the firings running on the active scheduler and reloads them
 * once a second. BuildRenderTree draws only from fields that LoadDataAsync fills: the
 * fire-instance list, the paging counts, the error text, the window flag and the last-update time.
 * LoadDataAsync is called by the initial OnInitializedAsync call, the timer loop, the
 * scheduler-changed event, the retry button and each interrupt. A busy flag makes a call that
 * overlaps a running load return at once. Dispose has to run to unhook the event and stop the
 * timer loop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Pages;

/// <summary>
/// Live view of every trigger firing that is executing right now, refreshed every second.
/// The rows come from <c>QueryFireInstances</c> and show the node that runs each firing.
/// The per-firing Interrupt button asks the scheduler to stop the running job, and the
/// scheduler reports back whether the firing was still running.
/// </summary>
[Route("/quartz/executing")]
public class CurrentlyExecuting : ComponentBase, IDisposable
{
    [Inject]
    private IOptions<QuartzDashboardOptions> Options { get; set; } = default!;

    [Inject]
    private DashboardActionLog ActionLog { get; set; } = default!;

    [Inject]
    private ToastService Toasts { get; set; } = default!;

    [Inject]
    private SchedulerState Scheduler { get; set; } = default!;

    [Inject]
    private IQuartzApiClient Api { get; set; } = default!;

    /// <summary>
    /// Cleared and refilled in place on each load, and holds only the page of items that the query
    /// returns.
    /// </summary>
    private readonly List<FireInstanceDto> _fireInstances = [];
    /// <summary>
    /// True only until the first load finishes, since nothing sets it back, so the loading text
    /// shows once and later refreshes replace rows silently.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Re-entrancy guard for LoadDataAsync. Every caller runs on the renderer context and the flag
    /// is set before the first await, so a tick that arrives mid-load is dropped, not queued.
    /// </summary>
    private bool _loadingInProgress;
    private bool _hasMore;
    private int _totalCount;
    private string? _error;
    /// <summary>
    /// Drives the one-second loop; Dispose disposes it, which makes the pending wait return false.
    /// </summary>
    private PeriodicTimer? _refreshTimer;
    /// <summary>
    /// Lets Dispose cancel a wait that is already in progress inside RunRefreshLoopAsync.
    /// </summary>
    private CancellationTokenSource? _refreshLoopCancellation;
    private DateTimeOffset? _lastUpdatedAt;

    // Read from the scheduler list row so the page can decide about the Interrupt control
    // as soon as the scheduler list is loaded.
    private bool _isWindow;

    private bool IsReadOnly => Options.Value.ReadOnly;

    // Interrupting is a control action and disappears in read-only mode, like every other one,
    // and a window never runs the jobs, so it gets no Interrupt button.
    private bool ShowInterrupt => !IsReadOnly && !_isWindow;

    /// <summary>
    /// Eight fixed headers plus Actions when the button is shown; the empty-state cell uses this as
    /// its colspan so it spans exactly the headers rendered.
    /// </summary>
    private int TableColumnCount => ShowInterrupt ? 9 : 8;

    /// <summary>
    /// Sequence numbers are fixed per call site, as render tree diffing expects, so every table row
    /// reuses the same numbers 34 to 85 and rows are matched by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "qz-page-header");
        builder.AddMarkupContent(4, "<h1>Currently Executing</h1>");
        builder.AddMarkupContent(5, "<span class=\"qz-muted\" style=\"font-size: var(--qz-font-size-xs);\">Auto-refreshes every 1s</span>");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "qz-muted");
        builder.AddAttribute(8, "style", "font-size: var(--qz-font-size-xs);");
        builder.AddContent(9, "Last updated: ");
        builder.AddContent(10, FormatLastUpdated(_lastUpdatedAt));
        builder.CloseElement();
        builder.CloseElement();

        // The table below still renders during the first load, so it shows the empty-state row
        // under this text.
        if (_isLoading)
        {
            builder.AddMarkupContent(11, "<p class=\"qz-muted\">Loading currently executing jobs...</p>");
        }

        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(12);
            builder.AddComponentParameter(13, "Message", _error);
            // Retry goes through the same guarded load, and the callback re-renders when it
            // completes.
            builder.AddComponentParameter(14, "OnRetry", EventCallback.Factory.Create(this, LoadDataAsync));
            builder.CloseComponent();
        }

        builder.OpenElement(15, "table");
        builder.AddAttribute(16, "class", "qz-table");

        builder.OpenElement(17, "thead");
        builder.OpenElement(18, "tr");
        builder.AddMarkupContent(19, "<th>Job</th>");
        builder.AddMarkupContent(20, "<th>Trigger</th>");
        builder.AddMarkupContent(21, "<th>Node</th>");
        builder.AddMarkupContent(22, "<th>Execution Group</th>");
        builder.AddMarkupContent(23, "<th>Fire Time</th>");
        builder.AddMarkupContent(24, "<th>Run Time</th>");
        builder.AddMarkupContent(25, "<th>Progress</th>");
        builder.AddMarkupContent(26, "<th>History</th>");
        if (ShowInterrupt)
        {
            builder.AddMarkupContent(27, "<th>Actions</th>");
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(28, "tbody");
        // Also shown when a load failed, because LoadDataAsync clears the list before querying.
        if (_fireInstances.Count == 0)
        {
            builder.OpenElement(29, "tr");
            builder.OpenElement(30, "td");
            builder.AddAttribute(31, "colspan", TableColumnCount);
            builder.AddAttribute(32, "class", "qz-muted");
            builder.AddContent(33, "No jobs currently executing.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            foreach (var fireInstance in _fireInstances)
            {
                builder.OpenElement(34, "tr");

                builder.OpenElement(35, "td");
                // A row without a job key gets an em dash, while the trigger column reads its key
                // on every row without a check.
                if (fireInstance.JobKey is not null)
                {
                    builder.OpenComponent<KeyBadge>(36);
                    builder.AddComponentParameter(37, "GroupName", fireInstance.JobKey.Group);
                    builder.AddComponentParameter(38, "ItemName", fireInstance.JobKey.Name);
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(39, "<span class=\"qz-muted\">&#8212;</span>");
                }
                builder.CloseElement();

                builder.OpenElement(40, "td");
                builder.OpenComponent<KeyBadge>(41);
                builder.AddComponentParameter(42, "GroupName", fireInstance.TriggerKey.Group);
                builder.AddComponentParameter(43, "ItemName", fireInstance.TriggerKey.Name);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(44, "td");
                builder.AddContent(45, fireInstance.SchedulerInstanceId);
                builder.CloseElement();

                builder.OpenElement(46, "td");
                // A null or empty execution group shows an em dash rather than a blank cell.
                builder.AddContent(47, string.IsNullOrEmpty(fireInstance.ExecutionGroup) ? "\u2014" : fireInstance.ExecutionGroup);
                builder.CloseElement();

                builder.OpenElement(48, "td");
                builder.AddContent(49, FormatFireTime(fireInstance.FireTimeUtc));
                builder.CloseElement();

                builder.OpenElement(50, "td");
                builder.AddContent(51, FormatRunTime(fireInstance.FireTimeUtc));
                builder.CloseElement();

                builder.OpenElement(52, "td");
                // The bar and its percentage only appear when the firing reports a progress value;
                // otherwise the cell shows a dash.
                if (fireInstance.Progress is int progress)
                {
                    builder.OpenElement(53, "div");
                    builder.AddAttribute(54, "class", "qz-progress");
                    builder.AddAttribute(55, "role", "progressbar");
                    builder.AddAttribute(56, "aria-valuemin", "0");
                    builder.AddAttribute(57, "aria-valuemax", "100");
                    builder.AddAttribute(58, "aria-valuenow", progress);
                    builder.AddAttribute(59, "aria-label", "Progress");

                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "qz-progress-track");
                    builder.OpenElement(62, "div");
                    builder.AddAttribute(63, "class", "qz-progress-fill");
                    // A progress of 40 gives the fill "width: 40%;".
                    builder.AddAttribute(64, "style", "width: " + progress.ToString() + "%;");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(65, "span");
                    builder.AddAttribute(66, "class", "qz-progress-value");
                    builder.AddContent(67, progress);
                    builder.AddContent(68, "%");
                    builder.CloseElement();

                    builder.CloseElement();

                    // The message is only shown under a bar, so a message without a progress value
                    // is not displayed.
                    if (!string.IsNullOrEmpty(fireInstance.ProgressMessage))
                    {
                        builder.OpenElement(69, "div");
                        builder.AddAttribute(70, "class", "qz-progress-message qz-muted");
                        builder.AddContent(71, fireInstance.ProgressMessage);
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.AddMarkupContent(72, "<span class=\"qz-muted\">&#8212;</span>");
                }
                builder.CloseElement();

                builder.OpenElement(73, "td");
                builder.OpenElement(74, "a");
                builder.AddAttribute(75, "class", "qz-details-link");
                builder.AddAttribute(76, "data-testid", "executing-history-link");
                builder.AddAttribute(77, "title", "This firing gets an execution page of its own once it finishes");
                // Built per row from the trigger key, so every firing of the same trigger links to
                // the same filtered history.
                builder.AddAttribute(78, "href", GetHistoryPathForTrigger(fireInstance.TriggerKey));
                builder.AddContent(79, "Past runs");
                builder.CloseElement();
                builder.CloseElement();

                if (ShowInterrupt)
                {
                    builder.OpenElement(80, "td");
                    builder.OpenElement(81, "button");
                    builder.AddAttribute(82, "type", "button");
                    builder.AddAttribute(83, "class", "qz-button qz-button-danger");
                    // The foreach variable is fresh on each iteration, so each button's lambda
                    // carries its own row's id. The callback re-renders the page after
                    // InterruptAsync finishes.
                    builder.AddAttribute(84, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => InterruptAsync(fireInstance.FireInstanceId)));
                    builder.AddContent(85, "Interrupt");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();

        // For example, with 25 rows returned and a total of 40 this reads "Showing the first 25 of
        // 40 executions."
        if (_hasMore)
        {
            builder.OpenElement(86, "p");
            builder.AddAttribute(87, "class", "qz-muted");
            builder.AddContent(88, "Showing the first ");
            builder.AddContent(89, _fireInstances.Count);
            builder.AddContent(90, " of ");
            builder.AddContent(91, _totalCount);
            builder.AddContent(92, " executions.");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Subscribed before the first load so that a scheduler switch during that load still
        // triggers a reload.
        Scheduler.OnSchedulerChanged += OnSchedulerChanged;

        _refreshLoopCancellation = new CancellationTokenSource();
        _refreshTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        // Started without awaiting; the loop catches its own exceptions. Its first tick comes a
        // second later, so the immediate data comes from the load below.
        _ = RunRefreshLoopAsync(_refreshLoopCancellation.Token);

        await LoadDataAsync();
    }

    /// <summary>
    /// The event handler has to return void. The load and the render go through InvokeAsync because
    /// the event may be raised outside the renderer's context.
    /// </summary>
    private async void OnSchedulerChanged(object? sender, EventArgs e)
    {
        // The load and the render run together, so the page redraws only after the new rows are in
        // place.
        await InvokeAsync(async () =>
        {
            await LoadDataAsync();
            StateHasChanged();
        });
    }

    private async Task RunRefreshLoopAsync(CancellationToken cancellationToken)
    {
        // Only reached if the timer was not created, which OnInitializedAsync does before starting
        // the loop.
        if (_refreshTimer is null)
        {
            return;
        }

        try
        {
            // Returns false once the timer is disposed and throws OperationCanceledException once
            // the token is cancelled. Both end the loop, the latter through the outer catch.
            while (await _refreshTimer.WaitForNextTickAsync(cancellationToken))
            {
                try
                {
                    // LoadDataAsync catches its own errors, so exceptions here come from
                    // InvokeAsync or StateHasChanged, for example after the component has gone
                    // away.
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
                    // Component has been disposed between ticks.
                }
                catch (Exception ex)
                {
                    // The loop keeps running, and the next load clears this because LoadDataAsync
                    // resets _error on entry.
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
        if (_loadingInProgress)
        {
            return;
        }

        _loadingInProgress = true;
        // Cleared on every load, so an earlier error disappears as soon as a later load succeeds.
        _error = null;

        try
        {
            var schedulerName = Scheduler.ActiveSchedulerName;
            // Reset before the await, so a failed query leaves an empty table next to the error
            // instead of stale rows.
            _fireInstances.Clear();
            _hasMore = false;
            _totalCount = 0;
            // A scheduler missing from the list counts as not a window, which keeps the Interrupt
            // column unless the dashboard is read-only.
            _isWindow = Scheduler.Find(schedulerName)?.IsWindow ?? false;

            // With no active scheduler nothing is queried, and the page shows the empty-state row
            // with a total of zero.
            if (!string.IsNullOrWhiteSpace(schedulerName))
            {
                var pagedResult = await Api.QueryFireInstances(
                    schedulerName,
                    new DashboardFireInstanceQuery());
                _fireInstances.AddRange(pagedResult.Items);
                _hasMore = pagedResult.HasMore;
                // When the result carries no total, the number of returned items is used instead.
                _totalCount = pagedResult.TotalCount ?? pagedResult.Items.Count;
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            // Stamped in finally, so "Last updated" advances on failed loads too and the guard is
            // always released.
            _lastUpdatedAt = DateTimeOffset.UtcNow;
            _isLoading = false;
            _loadingInProgress = false;
        }
    }

    // Asks the scheduler to stop the running job. A read-only dashboard has no control
    // actions, so it does not send the request. The scheduler answers with whether it found
    // the firing still running, so a firing that ended between two polls reads as such
    // rather than as a successful stop.
    private async Task InterruptAsync(string fireInstanceId)
    {
        // Repeats the check behind the hidden button, so a click that arrives after the mode
        // changes sends nothing.
        if (IsReadOnly || string.IsNullOrWhiteSpace(Scheduler.ActiveSchedulerName))
        {
            return;
        }

        try
        {
            var interrupted = await Api.InterruptFireInstance(Scheduler.ActiveSchedulerName, fireInstanceId);
            // Both outcomes are logged; the reason text is only set when the scheduler reports the
            // firing was not interrupted.
            ActionLog.Record(Scheduler.ActiveSchedulerName, "InterruptFireInstance", fireInstanceId,
                interrupted, interrupted ? null : "the firing is no longer running on this node");
            if (!interrupted)
            {
                Toasts.Info("Execution " + fireInstanceId + " was not interrupted - it is no longer running on this node.");
            }

            // Reloads so the table reflects the scheduler's state after the request, without
            // waiting for the next tick.
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            // A failed request shows in the page's error alert and is logged with the exception
            // message, but raises no toast.
            _error = ex.Message;
            ActionLog.Record(Scheduler.ActiveSchedulerName, "InterruptFireInstance", fireInstanceId, false, ex.Message);
        }
    }

    /// <summary>
    /// Link to the history filtered to the trigger of this execution row; this is where
    /// <c>Past runs</c> points.
    /// </summary>
    private string GetHistoryPathForTrigger(TriggerKeyDto triggerKey)
    {
        // Escaped so that characters in the group or name, such as spaces or an ampersand, cannot
        // break the query string.
        var triggerText = Uri.EscapeDataString(
            DisplayValueHelper.FormatKey(triggerKey.Group, triggerKey.Name));
        return DashboardLink.To(Options.Value, "history?trigger=" + triggerText);
    }

    private string FormatFireTime(DateTimeOffset? fireTime)
    {
        // Passes the standard "u" pattern and leaves the time zone conversion to SchedulerState.
        return Scheduler.FormatInSelectedTimeZone(fireTime, "u");
    }

    /// <summary>
    /// Run time is measured from the fire time to now on every render, so the one-second refresh
    /// makes it tick. A missing fire time reads "n/a"; a day or more leads with the days, as in
    /// 1.02:03:04.
    /// </summary>
    private static string FormatRunTime(DateTimeOffset? fireTime)
    {
        if (fireTime is null)
        {
            return "n/a";
        }

        // Recomputed on each call against the current UTC time, independent of when the row was
        // loaded.
        var elapsed = DateTimeOffset.UtcNow - fireTime.Value;
        // A fire time later than now shows as 00:00:00 rather than a negative span.
        if (elapsed < TimeSpan.Zero)
        {
            elapsed = TimeSpan.Zero;
        }

        // The hh pattern shows only the hours within a day, so 25 hours would read 01:00:00
        // without the day form and reads 1.01:00:00 with it. Ninety seconds gives 00:01:30.
        return elapsed.ToString(elapsed.Days > 0 ? @"d\.hh\:mm\:ss" : @"hh\:mm\:ss");
    }

    private string FormatLastUpdated(DateTimeOffset? lastUpdatedAt)
    {
        // Uses the same time zone selection as the fire times.
        return Scheduler.FormatInSelectedTimeZone(lastUpdatedAt, "HH:mm:ss");
    }

    public void Dispose()
    {
        // Unhooked first so a scheduler change during disposal does not start another load.
        Scheduler.OnSchedulerChanged -= OnSchedulerChanged;
        // Cancelled before the source is disposed, which ends a pending wait in the loop; the
        // timer is disposed last.
        _refreshLoopCancellation?.Cancel();
        _refreshLoopCancellation?.Dispose();
        _refreshTimer?.Dispose();
    }
}
