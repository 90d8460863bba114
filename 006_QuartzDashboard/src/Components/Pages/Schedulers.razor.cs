/*
 * Renders a table of the schedulers the current user may see and lets them pick one as the active
 * scheduler. On initialization, LoadDataAsync fetches the scheduler headers from the API client
 * and filters them through the authorization service. It then publishes the result to the shared
 * SchedulerState and builds one row per header through LoadRowAsync. LoadRowAsync makes detail
 * calls only for created schedulers, and it catches failures per row so one broken scheduler does
 * not empty the table. BuildRenderTree only reads the row list and the loading and error flags,
 * while SelectAsync writes the chosen name into SchedulerState before navigating.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Pages;

/// <summary>
/// The cross-scheduler overview: every scheduler the process has registered (or that was found in a
/// store attached to the dashboard), one row each. For a scheduler that has been created the row
/// shows its details — status, job store, thread pool, running-since, jobs-executed, node count,
/// version; for one that has not it falls back to the header (name, instance id, origin).
/// Clicking a row selects that scheduler as <see cref="SchedulerState.ActiveSchedulerName"/>
/// and opens the dashboard.
/// </summary>
[Route("/quartz/schedulers")]
public class Schedulers : ComponentBase
{
    /// <summary>
    /// Em dash shown in any cell whose value is unavailable, whether the scheduler is not created,
    /// its detail call failed or the detail lacks that value.
    /// </summary>
    private const string Dash = "\u2014";

    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IOptions<QuartzDashboardOptions> Options { get; set; } = null!;
    [Inject] private SchedulerAuthorization Authorization { get; set; } = null!;
    [Inject] private SchedulerState Scheduler { get; set; } = null!;
    [Inject] private IQuartzApiClient Api { get; set; } = null!;

    /// <summary>
    /// Cleared and refilled on every load, including retries, and kept in the order the filtered
    /// header list returned.
    /// </summary>
    private readonly List<SchedulerRow> _rows = [];
    /// <summary>
    /// Starts true so the first render, which happens before OnInitializedAsync's awaits finish,
    /// already shows the spinner.
    /// </summary>
    private bool _isLoading = true;
    private string? _error;

    /// <summary>
    /// Used both as the link's href and as the navigation target in SelectAsync, so the two cannot
    /// drift apart.
    /// </summary>
    private string DashboardHref => DashboardLink.To(Options.Value, "");

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per call site, as Blazor's diffing expects; when
        // adding elements, give each new call site its own literal instead of computing one.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");
        builder.AddMarkupContent(2,
            "<div class=\"qz-page-header\"><h1>Schedulers</h1>" +
            "<span class=\"qz-muted\" style=\"font-size: var(--qz-font-size-xs);\">" +
            "Every scheduler this process has registered, whether or not one has been built, and every " +
            "scheduler found in a store attached to this dashboard" +
            "</span></div>");

        // Spinner and alert render above the table, but the table is always drawn, so during
        // loading or after a failed load it shows the empty-state row.
        if (_isLoading)
        {
            builder.OpenComponent<LoadingSpinner>(3);
            builder.CloseComponent();
        }

        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(4);
            builder.AddComponentParameter(5, "Message", _error);
            // Retry reruns LoadDataAsync, which resets the error and clears the rows before
            // fetching again.
            builder.AddComponentParameter(6, "OnRetry", EventCallback.Factory.Create(this, LoadDataAsync));
            builder.CloseComponent();
        }

        builder.OpenElement(7, "table");
        builder.AddAttribute(8, "class", "qz-table");
        builder.AddMarkupContent(9,
            "<thead><tr><th>Scheduler</th><th>Origin</th><th>Status</th><th>Job store</th>" +
            "<th>Threads</th><th>Running since</th><th>Jobs executed</th><th>Nodes</th>" +
            "<th>Version</th></tr></thead>");
        builder.OpenElement(10, "tbody");

        // Also reached when authorization filtered out every scheduler, not only when none are
        // registered.
        if (_rows.Count == 0)
        {
            builder.AddMarkupContent(11, "<tr><td colspan=\"9\" class=\"qz-muted\">No schedulers registered.</td></tr>");
        }
        else
        {
            foreach (var row in _rows)
            {
                builder.OpenElement(12, "tr");

                builder.OpenElement(13, "td");
                // Only created schedulers become selectable links; others show their display name
                // as plain text.
                if (row.Header.IsCreated)
                {
                    builder.OpenElement(14, "a");
                    builder.AddAttribute(15, "href", DashboardHref);
                    builder.AddAttribute(16, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(row.Header.SchedulerName)));
                    // Suppresses the browser's default link navigation so SelectAsync can set the
                    // active scheduler first and then navigate itself.
                    builder.AddEventPreventDefaultAttribute(17, "onclick", true);
                    builder.AddContent(18, row.Header.DisplayName);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddContent(19, row.Header.DisplayName);
                }

                var instanceId = row.Header.SchedulerInstanceId;
                if (!string.IsNullOrEmpty(instanceId))
                {
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "qz-muted");
                    builder.AddAttribute(22, "style", "font-size: var(--qz-font-size-xs);");
                    builder.AddContent(23, instanceId);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(25, "td");
                builder.AddContent(26, row.Header.Origin.ToString());
                builder.CloseElement();

                builder.OpenElement(28, "td");
                // A header without a status is shown through the generic state indicator as "Not
                // created".
                if (row.Header.Status is { } status)
                {
                    builder.OpenComponent<SchedulerStatusIndicator>(29);
                    builder.AddComponentParameter(30, "Status", status);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<StateIndicator>(31);
                    builder.AddComponentParameter(32, "State", "Not created");
                    builder.CloseComponent();
                }

                // Set only by LoadRowAsync's catch; shown under the status so the failure sits
                // beside the row it belongs to.
                if (!string.IsNullOrWhiteSpace(row.Error))
                {
                    builder.OpenElement(33, "div");
                    builder.AddAttribute(34, "class", "qz-muted");
                    builder.AddAttribute(35, "style", "font-size: var(--qz-font-size-xs);");
                    builder.AddContent(36, row.Error);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(38, "td");
                // Detail is null for uncreated schedulers and for rows whose detail or node query
                // failed, so every detail column then falls back to Dash.
                if (row.Detail is { } storeDetail)
                {
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "title", storeDetail.JobStoreTypeName);
                    // The full type name stays in the tooltip; for example
                    // "Quartz.Simpl.RAMJobStore, Quartz" is displayed as "RAMJobStore".
                    builder.AddContent(41, ShortTypeName(storeDetail.JobStoreTypeName));
                    builder.CloseElement();
                    builder.OpenElement(43, "span");
                    builder.AddAttribute(44, "class", "qz-tag");
                    builder.AddContent(45, storeDetail.Persistent ? "persistent" : "in-memory");
                    builder.CloseElement();
                    if (storeDetail.Clustered)
                    {
                        builder.AddMarkupContent(46, "<span class=\"qz-tag\">clustered</span>");
                    }
                }
                else
                {
                    builder.AddContent(47, Dash);
                }
                builder.CloseElement();

                builder.OpenElement(49, "td");
                if (row.Detail is { } poolDetail)
                {
                    builder.OpenElement(50, "span");
                    builder.AddAttribute(51, "title", poolDetail.ThreadPoolTypeName);
                    builder.AddContent(52, poolDetail.ThreadPoolSize);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddContent(53, Dash);
                }
                builder.CloseElement();

                builder.OpenElement(55, "td");
                // RunningSince can be null even when detail exists; the value is formatted with
                // the "u" pattern in the user's selected time zone.
                if (row.Detail?.RunningSince is { } runningSince)
                {
                    builder.AddContent(56, Scheduler.FormatInSelectedTimeZone(runningSince, "u"));
                }
                else
                {
                    builder.AddContent(57, Dash);
                }
                builder.CloseElement();

                builder.OpenElement(59, "td");
                if (row.Detail is { } executedDetail)
                {
                    builder.AddContent(60, executedDetail.JobsExecuted);
                }
                else
                {
                    builder.AddContent(61, Dash);
                }
                builder.CloseElement();

                builder.OpenElement(63, "td");
                // Stays null unless LoadRowAsync ran the cluster node query for this scheduler.
                if (row.NodeCount is { } nodeCount)
                {
                    builder.AddContent(64, nodeCount);
                }
                else
                {
                    builder.AddContent(65, Dash);
                }
                builder.CloseElement();

                builder.OpenElement(67, "td");
                if (row.Detail is { } versionDetail)
                {
                    builder.AddContent(68, versionDetail.Version);
                }
                else
                {
                    builder.AddContent(69, Dash);
                }
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        // Closes tbody, table and the page div, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync() => await LoadDataAsync();

    private async Task LoadDataAsync()
    {
        _isLoading = true;
        _error = null;
        try
        {
            _rows.Clear();
            // LoadRowAsync catches its own exceptions, so only this call or the filter can land in
            // the catch below, which always happens before any row is added and leaves the table
            // empty.
            var allSchedulers = await Api.GetSchedulers();
            var schedulers = await Authorization.Filter(allSchedulers);
            // Published before the per-row detail calls, so the shared list of permitted
            // schedulers is set even if every detail call later fails.
            Scheduler.AvailableSchedulers = schedulers.AsReadOnly();
            foreach (var header in schedulers)
            {
                // Rows load sequentially, one awaited chain per scheduler, so total load time
                // grows with the scheduler count.
                _rows.Add(await LoadRowAsync(header));
            }
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _isLoading = false;
        }
    }

    private async Task<SchedulerRow> LoadRowAsync(SchedulerHeaderDto header)
    {
        // Uncreated schedulers get a header-only row without any API call.
        if (!header.IsCreated)
        {
            return new SchedulerRow(header);
        }

        try
        {
            var detail = await Api.GetScheduler(header.SchedulerName);
            int? nodeCount = null;
            // Node counts are only queried for window-local schedulers and for persistent, clustered ones.
            if (header.IsWindow || (detail.Persistent && detail.Clustered))
            {
                // A failure here also discards the detail already fetched, because the catch
                // builds a header-only row.
                var nodes = await Api.QueryClusterNodes(header.SchedulerName);
                nodeCount = nodes.Count;
            }
            return new SchedulerRow(header) { Detail = detail, NodeCount = nodeCount };
        }
        catch (Exception ex)
        {
            // The scheduler was in the list moments ago but the call the page needs failed; keep the
            // row (the header is enough to navigate) and surface the failure beside it.
            return new SchedulerRow(header) { Error = ex.Message };
        }
    }

    private Task SelectAsync(string schedulerName)
    {
        // Set before NavigateTo so the dashboard sees the new active scheduler when it renders.
        Scheduler.ActiveSchedulerName = schedulerName;
        Navigation.NavigateTo(DashboardHref);
        return Task.CompletedTask;
    }

    // Strips the assembly part and the namespace from an assembly-qualified type name.
    private static string ShortTypeName(string typeName)
    {
        // Example: "A.B.C, Asm" has its comma at index 5, leaving "A.B.C"; the last dot is at
        // index 3, so "C" is returned. Input without a comma or dot is returned unchanged.
        var comma = typeName.IndexOf(',', StringComparison.Ordinal);
        var @namespace = comma < 0 ? typeName : typeName[..comma];
        var dot = @namespace.LastIndexOf('.');
        return dot < 0 ? @namespace : @namespace[(dot + 1)..];
    }

    /// <summary>
    /// Per-row snapshot built once in LoadRowAsync; the init-only properties are set through an
    /// object initializer and stay null when not applicable.
    /// </summary>
    private sealed record SchedulerRow(SchedulerHeaderDto Header)
    {
        public SchedulerDetailDto? Detail { get; init; }
        public int? NodeCount { get; init; }
        public string? Error { get; init; }
    }
}
