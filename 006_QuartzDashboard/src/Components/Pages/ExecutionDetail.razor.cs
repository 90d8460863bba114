/*
 * Routed Blazor page that fetches one recorded execution of the active scheduler and renders it as
 * a detail table, followed by its captured log. OnParametersSetAsync, the scheduler-change handler
 * and the error alert's retry button all go through LoadDataAsync. LoadDataAsync resets the page
 * state, calls Api.GetExecution and fills exactly one outcome: an entry, an unavailable flag, an
 * error, or nothing. BuildRenderTree then picks one branch from those fields. A load counter keeps
 * a slow, superseded request from overwriting the entry of a newer one. The subscription made in
 * OnInitialized is removed in Dispose.
 */
using System.Globalization;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Options;

using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Pages;

/// <summary>
/// Shows one captured execution: who ran, when, how it ended and the log it buffered while it did.
/// </summary>
[Route("/quartz/history/{EntryId}")]
public class ExecutionDetail : ComponentBase, IDisposable
{
    [Inject]
    IOptions<QuartzDashboardOptions> Options { get; set; } = default!;

    [Inject]
    SchedulerState Scheduler { get; set; } = default!;

    [Inject]
    IQuartzApiClient Api { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render, which happens before the first load finishes, shows the
    /// spinner instead of a premature "not found" message.
    /// </summary>
    bool _isLoading = true;

    /// <summary>Route parameter: the execution id.</summary>
    [Parameter]
    public string EntryId { get; set; } = string.Empty;

    /// <summary>
    /// Holds the message of an unexpected exception from the load; any non-blank value switches the
    /// page to the error alert.
    /// </summary>
    string? _error;

    /// <summary>
    /// True when the scheduler's Quartz HTTP API does not serve single executions.
    /// </summary>
    bool _historyUnavailable;

    /// <summary>
    /// A null entry after a finished, error-free load means "not found". That includes the case
    /// where no scheduler is active or EntryId is blank, because the load then returns without
    /// fetching.
    /// </summary>
    DashboardHistoryEntry? _entry;

    /// <summary>Counts loads, so an older load answered after a newer one drops its entry.</summary>
    int _loads;

    /// <summary>
    /// The sequence numbers are literal constants the renderer uses to match output between
    /// renders. Each call keeps its own number, so added calls need fresh unused numbers rather
    /// than a renumbering of the rest.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");
        builder.AddMarkupContent(2, "<h1>Execution</h1>");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "qz-row");
        builder.OpenElement(5, "a");
        builder.AddAttribute(6, "class", "qz-details-link");
        builder.AddAttribute(7, "href", DashboardLink.To(Options.Value, "history"));
        builder.AddContent(8, "Back to execution history");
        builder.CloseElement();
        builder.CloseElement();

        // The branches are tested in priority order: loading, unsupported API, error, missing
        // entry, and finally the entry itself. LoadDataAsync clears every field at the start, so
        // no branch shows leftovers from an earlier load.
        if (_isLoading)
        {
            builder.OpenComponent<LoadingSpinner>(9);
            builder.CloseComponent();
        }
        else if (_historyUnavailable)
        {
            builder.AddMarkupContent(10,
                "<p class=\"qz-muted\" data-testid=\"execution-unavailable\">"
                + "This scheduler runs in another process and its Quartz HTTP API does not serve single executions. "
                + "Upgrade that host to read an execution's captured log here.</p>");
        }
        else if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(11);
            builder.AddComponentParameter(12, "Message", _error);
            // Retry reruns the same load. An EventCallback bound to this component re-renders it
            // once the returned task completes.
            builder.AddComponentParameter(13, "OnRetry", EventCallback.Factory.Create(this, LoadDataAsync));
            builder.CloseComponent();
        }
        else if (_entry is null)
        {
            builder.AddMarkupContent(14,
                "<p class=\"qz-muted\" data-testid=\"execution-not-found\">"
                + "Execution not found. It may have been trimmed from the history since the listing was read.</p>");
        }
        else
        {
            builder.OpenElement(15, "table");
            builder.AddAttribute(16, "class", "qz-table");
            builder.OpenElement(17, "tbody");

            builder.OpenElement(18, "tr");
            builder.AddMarkupContent(19, "<th>Job</th>");
            builder.OpenElement(20, "td");
            builder.OpenComponent<KeyBadge>(21);
            builder.AddComponentParameter(22, "GroupName", _entry.JobGroup);
            builder.AddComponentParameter(23, "ItemName", _entry.JobName);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(25, "tr");
            builder.AddMarkupContent(26, "<th>Trigger</th>");
            builder.OpenElement(27, "td");
            builder.OpenComponent<KeyBadge>(28);
            builder.AddComponentParameter(29, "GroupName", _entry.TriggerGroup);
            builder.AddComponentParameter(30, "ItemName", _entry.TriggerName);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "tr");
            builder.AddMarkupContent(33, "<th>Node</th>");
            builder.OpenElement(34, "td");
            builder.AddAttribute(35, "class", "qz-table-cell-mono");
            builder.AddContent(36, _entry.SchedulerInstanceId);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(38, "tr");
            builder.AddMarkupContent(39, "<th>Fired</th>");
            builder.OpenElement(40, "td");
            builder.AddContent(41, Scheduler.FormatInSelectedTimeZone(_entry.FiredAtUtc, "u"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(43, "tr");
            builder.AddMarkupContent(44, "<th>Duration</th>");
            builder.OpenElement(45, "td");
            builder.AddContent(46, FormatDuration(_entry.Duration));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(48, "tr");
            builder.AddMarkupContent(49, "<th>Status</th>");
            builder.OpenElement(50, "td");
            builder.OpenComponent<StateIndicator>(51);
            builder.AddComponentParameter(52, "State", StatusLabel(_entry));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(54, "tr");
            builder.AddMarkupContent(55, "<th>Attempt</th>");
            builder.OpenElement(56, "td");
            builder.AddContent(57, AttemptLabel(_entry));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(59, "tr");
            builder.AddMarkupContent(60, "<th>Error</th>");
            builder.OpenElement(61, "td");
            // An empty or null exception message shows a dash, so successful runs still get a
            // filled cell.
            builder.AddContent(62, string.IsNullOrEmpty(_entry.ExceptionMessage) ? "—" : _entry.ExceptionMessage);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(63, "<h2>Captured log</h2>");
            // An empty log gets an explanatory message instead of an empty pre block.
            if (string.IsNullOrEmpty(_entry.Log))
            {
                builder.AddMarkupContent(64,
                    "<p class=\"qz-muted\" data-testid=\"execution-no-log\">"
                    + "No log lines were captured for this execution. A scheduler keeps them when it calls "
                    + "<code>UseExecutionLogCapture()</code>.</p>");
            }
            else
            {
                builder.OpenElement(65, "pre");
                builder.AddAttribute(66, "class", "qz-execution-log");
                builder.AddAttribute(67, "data-testid", "execution-log");
                // AddContent writes the log as encoded text, so its markup-like characters show
                // literally. The pre element keeps its line breaks.
                builder.AddContent(68, _entry.Log);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Subscribes once per component instance; Dispose removes the same handler.
        Scheduler.OnSchedulerChanged += OnSchedulerChanged;
    }

    /// <summary>
    /// Runs on the first render and again whenever EntryId changes, for example when the same page
    /// instance navigates to a different history entry.
    /// </summary>
    protected override async Task OnParametersSetAsync() => await LoadDataAsync();

    /// <summary>
    /// Handler for the scheduler's change event, so it must be async void. An exception escaping it
    /// is not observed by any caller, and LoadDataAsync catches everything for that reason. The
    /// reload and the redraw go through InvokeAsync because the event can fire off the renderer's
    /// dispatcher.
    /// </summary>
    async void OnSchedulerChanged(object? sender, EventArgs e)
    {
        // Both the reload and the explicit StateHasChanged run inside InvokeAsync. A redraw is
        // needed because no event callback triggers one for this path.
        await InvokeAsync(async () =>
        {
            await LoadDataAsync();
            StateHasChanged();
        });
    }

    async Task LoadDataAsync()
    {
        // Each load takes the next number and keeps it. If load 1 is still awaiting when load 2
        // starts, load 1 later sees _loads == 2 and discards its entry.
        var load = ++_loads;
        // Clearing every outcome field first means a previous entry or error never lingers while
        // the new request is in flight.
        _isLoading = true;
        _error = null;
        _historyUnavailable = false;
        _entry = null;

        try
        {
            var schedulerName = Scheduler.ActiveSchedulerName;
            if (string.IsNullOrWhiteSpace(schedulerName) || string.IsNullOrWhiteSpace(EntryId))
            {
                // The early return still passes through finally, so loading ends with _entry null
                // and the page shows the not-found text.
                return;
            }

            // A null result from the API, which the code accepts, also ends in the not-found
            // branch.
            var entry = await Api.GetExecution(schedulerName, EntryId);
            if (load == _loads)
            {
                _entry = entry;
            }
        }
        catch (NotSupportedException)
        {
            // The API client signals an unsupported endpoint with NotSupportedException; this
            // catch separates it from real failures before the general catch.
            _historyUnavailable = true;
        }
        catch (Exception ex)
        {
            // Only the message is kept for display; the exception itself is not rethrown, so the
            // async void caller never sees it.
            _error = ex.Message;
        }
        finally
        {
            // Runs on every path (success, early return or exception), so the spinner always goes
            // away.
            _isLoading = false;
        }
    }

    /// <summary>
    /// Complete for a successful run; a failed run is marked as retrying when a retry is scheduled.
    /// </summary>
    static string StatusLabel(DashboardHistoryEntry entry)
    {
        // A successful run reads Complete even if RetryScheduled is set; the retry flag only
        // matters for failures.
        if (entry.Succeeded)
        {
            return "Complete";
        }

        return entry.RetryScheduled ? "Failed (retrying)" : "Failed";
    }

    /// <summary>Which firing this entry records: the regular fire, or a JobRetry attempt.</summary>
    static string AttemptLabel(DashboardHistoryEntry entry) => entry.RetryAttempt == 0
        ? "the regular fire"
        : "retry " + entry.RetryAttempt.ToString(CultureInfo.InvariantCulture);

    /// <summary>How long the (last) execution ran:
    /// milliseconds, seconds or minutes depending on the magnitude.</summary>
    static string FormatDuration(TimeSpan duration)
    {
        // A zero or negative duration is treated as unknown and shown as "n/a".
        if (duration <= TimeSpan.Zero)
        {
            return "n/a";
        }

        if (duration < TimeSpan.FromSeconds(1))
        {
            // Sub-second values use up to three decimals with trailing zeros dropped, e.g. 250.5
            // ms gives "250.5 ms" and 12 ms gives "12 ms".
            return duration.TotalMilliseconds.ToString("0.###", CultureInfo.InvariantCulture) + " ms";
        }

        if (duration < TimeSpan.FromMinutes(1))
        {
            // Values under a minute use up to two decimals, e.g. 12.5 s gives "12.5 s".
            return duration.TotalSeconds.ToString("0.##", CultureInfo.InvariantCulture) + " s";
        }

        // A minute or longer uses the general short TimeSpan pattern, e.g. 90 seconds gives
        // "0:01:30".
        return duration.ToString("g", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Unsubscribing stops the scheduler event from reloading a page that has been disposed, and
    /// keeps the subscription from holding the page reachable.
    /// </summary>
    public void Dispose() => Scheduler.OnSchedulerChanged -= OnSchedulerChanged;
}
