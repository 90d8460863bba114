using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Shared;

/// <summary>
/// Every execution group's limit beside how many firings it is running on the scheduler shown,
/// so an operator can see what a group may run, what it is running now, and how much
/// headroom is left.
/// </summary>
/// <remarks>
/// In-flight counts are derived from the firing list rather than read from the scheduler.
/// </remarks>
public class ExecutionGroups : ComponentBase, IDisposable
{
    [Inject]
    private IQuartzApiClient Api { get; set; } = null!;

    // One row per group or rule, in display order.
    private readonly List<GroupRow> _rows = [];

    private ExecutionLimitsDto _limits = new(new Dictionary<string, DashboardExecutionLimit>(), false, true);
    private string? _error;
    private bool _loadingInProgress;

    // True when the firing list came back with a further page, so the counts below were
    // taken from a prefix of the firings rather than all of them.
    private bool _countsArePartial;
    private bool _hasCatchAllRow;
    private bool _hasPrefixRow;
    private bool _nodeScopedLimitsAreCountedClusterWide;
    private int _firingsCounted;

    private bool _hasLoaded;
    private string? _loadedSchedulerName;
    private PeriodicTimer? _refreshTimer;
    private CancellationTokenSource? _refreshLoopCancellation;

    /// <summary>Name of the scheduler to show. Binds in a tab.</summary>
    [Parameter]
    public string? SchedulerName { get; set; }

    /// <summary>
    /// Whether the scheduler keeps its firings across restarts, which decides whether the
    /// counts below cover the whole node set or only this node. Binds in a tab.
    /// </summary>
    [Parameter]
    public bool Persistent { get; set; }

    /// <summary>
    /// Whether the scheduler is part of a cluster. A node-scoped limit is what one node may run,
    /// but a clustered store counts firings across every node, so under a clustered scheduler the
    /// in-flight figure here is larger than what that node can still spend and must not be read as
    /// its headroom. Binds in a tab.
    /// </summary>
    [Parameter]
    public bool Clustered { get; set; }

    /// <summary>
    /// The scope sentence follows Persistent only.
    /// </summary>
    private string ScopeSentence => Persistent
        ? "Counted across the cluster: the job store is persistent, so a firing owned by any node is counted here."
        : "Counted on this node: the job store keeps its firings in memory, so another node's work is not counted here.";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "qz-section");
        builder.AddMarkupContent(2, "<h2>Execution groups</h2>");

        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(3);
            builder.AddComponentParameter(4, nameof(ErrorAlert.Message), _error);
            builder.AddComponentParameter(5, nameof(ErrorAlert.OnRetry), EventCallback.Factory.Create(this, LoadDataAsync));
            builder.CloseComponent();
        }
        else if (!_limits.CanReport)
        {
            builder.AddMarkupContent(6,
                "<p class=\"qz-muted\">This scheduler cannot report execution limits, so what each group may run is unknown here.</p>");
        }
        else if (_rows.Count == 0)
        {
            builder.AddMarkupContent(7,
                "<p class=\"qz-muted\">No execution group is limited and nothing is in flight, so every trigger is free to fire.</p>");
        }
        else
        {
            builder.OpenElement(8, "p");
            builder.AddAttribute(9, "class", "qz-muted");
            builder.AddContent(10, ScopeSentence);
            builder.CloseElement();

            builder.OpenElement(11, "table");
            builder.AddAttribute(12, "class", "qz-table");
            builder.AddMarkupContent(13,
                "<thead><tr><th>Group</th><th>Scope</th><th>Limit</th><th>In flight</th><th>Headroom</th></tr></thead>");

            builder.OpenElement(14, "tbody");
            foreach (GroupRow row in _rows)
            {
                builder.OpenElement(15, "tr");

                builder.OpenElement(16, "td");
                builder.AddContent(17, row.Label);
                if (row.IsDerived)
                {
                    builder.AddMarkupContent(18, "<span class=\"qz-muted\">&nbsp;(from trigger group)</span>");
                }

                if (row.IsCatchAll)
                {
                    builder.AddMarkupContent(19, "<span class=\"qz-muted\">&nbsp;(catch-all)</span>");
                }

                builder.CloseElement();

                builder.OpenElement(20, "td");
                builder.AddContent(21, ScopeOf(row));
                builder.CloseElement();

                builder.OpenElement(22, "td");
                builder.AddContent(23, LimitOf(row));
                // Names the prefix rule or catch-all that supplied an inherited limit.
                if (row.InheritedFrom is { } inheritedFrom)
                {
                    builder.OpenElement(24, "span");
                    builder.AddAttribute(25, "class", "qz-muted");
                    builder.AddContent(26, "\u00A0(");
                    builder.AddContent(27, LabelFor(inheritedFrom));
                    builder.AddContent(28, ")");
                    builder.CloseElement();
                }

                builder.CloseElement();

                builder.OpenElement(29, "td");
                builder.AddContent(30, InFlightOf(row));
                builder.CloseElement();

                builder.OpenElement(31, "td");
                builder.AddContent(32, HeadroomOf(row));
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            if (_hasCatchAllRow)
            {
                builder.AddMarkupContent(33,
                    "<p class=\"qz-muted\"><em>other groups</em> is the ceiling every group with no limit of its own gets, one " +
                    "allowance each rather than one shared between them, so it counts nothing itself.</p>");
            }

            if (_hasPrefixRow)
            {
                builder.AddMarkupContent(34,
                    "<p class=\"qz-muted\">A <em>groups starting with</em> row is the ceiling each group with that prefix gets, one " +
                    "allowance each, so it counts nothing itself. The longest matching prefix wins, and a " +
                    "group's own limit wins over any prefix.</p>");
            }

            if (_nodeScopedLimitsAreCountedClusterWide)
            {
                builder.AddMarkupContent(35,
                    "<p class=\"qz-muted\">A node-scoped limit is what one node may run, while the counts here are the whole " +
                    "cluster's, so its headroom is smaller than what this node can still spend.</p>");
            }

            if (_countsArePartial)
            {
                builder.OpenElement(36, "p");
                builder.AddAttribute(37, "class", "qz-muted");
                builder.AddMarkupContent(38, "The counts are taken from the first ");
                builder.AddContent(39, _firingsCounted);
                builder.AddMarkupContent(40, " firings; there are more in flight.");
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // The timer and loop start once per component instance. The first load comes from
        // OnParametersSetAsync, and later loads come from the five-second ticks.
        _refreshLoopCancellation = new CancellationTokenSource();
        _refreshTimer = new PeriodicTimer(TimeSpan.FromSeconds(5));
        // The task is discarded because the loop catches its own exceptions.
        _ = RunRefreshLoopAsync(_refreshLoopCancellation.Token);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Reload only on the first parameter set or when the scheduler name changes, compared
        // ordinally. A change to Persistent alone re-renders the scope sentence but does not
        // refetch. A change to Clustered takes effect on the next timer tick.
        if (_hasLoaded && string.Equals(_loadedSchedulerName, SchedulerName, StringComparison.Ordinal))
        {
            return;
        }

        _hasLoaded = true;
        _loadedSchedulerName = SchedulerName;
        await LoadDataAsync();
    }

    private async Task RunRefreshLoopAsync(CancellationToken cancellationToken)
    {
        if (_refreshTimer is null)
        {
            return;
        }

        try
        {
            while (await _refreshTimer.WaitForNextTickAsync(cancellationToken))
            {
                try
                {
                    // The timer continuation runs off the renderer's context. InvokeAsync brings
                    // the load and the render back onto it, so they cannot race a parameter-driven
                    // load or the _loadingInProgress flag.
                    await InvokeAsync(async () =>
                    {
                        await LoadDataAsync();
                        StateHasChanged();
                    });
                }
                catch (OperationCanceledException)
                {
                    // Cancellation during teardown ends the loop.
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (InvalidOperationException)
                {
                }
                catch (Exception exception)
                {
                    // Keep the loop running on connection hiccups; show the message only;
                    // the next tick shows the table again once the connection recovers.
                    _error = exception.Message;
                }
            }
        }
        catch (OperationCanceledException)
        {
            // expected during teardown
        }
        catch (ObjectDisposedException)
        {
            // expected during teardown
        }
    }

    private async Task LoadDataAsync()
    {
        // Re-entrancy guard. A retry click or a scheduler change that arrives while another load
        // is awaiting returns at once, so two loads never interleave their writes into _rows.
        // Every caller runs on the renderer's context, so the flag is not read from two threads.
        if (_loadingInProgress)
        {
            return;
        }

        _loadingInProgress = true;
        // Cleared before loading, so a successful tick removes a banner set by an earlier failure.
        _error = null;

        try
        {
            // Cleared at the top so an early return (no scheduler, or a scheduler that cannot
            // report limits) cannot leave the previous scheduler's rows on screen.
            _rows.Clear();
            _limits = new ExecutionLimitsDto(new Dictionary<string, DashboardExecutionLimit>(), false, true);
            _countsArePartial = false;
            _hasCatchAllRow = false;
            _hasPrefixRow = false;
            _nodeScopedLimitsAreCountedClusterWide = false;
            _firingsCounted = 0;

            string? schedulerName = SchedulerName;
            if (string.IsNullOrWhiteSpace(schedulerName))
            {
                return;
            }

            _limits = await Api.GetExecutionLimits(schedulerName);
            if (!_limits.CanReport)
            {
                return;
            }

            // Every state, not only one.
            DashboardFireInstanceQuery query = new() { State = null };
            PagedResult<FireInstanceDto> firings = await Api.QueryFireInstances(schedulerName, query);
            // A new scheduler name came in while this load awaited, and the guard above skipped
            // its load; these firings are the old scheduler's, so the new one is loaded instead.
            if (!string.Equals(schedulerName, SchedulerName, StringComparison.Ordinal))
            {
                _loadingInProgress = false;
                await LoadDataAsync();
                return;
            }

            // This is the size of the returned page only. When HasMore is set, every in-flight
            // figure is a lower bound.
            _firingsCounted = firings.Items.Count;
            _countsArePartial = firings.HasMore;

            BuildRows(_limits, firings.Items);
        }
        catch (Exception exception)
        {
            _error = exception.Message;
        }
        finally
        {
            _loadingInProgress = false;
        }
    }

    private void BuildRows(ExecutionLimitsDto limits, IReadOnlyList<FireInstanceDto> firings)
    {
        // In-flight per group, counted the way the scheduler counts it: a firing whose own
        // group is unset falls into the scheduler's standing group for this trigger.
        Dictionary<string, int> inFlightByKey = new(StringComparer.Ordinal);
        HashSet<string> groupsSeenFiring = new(StringComparer.Ordinal);

        foreach (FireInstanceDto firing in firings)
        {
            string? resolved = ExecutionLimits.ResolveGroupKey(
                firing.ExecutionGroup,
                firing.TriggerKey.Group,
                limits.UsesTriggerGroupWhenUnset);
            string key = AsConfigurationKey(resolved);

            // For example, three firings in "etl" and one resolving to the empty group give etl=3
            // and "_"=1.
            inFlightByKey[key] = inFlightByKey.TryGetValue(key, out int count) ? count + 1 : 1;

            // Marks rows whose key came from the trigger group because the firing had no execution
            // group of its own. The "_" key is excluded because it is the unassigned row, not a
            // derived group.
            if (firing.ExecutionGroup is null && key != "_")
            {
                groupsSeenFiring.Add(key);
            }
        }

        // The union gives a row to every configured limit, even one with nothing in flight, and to
        // every group in flight, even one with no limit.
        HashSet<string> allKeys = new(StringComparer.Ordinal);
        allKeys.UnionWith(limits.Limits.Keys);
        allKeys.UnionWith(inFlightByKey.Keys);

        List<GroupRow> rows = [];

        foreach (string key in allKeys)
        {
            bool isCatchAll = key == "*";
            string? prefix = null;
            // A key counts as a prefix rule only when it is a configured limit. A group seen only
            // in the firing list stays a group row even if its name parses as a prefix key.
            bool isPrefix = limits.Limits.ContainsKey(key) && ExecutionLimits.TryReadPrefixKey(key, out prefix);

            // An own limit leaves inheritedFrom null, so no suffix is shown.
            DashboardExecutionLimit? limit = ResolveLimit(limits, key, out string? inheritedFrom);

            rows.Add(new GroupRow(
                Key: key,
                Label: isPrefix ? $"groups starting with '{prefix}'" : LabelFor(key),
                IsCatchAll: isCatchAll,
                IsPrefix: isPrefix,
                IsDerived: groupsSeenFiring.Contains(key),
                Limit: limit,
                InheritedFrom: inheritedFrom,
                InFlight: inFlightByKey.TryGetValue(key, out int inFlight) ? inFlight : 0));
        }

        // Sort order is kind first (groups, the unassigned row, prefix rules, catch-all), then
        // label ignoring case.
        rows.Sort(static (left, right) =>
        {
            // Groups first, then the unassigned row, then prefix rules, then the catch-all;
            // by label within each.
            int byKind = SortKind(left).CompareTo(SortKind(right));
            return byKind != 0
                ? byKind
                : string.Compare(left.Label, right.Label, StringComparison.OrdinalIgnoreCase);
        });

        _rows.AddRange(rows);

        // This reads the configured limits rather than the rows. The catch-all note appears only
        // when "*" is actually configured.
        _hasCatchAllRow = limits.Limits.ContainsKey("*");
        _hasPrefixRow = rows.Exists(static row => row.IsPrefix);
        // The note applies only when the scheduler is clustered and at least one shown limit is
        // node-scoped.
        _nodeScopedLimitsAreCountedClusterWide = Clustered
            && rows.Exists(static row => row.Limit is { Scope: ExecutionLimitScope.Node });
    }

    private static int SortKind(GroupRow row) =>
        row switch
        {
            { IsCatchAll: true } => 3,
            { IsPrefix: true } => 2,
            _ => row.Key == "_" ? 1 : 0,
        };

    // The restraint a group will obey: its own limit, else the longest prefix rule naming it,
    // else the catch-all. The scheduler defers to the longest rule, so a narrower rule under a
    // broader one shadows it and the broader rule is not the limit here.
    private static DashboardExecutionLimit? ResolveLimit(
        ExecutionLimitsDto limits,
        string key,
        out string? inheritedFrom)
    {
        inheritedFrom = null;

        // A group's own limit wins even when a prefix rule would also match it.
        if (limits.Limits.TryGetValue(key, out DashboardExecutionLimit limit))
        {
            return limit;
        }

        // The unassigned row takes neither a prefix rule nor the catch-all.
        if (key == "_")
        {
            return null;
        }

        // The longest configured key wins. With prefix rules for "etl" and "etl.daily", group
        // "etl.daily.load" takes the "etl.daily" rule.
        string? longestPrefix = null;
        foreach (string configured in limits.Limits.Keys)
        {
            if (ExecutionLimits.TryReadPrefixKey(configured, out string prefix)
                && key.StartsWith(prefix, StringComparison.Ordinal)
                && (longestPrefix is null || configured.Length > longestPrefix.Length))
            {
                longestPrefix = configured;
            }
        }

        if (longestPrefix is not null)
        {
            inheritedFrom = longestPrefix;
            return limits.Limits[longestPrefix];
        }

        // The catch-all applies only when no own limit and no prefix rule matched.
        if (limits.Limits.TryGetValue("*", out DashboardExecutionLimit catchAll))
        {
            inheritedFrom = "*";
            return catchAll;
        }

        return null;
    }

    // The group key maps onto the configuration table's key: the empty group is
    // the standing '_' row; anything else is keyed by its name.
    private static string AsConfigurationKey(string? storageKey) =>
        storageKey == ""
            ? "_"
            : storageKey!;

    private static string LabelFor(string key) =>
        key switch
        {
            "*" => "other groups",
            "_" => "(no execution group)",
            _ => key,
        };

    private static string ScopeOf(GroupRow row) =>
        row.Limit is { } limit ? limit.Scope.ToString() : "—";

    private static string LimitOf(GroupRow row)
    {
        int? cap = row.Limit?.MaxConcurrent;

        // A cap of 0 lets nothing run and is shown apart from null, which means no limit at all.
        return cap switch
        {
            null => "Unlimited",
            0 => "0 (forbidden)",
            _ => cap.Value.ToString(System.Globalization.CultureInfo.InvariantCulture),
        };
    }

    /// <summary>
    /// Rule rows count nothing themselves, so they show a dash rather than 0.
    /// </summary>
    private static string InFlightOf(GroupRow row) =>
        row.IsRule ? "—" : row.InFlight.ToString(System.Globalization.CultureInfo.InvariantCulture);

    private static string HeadroomOf(GroupRow row)
    {
        if (row.IsRule)
        {
            return "—";
        }

        int? cap = row.Limit?.MaxConcurrent;

        // Clamped at zero because in-flight can exceed the cap. With a cap of 2 and 5 in flight
        // this shows 0, not -3.
        return cap is null
            ? "Unlimited"
            : Math.Max(0, cap.Value - row.InFlight).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public void Dispose()
    {
        // Cancel before disposing, so a pending WaitForNextTickAsync ends through cancellation,
        // which the loop absorbs.
        _refreshLoopCancellation?.Cancel();
        _refreshLoopCancellation?.Dispose();
        _refreshTimer?.Dispose();
    }

    private sealed record GroupRow(
        string Key,
        string Label,
        bool IsCatchAll,
        bool IsPrefix,
        bool IsDerived,
        DashboardExecutionLimit? Limit,
        string? InheritedFrom,
        int InFlight)
    {
        /// <summary>
        /// True for a catch-all or prefix rule row, which is a ceiling on every group the rule
        /// bounds rather than a group carrying firings of its own.
        /// </summary>
        public bool IsRule => IsCatchAll || IsPrefix;
    }
}
