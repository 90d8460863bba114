/*
 * Renders a paged, filterable execution history for the active Quartz scheduler, with page-level
 * success and duration stats and a misfire list below it. Filter and page state live in the URL
 * query. OnParametersSetAsync copies the query values into the applied fields and calls
 * LoadDataAsync, while the filter controls and the pager write a new URL through
 * UpdateQueryStateAsync instead of loading directly. LoadDataAsync resets all result state, loads
 * cluster nodes once per scheduler, and queries one page of executions. It then queries misfires
 * with the same node and trigger scope and computes the stats. A one-second PeriodicTimer and the
 * scheduler-changed event both rerun that load on the renderer's dispatcher, and Dispose stops
 * both.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Pages;

/// <summary>
/// Routable Blazor page whose markup is built by hand in BuildRenderTree. It implements IDisposable
/// so Dispose can detach the scheduler event and stop the refresh timer when the component goes
/// away.
/// </summary>
[Route("/quartz/history")]
public class History : ComponentBase, IDisposable
{
    /// <summary>
    /// Rows of the current page. Every LoadDataAsync clears and refills them, and NodeOptions,
    /// ComputeAnalytics and the table read them.
    /// </summary>
    private readonly List<DashboardHistoryEntry> _entries = [];
    private bool _isLoading = true;
    private string? _error;
    private int _page = 1;
    /// <summary>
    /// Fixed page size used for Skip and Take in both queries. _currentPageSize is the value handed
    /// to the pager, and each successful history query sets it to this value.
    /// </summary>
    private readonly int _pageSize = 25;
    private int _currentPageSize = 25;
    private int _totalPages = 1;
    private int _totalCount;
    /// <summary>
    /// Counts over the rows of the current page only, not over the whole filtered history.
    /// LoadDataAsync zeroes them before loading and ComputeAnalytics fills them.
    /// </summary>
    private int _pageSuccessCount;
    private int _pageFailureCount;
    /// <summary>
    /// Mean and nearest-rank 95th-percentile durations over the positive durations on the page.
    /// Zero means there were none, and FormatDurationValue renders that as n/a.
    /// </summary>
    private TimeSpan _pageAverageDuration;
    private TimeSpan _pageP95Duration;
    /// <summary>
    /// Text currently in the job and trigger inputs. It can differ from the applied values until
    /// Apply filters navigates.
    /// </summary>
    private string _jobFilter = string.Empty;
    private string _triggerFilter = string.Empty;
    /// <summary>
    /// Filters the last load actually used, taken from the URL or set by the same-URL path.
    /// Queries, the summary line and the stat titles read these, never the typed text.
    /// </summary>
    private string _appliedJobFilter = string.Empty;
    private string _appliedTriggerFilter = string.Empty;
    private string _appliedNodeFilter = string.Empty;
    private string _appliedOutcomeFilter = string.Empty;
    /// <summary>
    /// Misfire rows for the current scope, capped at one page size by MisfireQuery.
    /// _misfiresUnavailable hides the whole section when the misfire query failed or never ran.
    /// </summary>
    private readonly List<DashboardMisfireEntry> _misfires = [];
    /// <summary>
    /// Instance ids from the cluster-node query, kept per scheduler through _clusterNodesLoadedFor.
    /// </summary>
    private readonly List<string> _clusterNodes = [];
    private bool _misfiresUnavailable;

    [Inject] private DashboardActionLog ActionLog { get; set; } = null!;

    [Inject] private ToastService Toasts { get; set; } = null!;

    [Inject] private NavigationManager Navigation { get; set; } = null!;

    [Inject] private IOptions<QuartzDashboardOptions> Options { get; set; } = null!;

    [Inject] private SchedulerState Scheduler { get; set; } = null!;

    [Inject] private IQuartzApiClient Api { get; set; } = null!;

    /// <summary>Deep-link filter for firings of one job; bound to the <c>job</c> query parameter.</summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "job")]
    public string? JobFilterQuery { get; set; }

    /// <summary>Deep-link filter for firings of one trigger; bound to the <c>trigger</c> query parameter.</summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "trigger")]
    public string? TriggerFilterQuery { get; set; }

    /// <summary>Deep-link filter for one node of the cluster; bound to the <c>node</c> query parameter.</summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "node")]
    public string? NodeFilterQuery { get; set; }

    /// <summary>Outcome deep-link filter; wire marker <c>failed</c> means failed after Quartz retries.</summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "outcome")]
    public string? OutcomeFilterQuery { get; set; }

    /// <summary>Page number; bound to the <c>page</c> query parameter.</summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "page")]
    public int? PageQuery { get; set; }

    /// <summary>
    /// True when any applied filter narrows the results. It picks the empty-state wording and,
    /// together with the typed text, decides whether Clear is enabled.
    /// </summary>
    private bool HasFilters => !string.IsNullOrWhiteSpace(_appliedJobFilter)
                               || !string.IsNullOrWhiteSpace(_appliedTriggerFilter)
                               || HasNodeFilter
                               || HasOutcomeFilter;

    /// <summary>Whether the "node" dimension narrowed the history page and the misfire lists.</summary>
    private bool HasNodeFilter => !string.IsNullOrWhiteSpace(_appliedNodeFilter);

    /// <summary>
    /// Only the normalized marker counts. NormalizeOutcome turns any other outcome value into
    /// empty, so outcome=ok means no outcome filter.
    /// </summary>
    private bool HasOutcomeFilter =>
        string.Equals(_appliedOutcomeFilter, FailedFinallyFilter, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Read-only dashboards drop the Actions column, and RunAgainAsync returns without calling the
    /// API.
    /// </summary>
    private bool IsReadOnly => Options.Value.ReadOnly;

    private const string FailedFinallyFilter = "failed";

    /// <summary>
    /// Set when the history query throws NotSupportedException. The table is then replaced by an
    /// explanatory message instead of an error.
    /// </summary>
    private bool _historyUnavailable;
    /// <summary>
    /// Scheduler whose nodes are held in _clusterNodes. It is compared case-insensitively, so a
    /// repeat load for the same scheduler skips the node query.
    /// </summary>
    private string? _clusterNodesLoadedFor;
    private PeriodicTimer? _refreshTimer;
    /// <summary>
    /// Dispose cancels this to end RunRefreshLoopAsync and also disposes the timer.
    /// </summary>
    private CancellationTokenSource? _refreshLoopCancellation;
    /// <summary>
    /// Reentrancy guard. While one load is awaiting the API, a timer tick, scheduler change or
    /// same-URL update that calls LoadDataAsync returns at once instead of clearing the lists
    /// mid-load.
    /// </summary>
    private bool _loadingInProgress;

    protected override Task OnInitializedAsync()
    {
        // Subscribed here and removed in Dispose, so the scheduler state stops calling into the
        // page once it is disposed.
        Scheduler.OnSchedulerChanged += OnSchedulerChanged;
        _refreshLoopCancellation = new CancellationTokenSource();
        _refreshTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        // Started without awaiting, so initialization finishes and OnParametersSetAsync performs
        // the first load. The loop catches its own cancellation and disposal exceptions.
        _ = RunRefreshLoopAsync(_refreshLoopCancellation.Token);
        return Task.CompletedTask;
    }

    protected override async Task OnParametersSetAsync()
    {
        // Page and filter state all come from the URL, so applying filters and paging are real navigations.
        string job = (JobFilterQuery ?? string.Empty).Trim();
        string trigger = (TriggerFilterQuery ?? string.Empty).Trim();
        string node = (NodeFilterQuery ?? string.Empty).Trim();
        // Anything other than failed, in any case, becomes empty. A missing, zero or negative page
        // becomes 1, so page=-3 loads page one.
        string outcome = NormalizeOutcome(OutcomeFilterQuery);
        int page = Math.Max(1, PageQuery ?? 1);

        // The typed inputs are reset to the URL values as well, so a back navigation or deep link
        // shows its filters in the text boxes.
        _jobFilter = job;
        _triggerFilter = trigger;
        _appliedJobFilter = job;
        _appliedTriggerFilter = trigger;
        _appliedNodeFilter = node;
        _appliedOutcomeFilter = outcome;
        _page = page;

        await LoadDataAsync();
    }

    /// <summary>
    /// Async void because it is an event handler. LoadDataAsync catches its own errors, and the
    /// reset, the load and the state change are marshalled onto the renderer's dispatcher since the
    /// event may be raised off it.
    /// </summary>
    private async void OnSchedulerChanged(object? sender, EventArgs e)
    {
        await InvokeAsync(async () =>
        {
            // A scheduler switch starts over at page one.
            _page = 1;
            await LoadDataAsync();
            // Work marshalled through InvokeAsync from an outside event does not re-render by
            // itself, hence the explicit StateHasChanged after the load.
            StateHasChanged();
        });
    }

    private async Task RunRefreshLoopAsync(CancellationToken cancellationToken)
    {
        // OnInitializedAsync creates the timer before starting this loop, so this only guards
        // against a missing timer.
        if (_refreshTimer is null)
        {
            return;
        }

        try
        {
            // Once Dispose cancels the token, WaitForNextTickAsync throws
            // OperationCanceledException, and once the timer is disposed it returns false; either
            // one ends the loop. A tick that lands while a load is still running only hits the
            // _loadingInProgress guard.
            while (await _refreshTimer.WaitForNextTickAsync(cancellationToken))
            {
                try
                {
                    // Each tick reloads the whole view with the current applied filters and page,
                    // roughly once a second.
                    await InvokeAsync(async () =>
                    {
                        await LoadDataAsync();
                        StateHasChanged();
                    });
                }
                catch (OperationCanceledException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException)
                {
                    // Ignore live updates in contexts where a dispatcher cannot be acquired.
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

        // Everything is reset before the API calls so that an early return or exception leaves a
        // consistent view. That means no rows, zero counts, one page, and the misfire section
        // hidden until the misfire query succeeds.
        _loadingInProgress = true;
        _isLoading = true;
        _misfiresUnavailable = true;
        _historyUnavailable = false;
        _error = null;
        _entries.Clear();
        _misfires.Clear();
        _totalCount = 0;
        _totalPages = 1;
        _pageSuccessCount = 0;
        _pageFailureCount = 0;
        _pageAverageDuration = TimeSpan.Zero;
        _pageP95Duration = TimeSpan.Zero;

        try
        {
            string? schedulerName = Scheduler.ActiveSchedulerName;
            // With no active scheduler the load ends here. The finally block clears the flags, and
            // the page shows the empty-history message because _totalCount is zero.
            if (string.IsNullOrWhiteSpace(schedulerName))
            {
                return;
            }

            // Node loading swallows its own failures, so it never stops the history query.
            await LoadClusterNodesAsync(schedulerName);

            PagedResult<DashboardHistoryEntry> executionResult = await Api.QueryExecutions(HistoryQuery(schedulerName, _page));
            _currentPageSize = _pageSize;
            // When the server returns no total, the number of returned items stands in for it.
            // With at most 25 rows that gives one page.
            _totalCount = executionResult.TotalCount ?? executionResult.Items.Count;
            // Example: 60 rows at 25 per page gives ceil(2.4) = 3 pages. Zero rows still gives 1,
            // so the counter never reads page 1 of 0.
            _totalPages = Math.Max(1, (int)Math.Ceiling(_totalCount / (double)_currentPageSize));

            // A page past the end, say page=5 with 3 pages, is clamped to the last page and
            // queried again with Skip 50. The query string is not rewritten.
            if (_page > _totalPages)
            {
                _page = _totalPages;
                executionResult = await Api.QueryExecutions(HistoryQuery(schedulerName, _page));
            }

            // The second query's TotalCount is not read. The total and the page count come from
            // the first query.
            _entries.AddRange(executionResult.Items);

            // Misfires share the page's node and trigger scope and its refresh.
            try
            {
                // Misfires load only after the history query succeeded. When history throws, this
                // block is skipped and the section stays hidden.
                PagedResult<DashboardMisfireEntry> misfirePage = await Api.QueryMisfires(MisfireQuery(schedulerName));
                _misfiresUnavailable = false;
                _misfires.AddRange(misfirePage.Items);
            }
            catch (Exception)
            {
                // A host that cannot list misfires, or a failed misfire query, only leaves the
                // misfire section hidden; the history loaded above still shows.
            }
            // Stats are computed only after a complete load, over whatever rows _entries now
            // holds.
            ComputeAnalytics();
        }
        catch (NotSupportedException)
        {
            // Shown as a fixed explanation without a retry button, unlike other errors.
            _historyUnavailable = true;
        }
        catch (Exception ex)
        {
            // Any other failure shows its message in ErrorAlert, whose retry calls LoadDataAsync
            // again.
            _error = ex.Message;
        }
        finally
        {
            // Cleared in finally, so the early return and the failure paths also let the next load
            // run.
            _isLoading = false;
            _loadingInProgress = false;
        }
    }

    /// <summary>
    /// Loads the scheduler's cluster nodes once per selection, so the node filter can list every node,
    /// not just the nodes that happen to have firings to show. Best-effort: when the nodes cannot be
    /// listed, the filter falls back to the instance ids visible in the loaded entries.
    /// </summary>
    private async Task LoadClusterNodesAsync(string schedulerName)
    {
        // For the same scheduler in any case, the first attempt's nodes are kept, even when that
        // attempt failed and left the list empty.
        if (string.Equals(_clusterNodesLoadedFor, schedulerName, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Recorded before the query, so a failing node query is tried once per scheduler selection
        // instead of on every one-second refresh.
        _clusterNodesLoadedFor = schedulerName;
        _clusterNodes.Clear();

        try
        {
            IReadOnlyList<ClusterNodeDto> nodes = await Api.QueryClusterNodes(schedulerName);
            foreach (ClusterNodeDto node in nodes)
            {
                // Ids are stored as reported. NodeOptions later drops blank ones and
                // case-insensitive duplicates.
                _clusterNodes.Add(node.InstanceId);
            }
        }
        catch (Exception)
        {
            // Non-clustered hosts and unsupported views simply keep the page-entry fallback.
        }
    }

    /// <summary>
    /// Skip is derived from the page: page 3 gives (3 - 1) * 25 = 50, and a page of 0 or below
    /// gives 0. FailedFinally is sent as true or null, never false. The total count is always
    /// requested because paging depends on it.
    /// </summary>
    private DashboardHistoryQuery HistoryQuery(string schedulerName, int page) => new()
    {
        SchedulerName = schedulerName,
        SchedulerInstanceId = NormalizedNodeFilter(),
        JobFilter = _appliedJobFilter,
        TriggerFilter = _appliedTriggerFilter,
        FailedFinally = HasOutcomeFilter ? true : null,
        Skip = (Math.Max(0, page - 1)) * _pageSize,
        Take = _pageSize,
        IncludeTotalCount = true
    };

    /// <summary>
    /// Uses the node and trigger filters but not the job or outcome filters. It sets no Skip, so it
    /// reads up to one page size of misfires whichever history page is shown.
    /// </summary>
    private DashboardMisfireQuery MisfireQuery(string schedulerName) => new()
    {
        SchedulerName = schedulerName,
        SchedulerInstanceId = NormalizedNodeFilter(),
        TriggerFilter = _appliedTriggerFilter,
        Take = _pageSize
    };

    /// <summary>The applied node filter, or null for all nodes, for query objects that treat empty as unset.</summary>
    private string? NormalizedNodeFilter() =>
        string.IsNullOrWhiteSpace(_appliedNodeFilter) ? null : _appliedNodeFilter;

    /// <summary>
    /// Paging keeps every applied filter and changes only the page.
    /// </summary>
    private async Task OnPageChangedAsync(int page)
    {
        await UpdateQueryStateAsync(page, _appliedJobFilter, _appliedTriggerFilter, _appliedNodeFilter, _appliedOutcomeFilter);
    }

    /// <summary>
    /// Apply takes the typed job and trigger text, keeps the node and outcome, and goes back to
    /// page one.
    /// </summary>
    private Task ApplyFiltersAsync() => UpdateQueryStateAsync(1, _jobFilter, _triggerFilter, _appliedNodeFilter, _appliedOutcomeFilter);

    /// <summary>
    /// The dropdowns apply as soon as they change and reset to page one. A null value becomes
    /// empty, which means all nodes or all outcomes.
    /// </summary>
    private Task OnNodeFilterChangedAsync(ChangeEventArgs args) =>
        UpdateQueryStateAsync(1, _appliedJobFilter, _appliedTriggerFilter, args.Value?.ToString() ?? string.Empty, _appliedOutcomeFilter);

    private Task OnOutcomeFilterChangedAsync(ChangeEventArgs args) =>
        UpdateQueryStateAsync(1, _appliedJobFilter, _appliedTriggerFilter, _appliedNodeFilter, args.Value?.ToString() ?? string.Empty);

    private Task ClearFiltersAsync()
    {
        // The inputs are emptied here too, because the same-URL path in UpdateQueryStateAsync sets
        // only the applied fields and would leave typed text behind.
        _jobFilter = string.Empty;
        _triggerFilter = string.Empty;
        return UpdateQueryStateAsync(1, string.Empty, string.Empty, string.Empty, string.Empty);
    }

    private Task UpdateQueryStateAsync(
        int page,
        string? jobFilter,
        string? triggerFilter,
        string? nodeFilter,
        string? outcomeFilter)
    {
        // Normalizing exactly as OnParametersSetAsync does keeps the URL built below equal to the
        // current one whenever the resulting state is unchanged.
        int normalizedPage = Math.Max(1, page);
        string normalizedJobFilter = (jobFilter ?? string.Empty).Trim();
        string normalizedTriggerFilter = (triggerFilter ?? string.Empty).Trim();
        string normalizedNodeFilter = (nodeFilter ?? string.Empty).Trim();
        string normalizedOutcomeFilter = NormalizeOutcome(outcomeFilter);
        string relativeUri = BuildHistoryRelativeUri(
            normalizedPage,
            normalizedJobFilter,
            normalizedTriggerFilter,
            normalizedNodeFilter,
            normalizedOutcomeFilter);
        // The current address is made relative to the app base with its leading slash removed, so
        // it can be compared with the relative URI built above.
        string currentRelativeUri = (DashboardLink.ToBaseRelative(Navigation.Uri, Navigation.BaseUri) ?? string.Empty).TrimStart('/');

        // Navigation to the same URI does not re-run OnParametersSetAsync, so rewriting the URL would silently
        // discard the input the user just made.
        if (PathsEqual(relativeUri, currentRelativeUri))
        {
            // Set directly because no parameter update will follow this path. The typed text
            // fields are left as they are.
            _page = normalizedPage;
            _appliedJobFilter = normalizedJobFilter;
            _appliedTriggerFilter = normalizedTriggerFilter;
            _appliedNodeFilter = normalizedNodeFilter;
            _appliedOutcomeFilter = normalizedOutcomeFilter;
            return LoadDataAsync();
        }

        // replace: true swaps the browser history entry instead of adding one, so filtering and
        // paging add no back-button steps. The changed query parameters then reach
        // OnParametersSetAsync, which loads.
        Navigation.NavigateTo(relativeUri, forceLoad: false, replace: true);
        return Task.CompletedTask;
    }

    /// <summary>Compares the paths case-insensitively and the query strings exactly.</summary>
    private static bool PathsEqual(string left, string right)
    {
        // Splits each URI at its first question mark; without one, the whole string is the path
        // and the query part is empty. Example: History?page=2 equals history?page=2, but
        // history?job=A does not equal history?job=a.
        int leftQuery = left.IndexOf('?');
        int rightQuery = right.IndexOf('?');
        ReadOnlySpan<char> leftPath = leftQuery < 0 ? left.AsSpan() : left.AsSpan(0, leftQuery);
        ReadOnlySpan<char> rightPath = rightQuery < 0 ? right.AsSpan() : right.AsSpan(0, rightQuery);
        ReadOnlySpan<char> leftSuffix = leftQuery < 0 ? default : left.AsSpan(leftQuery);
        ReadOnlySpan<char> rightSuffix = rightQuery < 0 ? default : right.AsSpan(rightQuery);

        return leftPath.Equals(rightPath, StringComparison.OrdinalIgnoreCase)
               && leftSuffix.SequenceEqual(rightSuffix);
    }

    /// <summary>
    /// Trims, compares case-insensitively and returns the lowercase marker, so FAILED and a padded
    /// failed both normalize to failed.
    /// </summary>
    private static string NormalizeOutcome(string? value) =>
        string.Equals(value?.Trim(), FailedFinallyFilter, StringComparison.OrdinalIgnoreCase)
            ? FailedFinallyFilter
            : string.Empty;

    private string BuildHistoryRelativeUri(
        int page,
        string jobFilter,
        string triggerFilter,
        string nodeFilter,
        string outcomeFilter)
    {
        // Parameters are added in a fixed order and only when set, and page 1 is left out, so the
        // same state always yields the same string; the PathsEqual check relies on that. Example:
        // page 2 with job a b gives history?page=2&job=a%20b before DashboardLink.To.
        List<string> query = [];
        if (page > 1)
        {
            query.Add("page=" + page.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        if (!string.IsNullOrWhiteSpace(jobFilter))
        {
            query.Add("job=" + Uri.EscapeDataString(jobFilter));
        }

        if (!string.IsNullOrWhiteSpace(triggerFilter))
        {
            query.Add("trigger=" + Uri.EscapeDataString(triggerFilter));
        }

        if (!string.IsNullOrWhiteSpace(nodeFilter))
        {
            query.Add("node=" + Uri.EscapeDataString(nodeFilter));
        }

        if (!string.IsNullOrWhiteSpace(outcomeFilter))
        {
            query.Add("outcome=" + Uri.EscapeDataString(outcomeFilter));
        }

        return query.Count == 0
            ? DashboardLink.To(Options.Value, "history")
            : DashboardLink.To(Options.Value, "history?" + string.Join("&", query));
    }

    /// <summary>
    /// Example: job orders, no trigger, node n1 and the failed outcome read Job: orders · Any
    /// trigger · Node: n1 · Failed after retries.
    /// </summary>
    private string BuildFilterSummary()
    {
        string jobFilter = string.IsNullOrWhiteSpace(_appliedJobFilter)
            ? "Any job"
            : "Job: " + _appliedJobFilter;
        string triggerFilter = string.IsNullOrWhiteSpace(_appliedTriggerFilter)
            ? "Any trigger"
            : "Trigger: " + _appliedTriggerFilter;
        string outcomeFilter = HasOutcomeFilter ? "Failed after retries" : "Any outcome";
        return $"{jobFilter} · {triggerFilter} · Node: {NodeScopeLabel()} · {outcomeFilter}";
    }

    /// <summary>
    /// Failed with no retry scheduled.
    /// </summary>
    private static bool FailedFinally(DashboardHistoryEntry entry) =>
        !entry.Succeeded && !entry.RetryScheduled;

    /// <summary>The firing's outcome as a status label.</summary>
    private static string StatusLabel(DashboardHistoryEntry entry)
    {
        if (entry.Succeeded)
        {
            return "Complete";
        }

        // A failure with a retry scheduled reads as retrying. Only a failure without one reads
        // Failed, matching FailedFinally.
        return entry.RetryScheduled ? "Failed (retrying)" : "Failed";
    }

    private async Task RunAgainAsync(DashboardHistoryEntry entry)
    {
        string? schedulerName = Scheduler.ActiveSchedulerName;
        // Checked here as well as in the render, where the button appears only when the dashboard
        // is not read-only.
        if (IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return;
        }

        string target = DisplayValueHelper.FormatKey(entry.JobGroup, entry.JobName);
        try
        {
            // The refresh that follows shows the new firing when the job is quick; the 1s poll catches it
            // when it is slow.
            await Api.TriggerJob(schedulerName, new JobKeyDto(entry.JobGroup, entry.JobName), null);
            // The action log records success as soon as the trigger call returns, before the
            // refresh runs.
            ActionLog.Record(schedulerName, "TriggerJob", target, true, null, false);
            Toasts.Success($"Triggered job {target}.");
            // This reload clears _error, including one left by an earlier failed Run again.
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            // Surfaced, not swallowed: a trigger failure must be visible alongside the history it retries.
            _error = ex.Message;
            ActionLog.Record(schedulerName, "TriggerJob", target, false, ex.Message, false);
            Toasts.Error(ex.Message);
        }
    }

    /// <summary>The node scope shown in the filter summary.</summary>
    private string NodeScopeLabel() => HasNodeFilter ? _appliedNodeFilter : "all nodes";

    /// <summary>Stat titles say which scope they measure, so a narrowed node never reads as the whole story.</summary>
    private string ScopedStatTitle(string measure) =>
        HasNodeFilter ? $"{measure} (page, {_appliedNodeFilter})" : $"{measure} (page)";

    /// <summary>
    /// Every node the history can be scoped to: the scheduler's cluster nodes, the instance ids visible
    /// in the loaded page, and the active filter, so a deep link never dead-ends behind a dropdown
    /// that lost the value.
    /// </summary>
    private List<string> NodeOptions()
    {
        // The order of the sources decides which spelling wins for ids that differ only in case:
        // cluster nodes first, then page rows, then the applied filter.
        List<string> nodes = [];
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);
        foreach (string node in _clusterNodes)
        {
            if (!string.IsNullOrWhiteSpace(node) && seen.Add(node))
            {
                nodes.Add(node);
            }
        }

        foreach (DashboardHistoryEntry entry in _entries)
        {
            if (!string.IsNullOrWhiteSpace(entry.SchedulerInstanceId) && seen.Add(entry.SchedulerInstanceId))
            {
                nodes.Add(entry.SchedulerInstanceId);
            }
        }

        // Adds the deep-linked node even when no loaded source knows it, so the select can still
        // show the applied value.
        if (HasNodeFilter && seen.Add(_appliedNodeFilter))
        {
            nodes.Add(_appliedNodeFilter);
        }

        // Sorted case-insensitively so the dropdown order does not shift as different pages load.
        nodes.Sort(StringComparer.OrdinalIgnoreCase);
        return nodes;
    }

    /// <summary>The Node column reads "—" for rows without a node.</summary>
    private static string NodeLabel(string? schedulerInstanceId) =>
        string.IsNullOrWhiteSpace(schedulerInstanceId) ? "—" : schedulerInstanceId;

    /// <summary>
    /// Zero or negative durations read n/a; ComputeAnalytics also skips them. Examples: 250 ms, 1.5
    /// s, and 90 seconds as 0:01:30 in the general short format.
    /// </summary>
    private static string FormatDurationValue(TimeSpan duration)
    {
        if (duration <= TimeSpan.Zero)
        {
            return "n/a";
        }

        if (duration < TimeSpan.FromSeconds(1))
        {
            return duration.TotalMilliseconds.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " ms";
        }

        if (duration < TimeSpan.FromMinutes(1))
        {
            return duration.TotalSeconds.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " s";
        }

        return duration.ToString("g", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Deep link to the single firing's detail page.</summary>
    private string ExecutionPath(string entryId) =>
        DashboardLink.To(Options.Value, "history/" + Uri.EscapeDataString(entryId));

    /// <summary>The row time in the dashboard's selected zone.</summary>
    private string FormatFiredAt(DateTimeOffset? firedAtUtc) =>
        Scheduler.FormatInSelectedTimeZone(firedAtUtc, "u");

    private string GetSuccessRateText()
    {
        // The rate covers the rows on this page. Three successes and one failure give 0.75, shown
        // as a percentage with one decimal, and an empty page reads n/a.
        int displayed = _pageSuccessCount + _pageFailureCount;
        if (displayed == 0)
        {
            return "n/a";
        }

        double rate = (double)_pageSuccessCount / displayed;
        return rate.ToString("P1", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Every row counts as a success or a failure, but only positive durations feed the average and
    /// P95. So rows without a recorded duration still move the success rate but leave the timings
    /// untouched.
    /// </summary>
    private void ComputeAnalytics()
    {
        List<TimeSpan> durations = [];
        _pageSuccessCount = 0;
        _pageFailureCount = 0;
        _pageAverageDuration = TimeSpan.Zero;
        _pageP95Duration = TimeSpan.Zero;

        foreach (DashboardHistoryEntry entry in _entries)
        {
            if (entry.Succeeded)
            {
                _pageSuccessCount++;
            }
            else
            {
                _pageFailureCount++;
            }

            if (entry.Duration > TimeSpan.Zero)
            {
                durations.Add(entry.Duration);
            }
        }

        if (durations.Count == 0)
        {
            return;
        }

        durations.Sort();
        // The average is taken over ticks and rounded to whole ticks. Sorting first is needed for
        // the rank lookup below.
        _pageAverageDuration = TimeSpan.FromTicks((long)Math.Round(durations.Average(x => x.Ticks)));

        // Nearest-rank P95: rank ⌈0.95 · n⌉, one-based.
        int p95Index = (int)Math.Ceiling(durations.Count * 0.95) - 1;
        // Examples: 10 durations give ceil(9.5) - 1 = index 9, the longest, and 1 duration gives
        // ceil(0.95) - 1 = index 0. The clamp keeps the index inside the list.
        p95Index = Math.Clamp(p95Index, 0, durations.Count - 1);
        _pageP95Duration = durations[p95Index];
    }

    /// <summary>
    /// Sequence numbers are fixed per call site. Each helper opens a region so its own numbering
    /// can start at 0 without clashing with the caller's.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");
        builder.AddMarkupContent(2, "<h1>Execution History</h1>");
        RenderFilters(builder, 3);

        // The page counter and filter summary appear only after a successful load, so they never
        // show beside a spinner, error or unavailable message.
        if (!_isLoading && string.IsNullOrWhiteSpace(_error) && !_historyUnavailable)
        {
            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "class", "qz-muted");
            builder.AddContent(12, $"Page {_page} / {_totalPages} · Showing {_entries.Count} row(s) · Total {_totalCount} row(s)");
            builder.CloseElement();
            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "class", "qz-muted");
            builder.AddContent(15, BuildFilterSummary());
            builder.CloseElement();
        }

        // The order of the branches matters: loading wins over everything, then the
        // unavailable-host message, then the error, then the empty state.
        if (_isLoading)
        {
            builder.OpenComponent<LoadingSpinner>(20);
            builder.CloseComponent();
        }
        else if (_historyUnavailable)
        {
            builder.AddMarkupContent(21,
                "<p class=\"qz-muted\" data-testid=\"history-unavailable\">"
                + "This scheduler runs in another process and its Quartz HTTP API does not serve execution "
                + "history. Upgrade that host to read what it has run here.</p>");
        }
        else if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(22);
            builder.AddComponentParameter(23, "Message", _error);
            builder.AddComponentParameter(24, "OnRetry", EventCallback.Factory.Create(this, LoadDataAsync));
            builder.CloseComponent();
        }
        else if (_totalCount == 0)
        {
            // The empty state is decided by _totalCount, not the row count. Its wording depends on
            // whether any applied filter is set.
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "qz-muted");
            builder.AddContent(27, HasFilters
                ? "No execution history matched the current filters."
                : "No execution history yet. Run a job to populate history.");
            builder.CloseElement();
        }
        else
        {
            RenderStats(builder, 30);
            RenderHistoryTable(builder, 31);

            builder.OpenComponent<Pagination>(32);
            builder.AddComponentParameter(33, "TotalItems", _totalCount);
            // The pager gets the page size recorded by the last load. It reports clicks to
            // OnPageChangedAsync, which navigates instead of loading.
            builder.AddComponentParameter(34, "PageSize", _currentPageSize);
            builder.AddComponentParameter(35, "CurrentPage", _page);
            builder.AddComponentParameter(36, "OnPageChanged", EventCallback.Factory.Create<int>(this, OnPageChangedAsync));
            builder.CloseComponent();
        }

        // The misfire section renders below the history branches whenever the load finished
        // without error and the misfire query succeeded.
        if (!_isLoading && string.IsNullOrWhiteSpace(_error) && !_misfiresUnavailable)
        {
            RenderMisfires(builder, 40);
        }

        builder.CloseElement();
    }

    private void RenderFilters(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-live-filters");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "qz-live-filter-grid");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "qz-form-group");
        builder.AddMarkupContent(6, "<label class=\"qz-form-label\" for=\"history-job-filter\">Job filter</label>");
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "id", "history-job-filter");
        builder.AddAttribute(9, "class", "qz-input qz-input-mono");
        builder.AddAttribute(10, "placeholder", "group.name or fragment");
        // The text inputs bind only to the typed fields, so onchange updates them without loading.
        // SetUpdatesAttributeName tells the renderer that the browser updates value.
        builder.AddAttribute(11, "value", BindConverter.FormatValue(_jobFilter));
        builder.AddAttribute(12, "onchange", EventCallback.Factory.CreateBinder(this, value => _jobFilter = value ?? string.Empty, _jobFilter));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "qz-form-group");
        builder.AddMarkupContent(15, "<label class=\"qz-form-label\" for=\"history-trigger-filter\">Trigger filter</label>");
        builder.OpenElement(16, "input");
        builder.AddAttribute(17, "id", "history-trigger-filter");
        builder.AddAttribute(18, "class", "qz-input qz-input-mono");
        builder.AddAttribute(19, "placeholder", "group.name or fragment");
        builder.AddAttribute(20, "value", BindConverter.FormatValue(_triggerFilter));
        builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, value => _triggerFilter = value ?? string.Empty, _triggerFilter));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "qz-form-group");
        builder.AddMarkupContent(24, "<label class=\"qz-form-label\" for=\"history-node-filter\">Node</label>");
        builder.OpenElement(25, "select");
        builder.AddAttribute(26, "id", "history-node-filter");
        builder.AddAttribute(27, "class", "qz-select");
        // The select shows the applied node, so it follows the URL. The empty option stands for
        // all nodes.
        builder.AddAttribute(28, "value", _appliedNodeFilter);
        builder.AddAttribute(29, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnNodeFilterChangedAsync));
        builder.OpenElement(30, "option");
        builder.AddAttribute(31, "value", string.Empty);
        builder.AddContent(32, "All nodes");
        builder.CloseElement();
        // Every option reuses sequence numbers 33 to 35, which is how the renderer diffs elements
        // repeated in a loop.
        foreach (string node in NodeOptions())
        {
            builder.OpenElement(33, "option");
            builder.AddAttribute(34, "value", node);
            builder.AddContent(35, node);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "qz-form-group");
        builder.AddMarkupContent(38, "<label class=\"qz-form-label\" for=\"history-outcome-filter\">Outcome</label>");
        builder.OpenElement(39, "select");
        builder.AddAttribute(40, "id", "history-outcome-filter");
        builder.AddAttribute(41, "class", "qz-select");
        builder.AddAttribute(42, "value", _appliedOutcomeFilter);
        builder.AddAttribute(43, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnOutcomeFilterChangedAsync));
        builder.OpenElement(44, "option");
        builder.AddAttribute(45, "value", string.Empty);
        builder.AddContent(46, "All outcomes");
        builder.CloseElement();
        builder.OpenElement(47, "option");
        builder.AddAttribute(48, "value", FailedFinallyFilter);
        builder.AddContent(49, "Failed after retries");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "qz-actions qz-group-actions");
        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "type", "button");
        builder.AddAttribute(54, "class", "qz-button qz-button-primary");
        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFiltersAsync));
        builder.AddContent(56, "Apply filters");
        builder.CloseElement();
        builder.AddMarkupContent(57, " ");
        builder.OpenElement(58, "button");
        builder.AddAttribute(59, "type", "button");
        builder.AddAttribute(60, "class", "qz-button");
        builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFiltersAsync));
        // Clear stays enabled while any filter is applied or any text is typed, even text that was
        // never applied.
        builder.AddAttribute(62, "disabled",
            !HasFilters && string.IsNullOrWhiteSpace(_jobFilter) && string.IsNullOrWhiteSpace(_triggerFilter));
        builder.AddContent(63, "Clear");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderStats(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-grid qz-grid-4");
        RenderStatCard(builder, 2, ScopedStatTitle("Success rate"), GetSuccessRateText(), "✔", "success");
        RenderStatCard(builder, 3, ScopedStatTitle("Failures"), _pageFailureCount.ToString(), "⚠", "error");
        RenderStatCard(builder, 4, ScopedStatTitle("Avg duration"), FormatDurationValue(_pageAverageDuration), "⏱\uFE0F", "info");
        RenderStatCard(builder, 5, ScopedStatTitle("P95 duration"), FormatDurationValue(_pageP95Duration), "📈", "info");
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void RenderStatCard(RenderTreeBuilder builder, int sequence, string title, string value, string icon, string color)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<StatCard>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "Icon", icon);
        builder.AddComponentParameter(4, "Color", color);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void RenderKeyBadge(RenderTreeBuilder builder, int sequence, string groupName, string itemName)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<KeyBadge>(0);
        builder.AddComponentParameter(1, "GroupName", groupName);
        builder.AddComponentParameter(2, "ItemName", itemName);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderHistoryTable(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "qz-table");
        builder.OpenElement(2, "thead");
        builder.OpenElement(3, "tr");
        builder.AddMarkupContent(4,
            "<th>Job</th><th>Trigger</th><th>Node</th><th>Fired</th><th>Duration</th><th>Status</th><th>Error</th>");
        // The header and each row add the Actions cell under the same read-only check, which keeps
        // the columns aligned.
        if (!IsReadOnly)
        {
            builder.AddMarkupContent(5, "<th>Actions</th>");
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(6, "tbody");
        foreach (DashboardHistoryEntry entry in _entries)
        {
            builder.OpenElement(7, "tr");

            builder.OpenElement(8, "td");
            RenderKeyBadge(builder, 9, entry.JobGroup, entry.JobName);
            builder.CloseElement();

            builder.OpenElement(10, "td");
            RenderKeyBadge(builder, 11, entry.TriggerGroup, entry.TriggerName);
            builder.CloseElement();

            builder.OpenElement(12, "td");
            builder.AddAttribute(13, "class", "qz-table-cell-mono qz-history-node");
            builder.AddContent(14, NodeLabel(entry.SchedulerInstanceId));
            builder.CloseElement();

            builder.OpenElement(15, "td");
            string? entryId = entry.EntryId;
            // Rows without an entry id show the fired time as plain text. Otherwise it links to
            // the detail page, with the id escaped as one path segment.
            if (!string.IsNullOrEmpty(entryId))
            {
                builder.OpenElement(16, "a");
                builder.AddAttribute(17, "class", "qz-details-link");
                builder.AddAttribute(18, "data-testid", "history-execution-link");
                builder.AddAttribute(19, "href", ExecutionPath(entryId));
                builder.AddContent(20, FormatFiredAt(entry.FiredAtUtc));
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(21, FormatFiredAt(entry.FiredAtUtc));
            }

            builder.CloseElement();

            builder.OpenElement(22, "td");
            builder.AddContent(23, FormatDurationValue(entry.Duration));
            builder.CloseElement();

            builder.OpenElement(24, "td");
            builder.OpenComponent<StateIndicator>(25);
            builder.AddComponentParameter(26, "State", StatusLabel(entry));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(27, "td");
            builder.AddContent(28, entry.ExceptionMessage);
            builder.CloseElement();

            if (!IsReadOnly)
            {
                builder.OpenElement(29, "td");
                // Run again appears only for failures with no retry scheduled. The lambda captures
                // this row's entry for the click.
                if (FailedFinally(entry))
                {
                    builder.OpenElement(30, "button");
                    builder.AddAttribute(31, "type", "button");
                    builder.AddAttribute(32, "class", "qz-button qz-button-primary");
                    builder.AddAttribute(33, "data-testid", "history-run-again");
                    builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunAgainAsync(entry)));
                    builder.AddContent(35, "Run again");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderMisfires(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "id", "misfires");
        builder.AddAttribute(2, "class", "qz-section qz-misfires");
        builder.AddMarkupContent(3, "<h2>Misfires</h2>");
        builder.AddMarkupContent(4,
            "<p class=\"qz-muted\">Firings that did not happen. Nothing ran, so these never appear above: a misfire is one "
            + "the scheduler missed, whose misfire instruction decided what happened instead, and an "
            + "overlap is one the trigger's overlap policy skipped because its last firing still ran.</p>");

        // An empty list still renders the heading and explanation. The sentence names the node
        // scope when a node filter is applied.
        if (_misfires.Count == 0)
        {
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "class", "qz-muted");
            builder.AddContent(7, "No misfires recorded");
            builder.AddContent(8, HasNodeFilter ? " for this node." : ".");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(9, "table");
            builder.AddAttribute(10, "class", "qz-table");
            builder.AddMarkupContent(11,
                "<thead><tr><th>Trigger</th><th>Job</th><th>Node</th><th>Missed firing</th><th>Noticed</th><th>Reason</th></tr></thead>");
            builder.OpenElement(12, "tbody");
            foreach (DashboardMisfireEntry misfire in _misfires)
            {
                builder.OpenElement(13, "tr");

                builder.OpenElement(14, "td");
                RenderKeyBadge(builder, 15, misfire.TriggerGroup, misfire.TriggerName);
                builder.CloseElement();

                builder.OpenElement(16, "td");
                JobKeyDto? jobKey = misfire.JobKey;
                // A misfire may carry no job key, and then the cell shows a dash.
                if (jobKey is not null)
                {
                    RenderKeyBadge(builder, 17, jobKey.Group, jobKey.Name);
                }
                else
                {
                    builder.AddMarkupContent(18, "<span class=\"qz-muted\">&#8212;</span>");
                }

                builder.CloseElement();

                builder.OpenElement(19, "td");
                builder.AddAttribute(20, "class", "qz-table-cell-mono qz-misfire-node");
                builder.AddContent(21, NodeLabel(misfire.SchedulerInstanceId));
                builder.CloseElement();

                builder.OpenElement(22, "td");
                builder.AddContent(23, FormatFiredAt(misfire.ScheduledFireTimeUtc));
                builder.CloseElement();

                builder.OpenElement(24, "td");
                builder.AddContent(25, FormatFiredAt(misfire.MisfiredAtUtc));
                builder.CloseElement();

                builder.OpenElement(26, "td");
                builder.AddAttribute(27, "class", "qz-misfire-reason");
                // Only the Overlap reason reads Overlap; every other reason value is shown as
                // Misfire.
                builder.AddContent(28, misfire.Reason == MisfireReason.Overlap ? "Overlap" : "Misfire");
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    public void Dispose()
    {
        // Unsubscribes first, then cancels and disposes the token source and disposes the timer.
        // The null checks cover a Dispose that runs before OnInitializedAsync created them.
        Scheduler.OnSchedulerChanged -= OnSchedulerChanged;
        _refreshLoopCancellation?.Cancel();
        _refreshLoopCancellation?.Dispose();
        _refreshTimer?.Dispose();
    }
}
