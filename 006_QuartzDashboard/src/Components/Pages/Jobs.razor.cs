/*
 * Shows the Quartz jobs of the active scheduler one page at a time, grouped by group name, with
 * group and name filters kept in the "group" and "name" query-string values. OnParametersSetAsync
 * reads those values into the filters and calls LoadDataAsync, which fetches the page of jobs, the
 * paused state of every job group and the pause details of paused groups on the page. Pause,
 * resume, trigger and delete, per job or per group, go through the ExecuteMutatingActionAsync
 * helpers, which record to the action log, show a toast and reload. Pause and delete first open a
 * dialog whose pending state is kept in fields until confirm or cancel. The page subscribes to
 * scheduler changes in OnInitialized and unsubscribes in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Pages;

/// <summary>
/// The render tree is built by hand; the job-group and job-row sequence numbers are fixed per code
/// position, so every group section and row in a loop reuses the same numbers.
/// </summary>
[Route("/quartz/jobs")]
public class Jobs : ComponentBase, IDisposable
{
    /// <summary>
    /// Holds only the rows of the current page; every load clears it first, and a failed load
    /// leaves it empty.
    /// </summary>
    private readonly List<JobKeyDto> _jobs = new();
    /// <summary>
    /// Looked up exactly, as _groupPauses and the group-wide actions match names, since group names
    /// differing only in case are different groups.
    /// </summary>
    private readonly Dictionary<string, string> _groupStates = new(StringComparer.Ordinal);
    /// <summary>
    /// Filled only for groups that are both shown on the current page and reported as paused; a
    /// missing entry gives PauseNote a null pause.
    /// </summary>
    private readonly Dictionary<string, PauseInfo> _groupPauses = new(StringComparer.Ordinal);
    /// <summary>
    /// Non-null exactly while the pause dialog is open; holds the call to run with the reason the
    /// user types.
    /// </summary>
    private Func<string, Task>? _pauseAction;
    private string _pauseTitle = string.Empty;
    private string _pauseMessage = string.Empty;
    /// <summary>
    /// Set by a failed load or a failed action; while not loading, a non-blank value replaces the
    /// list with the error alert until the next load clears it.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Count across all pages, given to Pagination, unlike _jobs.Count, which is only the current
    /// page.
    /// </summary>
    private int _totalJobs;
    /// <summary>
    /// Starts true so the spinner shows until the first load ends.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// One-based; PageQuery turns it into a skip count.
    /// </summary>
    private int _currentPage = 1;
    private readonly int _pageSize = 25;
    /// <summary>
    /// Trimmed group filter; empty means no group filter.
    /// </summary>
    private string _filter = string.Empty;
    private string _nameFilter = string.Empty;
    /// <summary>
    /// False until the first OnParametersSetAsync, so the first call always loads even when the
    /// query matches the empty filters.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Counts loads, so one that a newer load overtook while it awaited the API drops what it
    /// fetched instead of adding it to the newer load's rows.
    /// </summary>
    private int _loads;
    private bool _showDeleteConfirm;
    /// <summary>
    /// Display form of the key shown in the delete dialog; empty before any prompt.
    /// </summary>
    private string _pendingDeleteKey = string.Empty;
    /// <summary>
    /// Group and name sent to the delete call when the dialog is confirmed.
    /// </summary>
    private string? _pendingDeleteGroup;
    private string? _pendingDeleteName;

    /// <summary>
    /// Compared after trimming with _filter, so a query that only adds spaces does not reload.
    /// </summary>
    [Parameter]
    [SupplyParameterFromQuery(Name = "group")]
    public string? GroupQuery { get; set; }

    [Parameter]
    [SupplyParameterFromQuery(Name = "name")]
    public string? NameQuery { get; set; }

    [Inject]
    private DashboardActionLog ActionLog { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private ToastService Toasts { get; set; } = default!;

    [Inject]
    private IOptions<QuartzDashboardOptions> Options { get; set; } = default!;

    [Inject]
    private SchedulerState Scheduler { get; set; } = default!;

    [Inject]
    private IQuartzApiClient Api { get; set; } = default!;

    /// <summary>
    /// When set, the action buttons and Actions column are not rendered, and every action method
    /// returns before calling the API.
    /// </summary>
    private bool IsReadOnly => Options.Value.ReadOnly;

    private bool HasFilters => _filter.Length > 0 || _nameFilter.Length > 0;

    /// <summary>
    /// LINQ GroupBy keeps the order in which groups first appear on the page and compares group
    /// names exactly.
    /// </summary>
    private IEnumerable<IGrouping<string, JobKeyDto>> GroupedJobs => _jobs.GroupBy(job => job.Group);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Filters always render, then exactly one of spinner, error, empty message or grouped
        // list, in that order of priority, then both dialogs, whose visibility is passed in as
        // IsOpen.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");
        builder.AddMarkupContent(2, "<h1>Jobs</h1>\n");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "qz-actions qz-group-actions qz-job-filters");
        builder.OpenComponent<SearchFilter>(5);
        builder.AddComponentParameter(6, "Id", "job-filter-group");
        builder.AddComponentParameter(7, "Placeholder", "Filter by group");
        builder.AddComponentParameter(8, "Value", _filter);
        builder.AddComponentParameter(9, "OnFilterChanged", EventCallback.Factory.Create<string>(this, OnFilterChangedAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n");
        builder.OpenComponent<SearchFilter>(11);
        builder.AddComponentParameter(12, "Id", "job-filter-name");
        builder.AddComponentParameter(13, "Placeholder", "Filter by name");
        builder.AddComponentParameter(14, "Value", _nameFilter);
        builder.AddComponentParameter(15, "OnFilterChanged", EventCallback.Factory.Create<string>(this, OnNameFilterChangedAsync));
        builder.CloseComponent();
        builder.CloseElement();

        if (_isLoading)
        {
            builder.OpenComponent<LoadingSpinner>(16);
            builder.CloseComponent();
        }
        else if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(17);
            builder.AddComponentParameter(18, "Message", _error);
            // Retry reloads with the current filters and page.
            builder.AddComponentParameter(19, "OnRetry", EventCallback.Factory.Create(this, LoadDataAsync));
            builder.CloseComponent();
        }
        else if (_jobs.Count == 0)
        {
            builder.OpenElement(20, "p");
            builder.AddAttribute(21, "class", "qz-muted");
            // With filters set, an empty result means nothing matched rather than no jobs at all.
            builder.AddContent(22, HasFilters ? "No jobs matched the current filters." : "No jobs found.");
            builder.CloseElement();
        }
        else
        {
            foreach (var group in GroupedJobs)
            {
                RenderGroup(builder, group);
            }

            // Only rendered when the page has rows, so a page with no rows shows no pager.
            builder.OpenComponent<Pagination>(110);
            builder.AddComponentParameter(111, "TotalItems", _totalJobs);
            builder.AddComponentParameter(112, "PageSize", _pageSize);
            builder.AddComponentParameter(113, "CurrentPage", _currentPage);
            builder.AddComponentParameter(114, "OnPageChanged", EventCallback.Factory.Create<int>(this, OnPageChangedAsync));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.AddMarkupContent(115, "\n");

        builder.OpenComponent<ConfirmDialog>(116);
        builder.AddComponentParameter(117, "IsOpen", _showDeleteConfirm);
        builder.AddComponentParameter(118, "Title", "Delete job");
        // Built from the key stored by PromptDelete.
        builder.AddComponentParameter(119, "Message", "Delete " + _pendingDeleteKey + "? This cannot be undone.");
        builder.AddComponentParameter(120, "OnConfirm", EventCallback.Factory.Create(this, ConfirmDeleteAsync));
        builder.AddComponentParameter(121, "OnCancel", EventCallback.Factory.Create(this, CancelDeleteAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(122, "\n");

        builder.OpenComponent<PauseDialog>(123);
        // Open exactly while a pause action is pending.
        builder.AddComponentParameter(124, "IsOpen", _pauseAction != null);
        builder.AddComponentParameter(125, "Title", _pauseTitle);
        builder.AddComponentParameter(126, "Message", _pauseMessage);
        builder.AddComponentParameter(127, "OnConfirm", EventCallback.Factory.Create<string>(this, ConfirmPauseAsync));
        builder.AddComponentParameter(128, "OnCancel", EventCallback.Factory.Create(this, CancelPauseAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Renders one group: header with name, state and pause note, group-wide buttons unless
    /// read-only, then a table with one row per job of this group on the current page.
    /// </summary>
    private void RenderGroup(RenderTreeBuilder builder, IGrouping<string, JobKeyDto> group)
    {
        builder.OpenElement(23, "section");
        builder.AddAttribute(24, "class", "qz-section");

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "qz-row");
        builder.OpenElement(27, "h2");
        builder.AddContent(28, group.Key);
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n");
        builder.OpenComponent<StateIndicator>(30);
        // Shows "Unknown" for a group that QueryJobGroups did not list.
        builder.AddComponentParameter(31, "State", GetGroupState(group.Key));
        builder.CloseComponent();
        builder.AddMarkupContent(32, "\n");
        builder.OpenComponent<PauseNote>(33);
        builder.AddComponentParameter(34, "Pause", _groupPauses.GetValueOrDefault(group.Key));
        builder.CloseComponent();
        builder.CloseElement();

        if (!IsReadOnly)
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "qz-actions qz-group-actions");
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "class", "qz-button");
            // Pause group only opens the pause dialog; Resume group and Trigger group act at once
            // without confirmation.
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PromptPauseGroup(group.Key)));
            builder.AddContent(41, "Pause group");
            builder.CloseElement();
            builder.AddMarkupContent(42, "\n");
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "type", "button");
            builder.AddAttribute(45, "class", "qz-button");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ResumeGroup(group.Key)));
            builder.AddContent(47, "Resume group");
            builder.CloseElement();
            builder.AddMarkupContent(48, "\n");
            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "type", "button");
            builder.AddAttribute(51, "class", "qz-button qz-button-primary");
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TriggerGroup(group.Key)));
            builder.AddContent(53, "Trigger group");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(54, "table");
        builder.AddAttribute(55, "class", "qz-table qz-entity-table");
        builder.OpenElement(56, "thead");
        builder.OpenElement(57, "tr");
        builder.AddMarkupContent(58, "<th class=\"qz-col-key\">Job</th>\n");
        builder.AddMarkupContent(59, "<th class=\"qz-col-details\">Details</th>");
        // Shown under the same condition as the actions cell in RenderJobRow, so header and body
        // keep the same column count.
        if (!IsReadOnly)
        {
            builder.AddMarkupContent(60, "<th class=\"qz-col-actions\">Actions</th>");
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(61, "\n");

        builder.OpenElement(62, "tbody");
        foreach (var job in group)
        {
            RenderJobRow(builder, job.Group, job.Name);
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The whole row acts as a link: a click, or Enter or Space while it has focus, opens the job's
    /// detail page.
    /// </summary>
    private void RenderJobRow(RenderTreeBuilder builder, string jobGroup, string jobName)
    {
        builder.OpenElement(63, "tr");
        builder.AddAttribute(64, "class", "qz-row-link");
        builder.AddAttribute(65, "tabindex", "0");
        builder.AddAttribute(66, "role", "link");
        builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToJob(jobGroup, jobName)));
        builder.AddAttribute(68, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => OnJobRowKeyDown(args, jobGroup, jobName)));

        builder.OpenElement(69, "td");
        builder.AddAttribute(70, "class", "qz-col-key");
        builder.OpenComponent<KeyBadge>(71);
        builder.AddComponentParameter(72, "GroupName", jobGroup);
        builder.AddComponentParameter(73, "ItemName", jobName);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(74, "\n");

        builder.OpenElement(75, "td");
        builder.AddAttribute(76, "class", "qz-col-details");
        builder.OpenElement(77, "a");
        builder.AddAttribute(78, "class", "qz-details-link");
        builder.AddAttribute(79, "href", GetJobDetailPath(jobGroup, jobName));
        // Stops the row's own click and key handlers from also navigating when the link is used.
        builder.AddEventStopPropagationAttribute(80, "onclick", true);
        builder.AddEventStopPropagationAttribute(129, "onkeydown", true);
        builder.AddContent(81, "View details");
        builder.CloseElement();
        builder.CloseElement();

        if (!IsReadOnly)
        {
            builder.OpenElement(82, "td");
            builder.AddAttribute(83, "class", "qz-col-actions");
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "qz-actions");
            // Clicks and key presses on the action buttons must not bubble to the row, which would
            // open the job details.
            builder.AddEventStopPropagationAttribute(86, "onclick", true);
            builder.AddEventStopPropagationAttribute(130, "onkeydown", true);
            builder.OpenElement(87, "button");
            builder.AddAttribute(88, "type", "button");
            builder.AddAttribute(89, "class", "qz-button");
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PromptPauseJob(jobGroup, jobName)));
            builder.AddContent(91, "Pause");
            builder.CloseElement();
            builder.AddMarkupContent(92, "\n");
            builder.OpenElement(93, "button");
            builder.AddAttribute(94, "type", "button");
            builder.AddAttribute(95, "class", "qz-button");
            builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ResumeJob(jobGroup, jobName)));
            builder.AddContent(97, "Resume");
            builder.CloseElement();
            builder.AddMarkupContent(98, "\n");
            builder.OpenElement(99, "button");
            builder.AddAttribute(100, "type", "button");
            builder.AddAttribute(101, "class", "qz-button qz-button-primary");
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TriggerJob(jobGroup, jobName)));
            builder.AddContent(103, "Trigger now");
            builder.CloseElement();
            builder.AddMarkupContent(104, "\n");
            builder.OpenElement(105, "button");
            builder.AddAttribute(106, "type", "button");
            builder.AddAttribute(107, "class", "qz-button qz-button-danger");
            // Opens the delete confirmation; nothing is deleted until it is confirmed.
            builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PromptDelete(jobGroup, jobName)));
            builder.AddContent(109, "Delete");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Worked example: page 3 with page size 25 gives Skip 50 and Take 25; page 0 or below gives
    /// Skip 0. An empty name filter is sent as null, meaning no name filter.
    /// </summary>
    private DashboardJobQuery PageQuery(string? groupFilter, int page) => new()
    {
        GroupContains = groupFilter,
        NameContains = _nameFilter.Length == 0 ? null : _nameFilter,
        Skip = Math.Max(0, page - 1) * _pageSize,
        Take = _pageSize
    };

    protected override void OnInitialized()
    {
        // Paired with the removal in Dispose.
        Scheduler.OnSchedulerChanged += OnSchedulerChanged;
    }

    /// <summary>
    /// Runs on first display and whenever the query string changes. After ApplyFiltersAsync has
    /// already set the filters and navigated, the query values match the fields and this returns
    /// without a second load.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var group = GroupQuery?.Trim() ?? string.Empty;
        var name = NameQuery?.Trim() ?? string.Empty;
        if (_loaded && group == _filter && name == _nameFilter)
        {
            return;
        }

        _loaded = true;
        _filter = group;
        _nameFilter = name;
        // New filters always restart at page 1.
        _currentPage = 1;
        await LoadDataAsync();
    }

    /// <summary>
    /// async void is needed to match the event signature, so any exception thrown here is not
    /// caught by this method. The event may fire outside the renderer's context, so the load and the
    /// re-render go through InvokeAsync.
    /// </summary>
    private async void OnSchedulerChanged(object? sender, EventArgs e)
    {
        await InvokeAsync(async () =>
        {
            await LoadDataAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Clears the shown data, then fetches the job page, clamps the page number, loads all group
    /// states and fetches pause details for paused groups on the page. With no active scheduler it
    /// returns early, leaving an empty list, so the "No jobs found." message shows.
    /// </summary>
    private async Task LoadDataAsync()
    {
        // This load's number; each check below compares it with _loads to find whether a newer
        // load started during an await.
        var load = ++_loads;
        _isLoading = true;
        _error = null;

        try
        {
            _jobs.Clear();
            _groupStates.Clear();
            _groupPauses.Clear();
            _totalJobs = 0;

            var schedulerName = Scheduler.ActiveSchedulerName;
            if (string.IsNullOrWhiteSpace(schedulerName))
            {
                return;
            }

            // A blank group filter is sent as null, meaning no group filter.
            var groupFilter = string.IsNullOrWhiteSpace(_filter) ? null : _filter;
            var page = await Api.QueryJobs(schedulerName, PageQuery(groupFilter, _currentPage));
            if (load != _loads)
            {
                return;
            }

            // When the API gives no TotalCount, the count of items on this page stands in as the
            // total.
            var total = page.TotalCount ?? page.Items.Count;
            // Worked example: a total of 60 with page size 25 gives ceil(2.4) = 3 pages; a total
            // of 0 still gives one page.
            var lastPage = Math.Max(1, (int)Math.Ceiling(total / (double)_pageSize));

            // A page past the end, for instance after deletes shrank the list, is clamped to the
            // last page and fetched once more.
            if (_currentPage > lastPage)
            {
                _currentPage = lastPage;
                page = await Api.QueryJobs(schedulerName, PageQuery(groupFilter, _currentPage));
                total = page.TotalCount ?? page.Items.Count;
            }

            if (load != _loads)
            {
                return;
            }

            _jobs.AddRange(page.Items);
            _totalJobs = total;

            // States are read for all job groups, 250 at a time, not just the groups on this page;
            // each request skips past the items already received.
            var groupQuery = new DashboardGroupQuery { Take = 250 };
            while (true)
            {
                var groups = await Api.QueryJobGroups(schedulerName, groupQuery);
                if (load != _loads)
                {
                    return;
                }

                foreach (var group in groups.Items)
                {
                    // A name listed again overwrites the earlier state.
                    _groupStates[group.Name] = group.Paused ? "Paused" : "Normal";
                }

                // The empty-page check also ends the loop if HasMore stays true while no items
                // come back.
                if (!groups.HasMore || groups.Items.Count == 0)
                {
                    break;
                }

                groupQuery = groupQuery with { Skip = groupQuery.Skip + groups.Items.Count };
            }

            // Pause details are fetched only for groups shown on this page that are paused, one
            // call per group. The groups are listed first, as a newer load may clear _jobs meanwhile.
            foreach (var group in _jobs.Select(job => job.Group).Distinct(StringComparer.Ordinal).ToList())
            {
                // The pause is stored only when the API returns one and this load is still the
                // newest; the request itself is still made for a stale load.
                if (GetGroupState(group) == "Paused" && await Api.GetJobGroupPause(schedulerName, group) is { } pause
                    && load == _loads)
                {
                    _groupPauses[group] = pause;
                }
            }
        }
        catch (Exception ex)
        {
            // All data is cleared so partly loaded rows are not shown next to the error.
            _error = ex.Message;
            _jobs.Clear();
            _groupStates.Clear();
            _groupPauses.Clear();
            _totalJobs = 0;
        }
        finally
        {
            // Also runs on every early return, so the no-scheduler case ends on the empty-list
            // message and not on the spinner.
            _isLoading = false;
        }
    }

    private Task OnFilterChangedAsync(string filter)
    {
        _filter = filter.Trim();
        return ApplyFiltersAsync();
    }

    private Task OnNameFilterChangedAsync(string filter)
    {
        _nameFilter = filter.Trim();
        return ApplyFiltersAsync();
    }

    /// <summary>
    /// Resets to page 1, writes the filters into the URL and reloads. Worked example: group filter
    /// "a b" and no name filter yield the link DashboardLink.To builds from "jobs?group=a%20b". The
    /// navigation replaces the history entry, so typing filters adds no back-button steps.
    /// </summary>
    private Task ApplyFiltersAsync()
    {
        _currentPage = 1;

        var parts = new List<string>();
        if (_filter.Length > 0)
        {
            parts.Add("group=" + Uri.EscapeDataString(_filter));
        }

        if (_nameFilter.Length > 0)
        {
            parts.Add("name=" + Uri.EscapeDataString(_nameFilter));
        }

        var relative = parts.Count == 0
            ? DashboardLink.To(Options.Value, "jobs")
            : DashboardLink.To(Options.Value, "jobs?" + string.Join("&", parts));
        // The current address relative to the base URI, without a leading slash, is compared
        // exactly with the target so an unchanged URL is not navigated to again.
        var current = (DashboardLink.ToBaseRelative(Navigation.Uri, Navigation.BaseUri) ?? string.Empty).TrimStart('/');
        if (!string.Equals(relative, current, StringComparison.Ordinal))
        {
            Navigation.NavigateTo(relative, replace: true);
        }

        // The load runs here in every case; the parameter update caused by the navigation then
        // finds matching filters and skips its own load.
        return LoadDataAsync();
    }

    private Task OnPageChangedAsync(int page)
    {
        // A page past the end is clamped by LoadDataAsync.
        _currentPage = page;
        return LoadDataAsync();
    }

    /// <summary>
    /// Both parts are escaped so a group or name holding a slash or space stays a single path
    /// segment.
    /// </summary>
    private string GetJobDetailPath(string group, string name)
        => DashboardLink.To(Options.Value, $"jobs/{Uri.EscapeDataString(group)}/{Uri.EscapeDataString(name)}");

    private string GetGroupState(string group)
        => _groupStates.TryGetValue(group, out var state) ? state : "Unknown";

    private void OnJobRowKeyDown(KeyboardEventArgs args, string group, string name)
    {
        // Enter and Space open the row; "Spacebar" covers the older key value some browsers report
        // for Space.
        if (args.Key is "Enter" or " " or "Spacebar")
        {
            NavigateToJob(group, name);
        }
    }

    private void NavigateToJob(string group, string name)
    {
        Navigation.NavigateTo(GetJobDetailPath(group, name));
    }

    /// <summary>
    /// Only sets the dialog text and stores the call; nothing is sent until ConfirmPauseAsync runs
    /// with the reason.
    /// </summary>
    private void PromptPauseJob(string group, string name)
    {
        _pauseTitle = "Pause job";
        _pauseMessage = $"Pause every trigger of {DisplayValueHelper.FormatKey(group, name)}?";
        _pauseAction = reason => PauseJob(group, name, reason);
    }

    private void PromptPauseGroup(string group)
    {
        _pauseTitle = "Pause job group";
        _pauseMessage = $"Pause every job in {group}?";
        _pauseAction = reason => PauseGroup(group, reason);
    }

    /// <summary>
    /// The pending action is cleared before it runs, so the dialog closes and a second confirm
    /// finds null and does nothing.
    /// </summary>
    private Task ConfirmPauseAsync(string reason)
    {
        var action = _pauseAction;
        _pauseAction = null;
        return action?.Invoke(reason) ?? Task.CompletedTask;
    }

    private Task CancelPauseAsync()
    {
        _pauseAction = null;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Uses the overload that takes a no-op message: a false result from the API means the job no
    /// longer exists, shown as an info toast.
    /// </summary>
    private Task PauseJob(string group, string name, string reason)
    {
        if (IsReadOnly)
        {
            return Task.CompletedTask;
        }

        var details = ActionLog.PauseDetailsFor(reason);
        return ExecuteMutatingActionAsync(
            () => Api.PauseJobWith(Scheduler.ActiveSchedulerName!, new JobKeyDto(group, name), details),
            $"Paused job {DisplayValueHelper.FormatKey(group, name)}.",
            $"Job {DisplayValueHelper.FormatKey(group, name)} was not paused - it no longer exists.",
            "PauseJob",
            DisplayValueHelper.FormatKey(group, name));
    }

    private Task ResumeJob(string group, string name)
    {
        if (IsReadOnly)
        {
            return Task.CompletedTask;
        }

        return ExecuteMutatingActionAsync(
            () => Api.ResumeJob(Scheduler.ActiveSchedulerName!, new JobKeyDto(group, name)),
            $"Resumed job {DisplayValueHelper.FormatKey(group, name)}.",
            $"Job {DisplayValueHelper.FormatKey(group, name)} was not resumed - it no longer exists.",
            "ResumeJob",
            DisplayValueHelper.FormatKey(group, name));
    }

    /// <summary>
    /// Uses the overload without a no-op message, as the trigger call yields no applied flag.
    /// </summary>
    private Task TriggerJob(string group, string name)
    {
        if (IsReadOnly)
        {
            return Task.CompletedTask;
        }

        return ExecuteMutatingActionAsync(
            () => Api.TriggerJob(Scheduler.ActiveSchedulerName!, new JobKeyDto(group, name)),
            $"Triggered job {DisplayValueHelper.FormatKey(group, name)}.",
            "TriggerJob",
            DisplayValueHelper.FormatKey(group, name));
    }

    /// <summary>
    /// The read-only check happens inside the group helper. Each job is paused with the same
    /// details built once from the reason.
    /// </summary>
    private Task PauseGroup(string group, string reason)
    {
        var details = ActionLog.PauseDetailsFor(reason);
        return ExecuteGroupMutatingActionAsync(
            group,
            (schedulerName, jobKey) => Api.PauseJobWith(schedulerName, jobKey, details),
            "Paused");
    }

    /// <summary>
    /// The resume call yields an applied flag, so jobs that were not resumed are left out of the
    /// applied count.
    /// </summary>
    private Task ResumeGroup(string group)
    {
        return ExecuteGroupMutatingActionAsync(group, (schedulerName, jobKey) => Api.ResumeJob(schedulerName, jobKey), "Resumed");
    }

    private Task TriggerGroup(string group)
    {
        // The trigger call yields no flag, so it goes through the wrapper that counts every job as
        // applied.
        return ExecuteGroupMutatingActionAsync(group, (schedulerName, jobKey) => Api.TriggerJob(schedulerName, jobKey), "Triggered");
    }

    /// <summary>
    /// Keeps group and name apart for the API call and a formatted key for the dialog text.
    /// </summary>
    private void PromptDelete(string group, string name)
    {
        _pendingDeleteGroup = group;
        _pendingDeleteName = name;
        _pendingDeleteKey = DisplayValueHelper.FormatKey(group, name);
        _showDeleteConfirm = true;
    }

    /// <summary>
    /// With read-only set or no pending key the dialog just closes. Otherwise it stays open during
    /// the call and closes afterward, also after a failure, because the helper catches the
    /// exception.
    /// </summary>
    private async Task ConfirmDeleteAsync()
    {
        if (IsReadOnly || string.IsNullOrWhiteSpace(_pendingDeleteGroup) || string.IsNullOrWhiteSpace(_pendingDeleteName))
        {
            _showDeleteConfirm = false;
            return;
        }

        await ExecuteMutatingActionAsync(
            () => Api.DeleteJob(Scheduler.ActiveSchedulerName!, new JobKeyDto(_pendingDeleteGroup, _pendingDeleteName)),
            $"Deleted job {DisplayValueHelper.FormatKey(_pendingDeleteGroup, _pendingDeleteName)}.",
            $"Job {DisplayValueHelper.FormatKey(_pendingDeleteGroup, _pendingDeleteName)} was not deleted - it no longer exists.",
            "DeleteJob",
            DisplayValueHelper.FormatKey(_pendingDeleteGroup, _pendingDeleteName));
        _showDeleteConfirm = false;
    }

    private Task CancelDeleteAsync()
    {
        _showDeleteConfirm = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Does nothing, not even a log entry, in read-only mode or with no active scheduler. On
    /// success it records, toasts and reloads; on failure it records the message and sets _error
    /// without reloading, so the error alert replaces the list until a retry or the next load.
    /// </summary>
    private async Task ExecuteMutatingActionAsync(Func<ValueTask> operation, string successMessage, string actionName, string target)
    {
        var schedulerName = Scheduler.ActiveSchedulerName;
        if (IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return;
        }

        try
        {
            await operation();
            ActionLog.Record(schedulerName, actionName, target, succeeded: true, detail: null, nodeLocal: false);
            Toasts.Success(successMessage);
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            ActionLog.Record(schedulerName, actionName, target, succeeded: false, detail: ex.Message, nodeLocal: false);
            Toasts.Error(ex.Message);
        }
    }

    /// <summary>
    /// A false result is recorded as not succeeded and shown as an info toast rather than an error,
    /// and the page still reloads.
    /// </summary>
    private async Task ExecuteMutatingActionAsync(Func<ValueTask<bool>> operation, string successMessage, string noOpMessage, string actionName, string target)
    {
        var schedulerName = Scheduler.ActiveSchedulerName;
        if (IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return;
        }

        try
        {
            var applied = await operation();
            ActionLog.Record(schedulerName, actionName, target, succeeded: applied, detail: null, nodeLocal: false);
            if (applied)
            {
                Toasts.Success(successMessage);
            }
            else
            {
                Toasts.Info(noOpMessage);
            }

            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            ActionLog.Record(schedulerName, actionName, target, succeeded: false, detail: ex.Message, nodeLocal: false);
            Toasts.Error(ex.Message);
        }
    }

    /// <summary>
    /// Adapts an operation that yields no flag by counting each job it completes as applied.
    /// </summary>
    private Task ExecuteGroupMutatingActionAsync(
        string group,
        Func<string, JobKeyDto, ValueTask> operation,
        string actionVerb)
    {
        return ExecuteGroupMutatingActionAsync(group, async (schedulerName, jobKey) =>
        {
            await operation(schedulerName, jobKey);
            return true;
        }, actionVerb);
    }

    /// <summary>
    /// Collects every job whose group equals the name exactly, across all pages and ignoring the
    /// name filter, then applies the operation one job at a time. Worked example: three jobs with
    /// two returning true give "Resumed 2 of 3 job(s) in group X." An exception stops the remaining
    /// jobs and is recorded as a failure without a count.
    /// </summary>
    private async Task ExecuteGroupMutatingActionAsync(
        string group,
        Func<string, JobKeyDto, ValueTask<bool>> operation,
        string actionVerb)
    {
        var schedulerName = Scheduler.ActiveSchedulerName;
        if (IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return;
        }

        try
        {
            var jobsInGroup = new List<JobKeyDto>();
            // GroupContains may also match other groups whose names contain this one, so results
            // are filtered by exact group name below.
            var groupQuery = new DashboardJobQuery { GroupContains = group, Take = 250 };
            while (true)
            {
                var page = await Api.QueryJobs(schedulerName, groupQuery);
                foreach (var key in page.Items)
                {
                    if (string.Equals(key.Group, group, StringComparison.Ordinal))
                    {
                        jobsInGroup.Add(key);
                    }
                }

                // Same stop rule as the group-state loop in LoadDataAsync.
                if (!page.HasMore || page.Items.Count == 0)
                {
                    break;
                }

                groupQuery = groupQuery with { Skip = groupQuery.Skip + page.Items.Count };
            }

            var appliedCount = 0;
            foreach (var jobKey in jobsInGroup)
            {
                var applied = await operation(schedulerName, jobKey);
                if (applied)
                {
                    appliedCount++;
                }
            }

            ActionLog.Record(
                schedulerName,
                $"{actionVerb}JobGroup",
                group,
                succeeded: true,
                detail: $"{appliedCount} of {jobsInGroup.Count} job(s)",
                nodeLocal: false);
            Toasts.Success($"{actionVerb} {appliedCount} of {jobsInGroup.Count} job(s) in group {group}.");
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            ActionLog.Record(schedulerName, $"{actionVerb}JobGroup", group, succeeded: false, detail: ex.Message, nodeLocal: false);
            Toasts.Error(ex.Message);
        }
    }

    /// <summary>
    /// Unsubscribes so scheduler changes no longer reload this page after it has been removed.
    /// </summary>
    public void Dispose()
    {
        Scheduler.OnSchedulerChanged -= OnSchedulerChanged;
    }
}
