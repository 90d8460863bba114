/*
 * Renders the main page of a Quartz scheduler dashboard for the active scheduler, building its
 * markup in code. On initialization it subscribes to the shared scheduler-change event and starts
 * a one-second timer loop that re-counts executing jobs. It then runs a full load that uses the
 * API client to gather totals, per-state trigger counts, paused groups, misfires, cluster nodes
 * and recent admin actions into private fields. The render tree reads only those fields. Lifecycle
 * buttons go through one helper that calls the API, logs the action, shows a toast, refreshes the
 * scheduler list and reloads; Dispose unsubscribes and stops the loop.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Quartz;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Pages;

/// <summary>
/// Served at /quartz; implements IDisposable so the scheduler-change subscription and the refresh
/// timer created in OnInitializedAsync are released when the component goes away.
/// </summary>
[Route("/quartz")]
public class Dashboard : ComponentBase, IDisposable
{
    /// <summary>
    /// Each service below is set by the framework through [Inject] before OnInitializedAsync runs;
    /// the null! initializers only silence nullable warnings.
    /// </summary>
    [Inject]
    private DashboardActionLog ActionLog { get; set; } = null!;
    [Inject]
    private ToastService Toasts { get; set; } = null!;
    [Inject]
    private Microsoft.Extensions.Options.IOptions<QuartzDashboardOptions> Options { get; set; } = null!;
    [Inject]
    private SchedulerAuthorization Authorization { get; set; } = null!;
    [Inject]
    private SchedulerState Scheduler { get; set; } = null!;
    [Inject]
    private IQuartzApiClient Api { get; set; } = null!;

    /// <summary>
    /// Starts true so the first render, which can happen while the initial load is still awaiting,
    /// shows the spinner rather than zeroed counters.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Set only while RefreshCurrentlyExecutingAsync is awaiting its query, so a timer tick cannot
    /// start a second refresh on top of it.
    /// </summary>
    private bool _isRefreshingExecuting;
    /// <summary>
    /// Any non-blank message here makes BuildRenderTree replace the dashboard with the error alert;
    /// LoadDataAsync clears it at its start, while the timer loop and the action helper can set it.
    /// </summary>
    private string? _error;
    private SchedulerStatus _schedulerStatus;
    private int _totalJobs;
    private int _totalTriggers;
    private int _currentlyExecuting;
    private int _errorTriggers;
    private int _nodes;
    private int _unhealthyNodes;
    private int _pausedTriggerGroups;
    private int _pausedJobGroups;
    /// <summary>
    /// Null means the count is unavailable, either because the store threw NotSupportedException or
    /// because no created scheduler is selected; it renders as a dash.
    /// </summary>
    private int? _misfires;
    private bool _storeIsPersistent;
    private bool _storeIsClustered;
    /// <summary>
    /// True only for a non-blank scheduler name whose registry entry is not created; a blank name
    /// leaves it false.
    /// </summary>
    private bool _schedulerIsNotCreated;
    /// <summary>
    /// Taken from the registry entry of the active scheduler; a window hides the node-local buttons
    /// and adds an explanatory paragraph under the status header.
    /// </summary>
    private bool _isWindow;
    private string? _windowTarget;
    private string? _windowDisplayName;
    /// <summary>
    /// Both dialogs are always part of the render tree; these two flags only drive their IsOpen
    /// parameter.
    /// </summary>
    private bool _showShutdownConfirm;
    private bool _showPauseAllPrompt;
    /// <summary>
    /// Created in OnInitializedAsync and disposed in Dispose; cancelling the token source ends the
    /// loop that waits on this timer.
    /// </summary>
    private PeriodicTimer? _executingRefreshTimer;
    private CancellationTokenSource? _executingRefreshCancellation;
    /// <summary>
    /// Filled by LoadDataAsync with one count per entry of HistogramStates and cleared before each
    /// refill.
    /// </summary>
    private readonly Dictionary<TriggerState, int> _triggersByState = new();
    /// <summary>
    /// Holds the entries for the active scheduler found among the log's latest ten, so never more
    /// than ten.
    /// </summary>
    private readonly List<DashboardActionLogEntry> _recentActions = new();

    /// <summary>
    /// Fixes both which states LoadDataAsync queries, one trigger query each, and the row order of
    /// the Trigger states table; a state not listed here is neither counted nor shown.
    /// </summary>
    private static readonly TriggerState[] HistogramStates =
    [
        TriggerState.Normal,
        TriggerState.Paused,
        TriggerState.Blocked,
        TriggerState.Error,
        TriggerState.Complete,
    ];

    /// <summary>
    /// When true, the control bar is not rendered, and ExecuteSchedulerActionAsync also returns
    /// without calling the API.
    /// </summary>
    private bool IsReadOnly => Options.Value.ReadOnly;

    // A node is "unhealthy" for attention purposes if it is overdue (did not check in inside the configured
    // tolerance) or failed. An OK node is not shown as an error.
    private string NodesStatValue =>
        _unhealthyNodes == 0
            ? _nodes.ToString()
            : $"{_nodes} ({_unhealthyNodes} overdue/failed)";

    /// <summary>
    /// Example: 4 nodes with 1 overdue give the value "4 (1 overdue/failed)" and the error colour;
    /// with none unhealthy the value is "4" in info.
    /// </summary>
    private string NodesStatColor =>
        _unhealthyNodes == 0 ? "info" : "error";

    /// <summary>
    /// Example: 2 paused trigger groups and 0 paused job groups read "2 trigger, 0 job"; the colour
    /// is warning whenever either count is non-zero.
    /// </summary>
    private string PausedGroupsStatValue => $"{_pausedTriggerGroups} trigger, {_pausedJobGroups} job";

    private string PausedGroupsStatColor =>
        _pausedTriggerGroups + _pausedJobGroups == 0 ? "info" : "warning";

    // The window is the same one the Recent activity page reads, so this tile and that page cannot
    // disagree about what "recent" means.
    private string MisfiresStatTitle
    {
        get
        {
            // Hours are used from one hour up and minutes below that, with at most one decimal: 36
            // hours reads "36 h", 90 minutes gives TotalHours 1.5 and "1.5 h", and 30 minutes
            // reads "30 min". The invariant culture keeps the decimal separator a dot.
            var retention = Options.Value.HistoryRetention;
            var window = retention.TotalHours >= 1
                ? retention.TotalHours.ToString("0.#", CultureInfo.InvariantCulture) + " h"
                : retention.TotalMinutes.ToString("0.#", CultureInfo.InvariantCulture) + " min";

            return "Misfires (last " + window + ")";
        }
    }

    private string MisfiresStatValue => _misfires?.ToString(CultureInfo.InvariantCulture) ?? "—";

    /// <summary>
    /// A lifted comparison of a null count with zero is false, so an unavailable count stays info,
    /// and only a positive count turns warning.
    /// </summary>
    private string MisfiresStatColor => _misfires > 0 ? "warning" : "info";

    /// <summary>
    /// Returns 0 for a state without an entry, as before the first load or after the not-created
    /// branch clears the dictionary.
    /// </summary>
    private int CountInState(TriggerState state) =>
        _triggersByState.TryGetValue(state, out var count) ? count : 0;

    /// <summary>
    /// The enum name goes into the query string, for example "triggers?state=Paused", and
    /// DashboardLink.To is given that path together with the options.
    /// </summary>
    private string TriggersInStateLink(TriggerState state) =>
        DashboardLink.To(Options.Value, "triggers?state=" + state);

    /// <summary>
    /// Picks one body by priority: loading first, then an error, then the not-created notice, then
    /// the full dashboard. The two dialogs come after the page div in every branch, so they can
    /// open over any body. Sequence numbers are fixed per call site, and each helper method uses
    /// its own range.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");
        builder.AddMarkupContent(2, "<h1>Quartz Dashboard</h1>");

        if (_isLoading)
        {
            builder.OpenComponent<LoadingSpinner>(3);
            builder.CloseComponent();
        }
        else if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(4);
            builder.AddComponentParameter(5, "Message", _error);
            // Retry reruns the whole load, which clears the error before querying again.
            builder.AddComponentParameter(6, "OnRetry", EventCallback.Factory.Create(this, LoadDataAsync));
            builder.CloseComponent();
        }
        else if (_schedulerIsNotCreated)
        {
            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "qz-muted");
            builder.AddMarkupContent(9, " This scheduler is registered but has not been created, so there is nothing to show for it yet. ");
            builder.OpenElement(10, "a");
            builder.AddAttribute(11, "href", DashboardLink.To(Options.Value, "schedulers"));
            builder.AddContent(12, "See every scheduler this process knows about");
            builder.CloseElement();
            builder.AddMarkupContent(13, ". ");
            builder.CloseElement();
        }
        else
        {
            RenderStatusHeader(builder);
            RenderSchedulerControls(builder);
            RenderStatCards(builder);
            RenderTriggerStates(builder);

            // Receives the persistent and clustered flags read from the scheduler details in
            // LoadDataAsync.
            builder.OpenComponent<ExecutionGroups>(122);
            builder.AddComponentParameter(123, "SchedulerName", Scheduler.ActiveSchedulerName);
            builder.AddComponentParameter(124, "Persistent", _storeIsPersistent);
            builder.AddComponentParameter(125, "Clustered", _storeIsClustered);
            builder.CloseComponent();

            RenderRecentActions(builder);
        }

        builder.CloseElement();
        builder.AddMarkupContent(152, "\n\n");

        // Confirming runs the shutdown through ConfirmShutdownAsync; cancelling only closes the
        // dialog.
        builder.OpenComponent<ConfirmDialog>(153);
        builder.AddComponentParameter(154, "IsOpen", _showShutdownConfirm);
        builder.AddComponentParameter(155, "Title", "Shutdown scheduler");
        builder.AddComponentParameter(156, "Message", "Shutdown the active scheduler? Running jobs may be interrupted.");
        builder.AddComponentParameter(157, "OnConfirm", EventCallback.Factory.Create(this, ConfirmShutdownAsync));
        builder.AddComponentParameter(158, "OnCancel", EventCallback.Factory.Create(this, CancelShutdownAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(159, "\n\n");

        builder.OpenComponent<PauseDialog>(160);
        builder.AddComponentParameter(161, "IsOpen", _showPauseAllPrompt);
        builder.AddComponentParameter(162, "Title", "Pause all triggers");
        builder.AddComponentParameter(163, "Message", "Pause every trigger group? Nothing fires until they are resumed.");
        // The pause dialog hands back a reason string, which is why this callback is created with
        // a string argument that feeds PauseAllAsync.
        builder.AddComponentParameter(164, "OnConfirm", EventCallback.Factory.Create<string>(this, PauseAllAsync));
        builder.AddComponentParameter(165, "OnCancel", EventCallback.Factory.Create(this, CancelPauseAllAsync));
        builder.CloseComponent();
    }

    private void RenderStatusHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "qz-row");
        builder.AddMarkupContent(16, "<h2>Scheduler status</h2> ");
        builder.OpenComponent<SchedulerStatusIndicator>(17);
        builder.AddComponentParameter(18, "Status", _schedulerStatus);
        builder.CloseComponent();
        builder.CloseElement();

        // Schedulers that are not windows get only the heading and the status indicator.
        if (!_isWindow)
        {
            return;
        }

        builder.OpenElement(19, "p");
        builder.AddAttribute(20, "class", "qz-muted");
        builder.OpenElement(21, "strong");
        builder.AddContent(22, _windowDisplayName);
        builder.CloseElement();
        builder.AddMarkupContent(23, " is a window onto the store attached as ");
        builder.OpenElement(24, "strong");
        builder.AddContent(25, _windowTarget);
        builder.CloseElement();
        builder.AddMarkupContent(
            26,
            ", not a scheduler this process runs. Scheduling changes — pause, resume, reschedule, trigger now, " +
            "add and delete — are writes to the database the cluster shares, and whichever node picks the work up " +
            "honours them. Starting, standing down, shutting down and interrupting a running job belong to one " +
            "process and are not offered here; reach the node itself through an API or agent target for those. ");
        builder.CloseElement();
    }

    private void RenderSchedulerControls(RenderTreeBuilder builder)
    {
        if (IsReadOnly)
        {
            return;
        }

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "qz-actions qz-scheduler-controls");

        // Start and Standby act on one process, so they are left out for a window; Pause all and
        // Resume all are offered to both kinds.
        if (!_isWindow)
        {
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "class", "qz-button qz-button-primary");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartSchedulerAsync));
            builder.AddContent(33, "Start");
            builder.CloseElement();
            builder.AddMarkupContent(34, " ");
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "type", "button");
            builder.AddAttribute(37, "class", "qz-button");
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StandbySchedulerAsync));
            builder.AddContent(39, "Standby");
            builder.CloseElement();
        }

        builder.OpenElement(40, "button");
        builder.AddAttribute(41, "type", "button");
        builder.AddAttribute(42, "class", "qz-button");
        // Pause all does not pause directly: it only opens the pause dialog, and the pause runs
        // when that dialog confirms.
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PromptPauseAll));
        builder.AddContent(44, "Pause all");
        builder.CloseElement();
        builder.AddMarkupContent(45, " ");
        builder.OpenElement(46, "button");
        builder.AddAttribute(47, "type", "button");
        builder.AddAttribute(48, "class", "qz-button");
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResumeAllAsync));
        builder.AddContent(50, "Resume all");
        builder.CloseElement();

        // Shutdown is also node-local and, like Pause all, only opens a confirmation dialog.
        if (!_isWindow)
        {
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "type", "button");
            builder.AddAttribute(53, "class", "qz-button qz-button-danger");
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PromptShutdown));
            builder.AddContent(55, "Shutdown");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderStatCards(RenderTreeBuilder builder)
    {
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "qz-grid qz-grid-4");

        // The spacer numbers 63, 69, 75 and 81 step by six; each card itself is emitted with the
        // same numbers 58 to 62 from RenderStatCard.
        RenderStatCard(builder, "Total Jobs", _totalJobs.ToString(), "🧩", "info");
        builder.AddMarkupContent(63, " ");
        RenderStatCard(builder, "Total Triggers", _totalTriggers.ToString(), "⏱\uFE0F", "info");
        builder.AddMarkupContent(69, " ");
        RenderStatCard(builder, "Currently Executing", _currentlyExecuting.ToString(), "▶", "success");
        builder.AddMarkupContent(75, " ");
        RenderStatCard(builder, "Error Triggers", _errorTriggers.ToString(), "⚠", "error");
        builder.AddMarkupContent(81, " ");

        // The Nodes and Misfires cards are wrapped in links to the cluster and misfire-history
        // pages; the other cards are not links.
        builder.OpenElement(82, "a");
        builder.AddAttribute(83, "class", "qz-stat-card-link");
        builder.AddAttribute(84, "href", DashboardLink.To(Options.Value, "cluster"));
        RenderStatCard(builder, "Nodes", NodesStatValue, "🖧", NodesStatColor);
        builder.CloseElement();
        builder.AddMarkupContent(90, " ");

        RenderStatCard(builder, "Paused Groups", PausedGroupsStatValue, "⏸", PausedGroupsStatColor);
        builder.AddMarkupContent(96, " ");

        builder.OpenElement(97, "a");
        builder.AddAttribute(98, "class", "qz-stat-card-link");
        builder.AddAttribute(99, "href", DashboardLink.To(Options.Value, "history#misfires"));
        RenderStatCard(builder, MisfiresStatTitle, MisfiresStatValue, "⏰", MisfiresStatColor);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Static because it uses only its arguments; the colour string passes straight to StatCard,
    /// and the callers here supply info, success, error or warning.
    /// </summary>
    private static void RenderStatCard(RenderTreeBuilder builder, string title, string value, string icon, string color)
    {
        builder.OpenComponent<StatCard>(58);
        builder.AddComponentParameter(59, "Title", title);
        builder.AddComponentParameter(60, "Value", value);
        builder.AddComponentParameter(61, "Icon", icon);
        builder.AddComponentParameter(62, "Color", color);
        builder.CloseComponent();
    }

    private void RenderTriggerStates(RenderTreeBuilder builder)
    {
        builder.OpenElement(105, "section");
        builder.AddAttribute(106, "class", "qz-section");
        builder.AddMarkupContent(107, "<h2>Trigger states</h2> ");
        builder.AddMarkupContent(
            108,
            "<p class=\"qz-muted\">Every trigger the scheduler holds, by the state it is in. " +
            "Each count is a link to the triggers that make it up.</p> ");
        builder.OpenElement(109, "table");
        builder.AddAttribute(110, "class", "qz-table");
        builder.AddMarkupContent(111, "<thead><tr><th>State</th> <th>Triggers</th></tr></thead> ");
        builder.OpenElement(112, "tbody");

        // One row per state in HistogramStates order, each count linking to the trigger list
        // filtered to that state; a state with no triggers still gets a row showing 0.
        foreach (var state in HistogramStates)
        {
            builder.OpenElement(113, "tr");
            builder.OpenElement(114, "td");
            builder.OpenComponent<StateIndicator>(115);
            builder.AddComponentParameter(116, "State", state.ToString());
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(117, " ");
            builder.OpenElement(118, "td");
            builder.OpenElement(119, "a");
            builder.AddAttribute(120, "href", TriggersInStateLink(state));
            builder.AddContent(121, CountInState(state));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderRecentActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(126, "section");
        builder.AddAttribute(127, "class", "qz-section");
        builder.AddMarkupContent(128, "<h2>Recent admin actions</h2>");

        // The list is already filtered to the active scheduler, so this message appears even when
        // other schedulers have logged actions.
        if (_recentActions.Count == 0)
        {
            builder.AddMarkupContent(129, "<p class=\"qz-muted\">No actions recorded yet.</p>");
        }
        else
        {
            builder.OpenElement(130, "table");
            builder.AddAttribute(131, "class", "qz-table");
            builder.AddMarkupContent(
                132,
                "<thead><tr><th>Time</th> <th>Action</th> <th>Target</th> <th>Status</th></tr></thead> ");
            builder.OpenElement(133, "tbody");

            foreach (var entry in _recentActions)
            {
                builder.OpenElement(134, "tr");
                builder.OpenElement(135, "td");
                builder.AddContent(136, Scheduler.FormatInSelectedTimeZone(entry.Timestamp, "u"));
                builder.CloseElement();
                builder.AddMarkupContent(137, " ");
                builder.OpenElement(138, "td");
                builder.AddContent(139, entry.Action);
                builder.CloseElement();
                builder.AddMarkupContent(140, " ");
                builder.OpenElement(141, "td");
                builder.AddContent(142, entry.Target);
                builder.CloseElement();
                builder.AddMarkupContent(143, " ");
                builder.OpenElement(144, "td");
                builder.OpenComponent<StateIndicator>(145);
                // Reuses the state indicator for outcomes: a succeeded entry shows as Complete and
                // a failed one as Error.
                builder.AddComponentParameter(146, "State", entry.Succeeded ? "Complete" : "Error");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(147, " ");
            builder.OpenElement(148, "a");
            builder.AddAttribute(149, "class", "qz-details-link");
            builder.AddAttribute(150, "href", DashboardLink.To(Options.Value, "actions"));
            builder.AddContent(151, "View full action log");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The subscription is made before the first load, so a change raised during that load triggers
    /// another one. The loop task is discarded rather than awaited because it runs until Dispose
    /// cancels it; its first tick comes after one second and skips work while the load is still
    /// running.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Scheduler.OnSchedulerChanged += OnSchedulerChanged;
        _executingRefreshCancellation = new CancellationTokenSource();
        _executingRefreshTimer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        _ = RunExecutingRefreshLoopAsync(_executingRefreshCancellation.Token);
        await LoadDataAsync();
    }

    /// <summary>
    /// This is async void because it is an event handler. LoadDataAsync catches its own exceptions,
    /// so nothing escapes it except from the re-render. Both run on the renderer's context, as the
    /// event can be raised off it.
    /// </summary>
    private async void OnSchedulerChanged(object? sender, EventArgs e)
    {
        await InvokeAsync(async () =>
        {
            await LoadDataAsync();
            StateHasChanged();
        });
    }

    private async Task LoadDataAsync()
    {
        // Only these flags and the error count are reset up front; the other counters keep their
        // values until they are overwritten at the end of a successful load or zeroed in the
        // not-created branch.
        _isLoading = true;
        _error = null;
        _errorTriggers = 0;
        _schedulerIsNotCreated = false;

        try
        {
            var schedulerName = Scheduler.ActiveSchedulerName;
            var selected = Scheduler.Find(schedulerName);
            // Find can return null for a name the registry does not hold; then the page is treated
            // as not a window, and the queries below still run against that name.
            _isWindow = selected?.IsWindow == true;
            _windowTarget = selected?.Target;
            _windowDisplayName = selected?.DisplayName;

            // A scheduler the registry knows about but nobody has created yet has no detail, no state and
            // no store to report, so the statistics query would fail on it. Say so and ask the operator to
            // go and look at it rather than dumping an error.
            if (string.IsNullOrWhiteSpace(schedulerName) || (selected is not null && !selected.IsCreated))
            {
                // Trace: a blank name sets this false, so the full layout renders with NotCreated
                // status and zeros; a known but uncreated name sets it true and shows the notice
                // instead.
                _schedulerIsNotCreated = !string.IsNullOrWhiteSpace(schedulerName);
                _schedulerStatus = SchedulerStatus.NotCreated;
                _totalJobs = 0;
                _totalTriggers = 0;
                _currentlyExecuting = 0;
                _nodes = 0;
                _unhealthyNodes = 0;
                _pausedTriggerGroups = 0;
                _pausedJobGroups = 0;
                _misfires = null;
                _storeIsPersistent = false;
                _storeIsClustered = false;
                _triggersByState.Clear();
                _recentActions.Clear();
                return;
            }

            var details = await Api.GetScheduler(schedulerName);
            _schedulerStatus = details.Status;
            _storeIsPersistent = details.Persistent;
            _storeIsClustered = details.Clustered;

            // Each query asks for zero rows, and only its TotalCount is used; a null TotalCount
            // becomes 0 further down.
            var jobs = await Api.QueryJobs(schedulerName, new DashboardJobQuery { Take = 0 });
            var triggers = await Api.QueryTriggers(schedulerName, new DashboardTriggerQuery { Take = 0 });
            var executing = await Api.QueryFireInstances(schedulerName, new DashboardFireInstanceQuery { Take = 0 });

            _triggersByState.Clear();
            // One more trigger query per histogram state, five in all, each filtered by State.
            foreach (var state in HistogramStates)
            {
                var page = await Api.QueryTriggers(
                    schedulerName,
                    new DashboardTriggerQuery { Take = 0, State = state });
                _triggersByState[state] = page.TotalCount ?? 0;
            }

            var pausedTriggerGroups = await Api.QueryTriggerGroups(
                schedulerName,
                new DashboardGroupQuery { Take = 0, Paused = true });

            var pausedJobGroups = await Api.QueryJobGroups(
                schedulerName,
                new DashboardGroupQuery { Take = 0, Paused = true });

            try
            {
                // Counts misfires since the current UTC time minus the retention window, the same
                // span the tile title names; a 24-hour retention counts from 24 hours ago.
                _misfires = await Api.CountMisfires(
                    schedulerName,
                    DateTimeOffset.UtcNow - Options.Value.HistoryRetention);
            }
            catch (NotSupportedException)
            {
                // Counting misfires is optional, so this is expected for some stores.
                _misfires = null;
            }

            var clusterNodes = await Api.QueryClusterNodes(schedulerName);

            // Counters are assigned only after every query has returned; if one throws, the catch
            // sets _error and the render shows the alert instead of these fields.
            _totalJobs = jobs.TotalCount ?? 0;
            _totalTriggers = triggers.TotalCount ?? 0;
            _currentlyExecuting = executing.TotalCount ?? 0;
            // The error tile uses the Error entry of the histogram rather than a separate query.
            _errorTriggers = CountInState(TriggerState.Error);
            _pausedTriggerGroups = pausedTriggerGroups.TotalCount ?? 0;
            _pausedJobGroups = pausedJobGroups.TotalCount ?? 0;
            _nodes = clusterNodes.Count;
            _unhealthyNodes = clusterNodes.Count(node => node.State != ClusterNodeState.OK);

            // Recent actions are re-read only after a successful load of a created scheduler; the
            // not-created branch clears them instead.
            RefreshRecentActions(schedulerName);
        }
        catch (Exception ex)
        {
            // Only the message is kept; the finally still clears the loading flag, so the error
            // alert renders rather than the spinner.
            _error = ex.Message;
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Runs for the component's lifetime: each tick refreshes the executing count on the renderer's
    /// context and re-renders. A cancelled token or a disposed object ends the loop. An
    /// InvalidOperationException skips just that tick, and any other exception is stored as the
    /// page error while the loop goes on.
    /// </summary>
    private async Task RunExecutingRefreshLoopAsync(CancellationToken cancellationToken)
    {
        // Returns if the timer does not exist yet; OnInitializedAsync creates the timer before
        // starting this loop.
        if (_executingRefreshTimer is null)
        {
            return;
        }

        try
        {
            // WaitForNextTickAsync returns false once the timer is disposed and throws
            // OperationCanceledException once the token is cancelled; Dispose does both, and the
            // outer catches absorb either.
            while (await _executingRefreshTimer.WaitForNextTickAsync(cancellationToken))
            {
                try
                {
                    await InvokeAsync(async () =>
                    {
                        await RefreshCurrentlyExecutingAsync();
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
                    // The Blazor renderer may be unavailable during shutdown. The loop should stop soon afterwards.
                }
                catch (Exception ex)
                {
                    _error = ex.Message;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Stop the background refresh loop when the circuit shuts down.
        }
        catch (ObjectDisposedException)
        {
            // The timer may be disposed while the loop is shutting down.
        }
    }

    /// <summary>
    /// Skips the tick while a full load is running, since that load sets the same count, or while
    /// an earlier refresh is still awaiting. A blank scheduler name only zeroes the count.
    /// </summary>
    private async Task RefreshCurrentlyExecutingAsync()
    {
        if (_isLoading || _isRefreshingExecuting)
        {
            return;
        }

        _isRefreshingExecuting = true;
        try
        {
            var schedulerName = Scheduler.ActiveSchedulerName;
            if (string.IsNullOrWhiteSpace(schedulerName))
            {
                _currentlyExecuting = 0;
                return;
            }

            var executing = await Api.QueryFireInstances(
                schedulerName,
                new DashboardFireInstanceQuery { Take = 0 });
            _currentlyExecuting = executing.TotalCount ?? 0;
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _isRefreshingExecuting = false;
        }
    }

    /// <summary>
    /// The lifecycle methods differ only in the API call, the messages and the flags; nodeLocal
    /// marks Start, Standby and Shutdown, the buttons hidden for a window, and is passed on to the
    /// action log.
    /// </summary>
    private Task StartSchedulerAsync() => ExecuteSchedulerActionAsync(
        schedulerName => Api.Start(schedulerName),
        "Started scheduler.",
        actionName: "StartScheduler",
        nodeLocal: true);

    private Task StandbySchedulerAsync() => ExecuteSchedulerActionAsync(
        schedulerName => Api.Standby(schedulerName),
        "Scheduler is in standby.",
        actionName: "StandbyScheduler",
        nodeLocal: true);

    private void PromptPauseAll() => _showPauseAllPrompt = true;

    private Task CancelPauseAllAsync()
    {
        _showPauseAllPrompt = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Closes the dialog before the call; the reason, which may be null, is turned into pause
    /// details by the action log and sent with the pause request.
    /// </summary>
    private Task PauseAllAsync(string? reason)
    {
        _showPauseAllPrompt = false;
        var details = ActionLog.PauseDetailsFor(reason);

        return ExecuteSchedulerActionAsync(
            schedulerName => Api.PauseAllWith(schedulerName, details),
            "Paused all triggers.",
            actionName: "PauseAll");
    }

    private Task ResumeAllAsync() => ExecuteSchedulerActionAsync(
        schedulerName => Api.ResumeAll(schedulerName),
        "Resumed all triggers.",
        actionName: "ResumeAll");

    /// <summary>
    /// preferCurrentScheduler is false only here, so the scheduler refresh after a shutdown
    /// receives no preferred name instead of the name just shut down.
    /// </summary>
    private Task ShutdownSchedulerAsync() => ExecuteSchedulerActionAsync(
        schedulerName => Api.Shutdown(schedulerName),
        "Shutdown scheduler.",
        actionName: "ShutdownScheduler",
        preferCurrentScheduler: false,
        nodeLocal: true);

    private Task PromptShutdown()
    {
        _showShutdownConfirm = true;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The dialog flag is cleared before awaiting, so the dialog closes whether or not the shutdown
    /// succeeds.
    /// </summary>
    private async Task ConfirmShutdownAsync()
    {
        _showShutdownConfirm = false;
        await ShutdownSchedulerAsync();
    }

    private Task CancelShutdownAsync()
    {
        _showShutdownConfirm = false;
        return Task.CompletedTask;
    }

    // Record a lifecycle action and surface it as a toast. Each operation yields a success toast and,
    // on failure, an error toast carrying the exception message.
    private async Task ExecuteSchedulerActionAsync(
        Func<string, ValueTask> operation,
        string successMessage,
        string actionName,
        bool preferCurrentScheduler = true,
        bool nodeLocal = false)
    {
        // Read-only mode or no active scheduler makes the action a silent no-op: nothing is
        // called, logged or toasted.
        var schedulerName = Scheduler.ActiveSchedulerName;
        if (IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return;
        }

        // Marks the point after which the action itself has succeeded, been logged and been
        // announced.
        var completed = false;
        try
        {
            await operation(schedulerName);
            // The success entry is written before LoadDataAsync, whose RefreshRecentActions
            // re-reads the latest log entries, so the table can include this action.
            ActionLog.Record(schedulerName, actionName, schedulerName, true, nodeLocal: nodeLocal);
            Toasts.Success(successMessage);
            completed = true;
            // Starting, standing the scheduler by, or shutting it down changes whether it exists and reports
            // a status, so the available set changes too — just not for every operation.
            await RefreshSchedulersAsync(preferCurrentScheduler ? schedulerName : null);
            // LoadDataAsync catches its own errors, so once completed is true, exceptions reaching
            // the catch below come from RefreshSchedulersAsync or NotifyChanged.
            await LoadDataAsync();
            Scheduler.NotifyChanged();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            // A failed reload after a completed action shows only as the page error.
            if (!completed)
            {
                ActionLog.Record(schedulerName, actionName, schedulerName, false, ex.Message, nodeLocal: nodeLocal);
                Toasts.Error(ex.Message);
            }
        }
    }

    /// <summary>
    /// Replaces the shared list with the names the authorization filter allows, then keeps the
    /// preferred scheduler only if it is found and created. Example: after starting scheduler A, A
    /// stays active if the refreshed list reports it as created; if A is missing or not created,
    /// the default name becomes active.
    /// </summary>
    private async Task RefreshSchedulersAsync(string? preferredSchedulerName)
    {
        var names = await Api.GetSchedulers();
        var filtered = await Authorization.Filter(names);
        Scheduler.AvailableSchedulers = filtered.AsReadOnly();

        var selected = preferredSchedulerName;
        if (Scheduler.Find(selected) is not { IsCreated: true })
        {
            selected = Scheduler.DefaultSchedulerName;
        }

        Scheduler.ActiveSchedulerName = selected;
    }

    private void RefreshRecentActions(string schedulerName)
    {
        _recentActions.Clear();
        // Takes the log's latest ten entries first and then filters them by name, so fewer than
        // ten can show even when this scheduler has more history; names match case-insensitively.
        foreach (var entry in ActionLog.GetLatest(10))
        {
            if (string.Equals(entry.SchedulerName, schedulerName, StringComparison.OrdinalIgnoreCase))
            {
                _recentActions.Add(entry);
            }
        }
    }

    /// <summary>
    /// Unsubscribes first so later scheduler changes stop calling into this component, then cancels
    /// the loop's token before disposing the token source and the timer.
    /// </summary>
    public void Dispose()
    {
        Scheduler.OnSchedulerChanged -= OnSchedulerChanged;

        _executingRefreshCancellation?.Cancel();
        _executingRefreshCancellation?.Dispose();
        _executingRefreshTimer?.Dispose();
    }
}
