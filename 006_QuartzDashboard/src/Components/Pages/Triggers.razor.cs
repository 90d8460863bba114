/*
 * Renders the trigger listing of the active scheduler as a Blazor page and drives pause, resume
 * and unschedule on one trigger, a whole group or a checked selection. Filters live in two places:
 * the typed form fields, and the applied TriggerFilters that mirror the query string. Apply copies
 * the form into _applied, rewrites the address and reloads, and OnParametersSetAsync then sees
 * matching filters and skips a second load. Every mutating path checks the read-only option,
 * records its outcome in the action log, shows a toast and reloads through LoadDataAsync.
 * Selection, bulk results and paging are reset when filters change or the scheduler changes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Quartz.Dashboard.Components.Pages;

[Route("/quartz/triggers")]
public partial class Triggers : ComponentBase, IDisposable
{
    /// <summary>
    /// Raw query-string values. FromQuery trims and parses them: blank or unparsable values yield
    /// no filter, and a lone job group or job name is dropped.
    /// </summary>
    [SupplyParameterFromQuery(Name = "state")]
    [Parameter] public string? StateQuery { get; set; }

    [SupplyParameterFromQuery(Name = "group")]
    [Parameter] public string? GroupQuery { get; set; }

    [SupplyParameterFromQuery(Name = "name")]
    [Parameter] public string? NameQuery { get; set; }

    [SupplyParameterFromQuery(Name = "jobGroup")]
    [Parameter] public string? JobGroupQuery { get; set; }

    [SupplyParameterFromQuery(Name = "jobName")]
    [Parameter] public string? JobNameQuery { get; set; }

    [SupplyParameterFromQuery(Name = "calendar")]
    [Parameter] public string? CalendarQuery { get; set; }

    [SupplyParameterFromQuery(Name = "before")]
    [Parameter] public string? BeforeQuery { get; set; }

    /// <summary>
    /// Mutating methods use ActionLog to record outcomes and Toasts to report them. Scheduler
    /// supplies the active scheduler name, the time-zone conversions and the change event. Options
    /// carries the read-only switch and the base used to build links.
    /// </summary>
    [Inject] private DashboardActionLog ActionLog { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ToastService Toasts { get; set; } = null!;
    [Inject] private IOptions<QuartzDashboardOptions> Options { get; set; } = null!;
    [Inject] private SchedulerState Scheduler { get; set; } = null!;
    [Inject] private IQuartzApiClient Api { get; set; } = null!;

    /// <summary>
    /// Rows of the current page in the order they are rendered. This code only reads the list,
    /// through GroupedTriggers and its count.
    /// </summary>
    private readonly List<TriggerHeaderDto> _triggers = new();
    /// <summary>
    /// Checked trigger keys. Paging does not clear them, so a selection can span pages. Changing
    /// filters, switching scheduler, finishing a bulk run or pressing Clear selection empties it.
    /// Rows rebuild their keys on every render, so lookups depend on TriggerKeyDto comparing by
    /// value.
    /// </summary>
    private readonly HashSet<TriggerKeyDto> _selected = new();

    /// <summary>
    /// Starts true, so the spinner shows until the first load completes.
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// Separates the first parameter pass from later ones. With no query string, FromQuery returns
    /// None, which equals the initial _applied. Without this flag that first pass would return
    /// early and never load.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// While this holds text, the error alert with its retry replaces the listing. Failed single
    /// and group actions set it.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Total matching triggers as passed to Pagination. _currentPage is 1-based and _pageSize is
    /// fixed at 25.
    /// </summary>
    private int _totalTriggers;
    private int _currentPage = 1;
    private readonly int _pageSize = 25;
    /// <summary>
    /// Open flags for the single and the bulk unschedule confirmation dialogs.
    /// </summary>
    private bool _showUnscheduleConfirm;
    private bool _showBulkUnscheduleConfirm;
    /// <summary>
    /// The pause dialog is open exactly while this is non-null. It holds the operation that runs
    /// with the reason the operator enters.
    /// </summary>
    private Func<string, Task>? _pauseAction;
    private string _pauseTitle = string.Empty;
    private string _pauseMessage = string.Empty;
    /// <summary>
    /// The trigger a pending single unschedule targets: its display text for the dialog, and its
    /// group and name for the call.
    /// </summary>
    private string _pendingTriggerKey = string.Empty;
    private string? _pendingGroup;
    private string? _pendingName;
    /// <summary>
    /// The filters in force for the listing and the address. The _*Input strings below are only
    /// what the form shows until Apply copies them here.
    /// </summary>
    private TriggerFilters _applied = TriggerFilters.None;
    private string _groupInput = string.Empty;
    private string _nameInput = string.Empty;
    private string _jobGroupInput = string.Empty;
    private string _jobNameInput = string.Empty;
    private string _calendarInput = string.Empty;
    private string _stateInput = string.Empty;
    private string _beforeInput = string.Empty;
    /// <summary>
    /// Suggestions for the calendar datalist. An empty list simply offers none.
    /// </summary>
    private List<string> _calendarNames = new();
    private BulkResult? _bulkResult;
    private string? _filterError;
    /// <summary>
    /// When non-null, disables the next-fire-before input and shows this text beside it.
    /// </summary>
    private string? _beforeUnavailable;
    /// <summary>
    /// Scheduler name whose calendar names are currently held. It keeps LoadCalendarNamesAsync to
    /// one fetch per scheduler.
    /// </summary>
    private string? _calendarNamesLoadedFor;
    /// <summary>
    /// Exception messages per key during one bulk run. It is cleared at the start and end of
    /// ExecuteBulkAsync.
    /// </summary>
    private readonly Dictionary<TriggerKeyDto, string> _keyFailures = new();

    /// <summary>
    /// States offered by the state dropdown. TriggerState.None is not among them, and FromQuery
    /// also discards it.
    /// </summary>
    private static readonly TriggerState[] FilterableStates =
    [
        TriggerState.Waiting,
        TriggerState.Acquired,
        TriggerState.Complete,
        TriggerState.Error,
        TriggerState.Paused,
        TriggerState.Executing,
        TriggerState.AwaitingContinuation
    ];

    /// <summary>
    /// Hides every mutating control and also stops each Execute* method before it calls the API.
    /// </summary>
    private bool IsReadOnly => Options.Value.ReadOnly;

    /// <summary>
    /// True when an applied state has no quick button of its own. For example, Paused gives true
    /// and adds the note "Showing Paused triggers only", while Error gives false.
    /// </summary>
    private bool StateFilterIsUnbuttoned => _applied.State is { } state
        && state is not (TriggerState.Error or TriggerState.Executing or TriggerState.AwaitingContinuation);

    /// <summary>
    /// Tooltip text for the "after" line of a continuation trigger. Without a condition it is
    /// empty.
    /// </summary>
    private static string ContinuationTitle(TriggerHeaderDto trigger)
    {
        if (trigger.ContinuationCondition is not { } condition)
        {
            return string.Empty;
        }

        return $"Released on: {DisplayValueHelper.FormatContinuationCondition(condition)}";
    }

    /// <summary>
    /// GroupBy keeps groups in order of first appearance and rows in list order. A group split
    /// across pages therefore appears on each of those pages.
    /// </summary>
    private IEnumerable<IGrouping<string, TriggerHeaderDto>> GroupedTriggers
        => _triggers.GroupBy(trigger => trigger.Group);

    /// <summary>
    /// Builds the API query for a page. Empty strings become null so unset filters are not sent.
    /// The job key is sent only when a job group is set; both parsers keep group and name set or
    /// empty together. For page 3, Skip is 2 * 25 = 50 and Take is 25. Page 0 or lower clamps to
    /// Skip 0.
    /// </summary>
    private DashboardTriggerQuery PageQuery(int page) => new()
    {
        GroupContains = Blank(_applied.Group),
        NameContains = Blank(_applied.Name),
        Job = _applied.JobGroup.Length > 0 ? new JobKeyDto(_applied.JobGroup, _applied.JobName) : null,
        CalendarName = Blank(_applied.Calendar),
        State = _applied.State,
        NextFireTimeBefore = _applied.NextFireBefore,
        Skip = Math.Max(0, page - 1) * _pageSize,
        Take = _pageSize
    };

    /// <summary>
    /// Hand-written render tree. Each call site has a fixed sequence number so the diff can match
    /// frames across renders. Loop bodies reuse the same numbers on every iteration.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");
        builder.AddMarkupContent(2, "<h1>Triggers</h1>");

        // The filter pane. Its inputs only change the _*Input fields; nothing is queried until
        // Apply or a quick state button.
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "qz-live-filters");
        builder.AddAttribute(5, "data-testid", "trigger-filters");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "qz-live-filter-grid");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "qz-form-group");
        builder.AddMarkupContent(10, "<label class=\"qz-form-label\" for=\"trigger-filter-group\">Group</label>");
        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "id", "trigger-filter-group");
        builder.AddAttribute(13, "class", "qz-input");
        builder.AddAttribute(14, "placeholder", "contains");
        // Two-way binding by hand. The value is formatted from the field, and the change event
        // writes it back. SetUpdatesAttributeName tells the renderer that onchange updates value,
        // so the DOM and the field stay in step. The change event fires on commit, not on each
        // keystroke.
        builder.AddAttribute(15, "value", BindConverter.FormatValue(_groupInput));
        builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, value => _groupInput = value, _groupInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "qz-form-group");
        builder.AddMarkupContent(20, "<label class=\"qz-form-label\" for=\"trigger-filter-name\">Name</label>");
        builder.OpenElement(21, "input");
        builder.AddAttribute(22, "id", "trigger-filter-name");
        builder.AddAttribute(23, "class", "qz-input");
        builder.AddAttribute(24, "placeholder", "contains");
        builder.AddAttribute(25, "value", BindConverter.FormatValue(_nameInput));
        builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, value => _nameInput = value, _nameInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "qz-form-group");
        builder.AddMarkupContent(30, "<label class=\"qz-form-label\" for=\"trigger-filter-job-group\">Job group</label>");
        builder.OpenElement(31, "input");
        builder.AddAttribute(32, "id", "trigger-filter-job-group");
        builder.AddAttribute(33, "class", "qz-input");
        builder.AddAttribute(34, "placeholder", "exactly");
        builder.AddAttribute(35, "value", BindConverter.FormatValue(_jobGroupInput));
        builder.AddAttribute(36, "onchange", EventCallback.Factory.CreateBinder(this, value => _jobGroupInput = value, _jobGroupInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "qz-form-group");
        builder.AddMarkupContent(40, "<label class=\"qz-form-label\" for=\"trigger-filter-job-name\">Job name</label>");
        builder.OpenElement(41, "input");
        builder.AddAttribute(42, "id", "trigger-filter-job-name");
        builder.AddAttribute(43, "class", "qz-input");
        builder.AddAttribute(44, "placeholder", "exactly");
        builder.AddAttribute(45, "value", BindConverter.FormatValue(_jobNameInput));
        builder.AddAttribute(46, "onchange", EventCallback.Factory.CreateBinder(this, value => _jobNameInput = value, _jobNameInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "qz-form-group");
        builder.AddMarkupContent(50, "<label class=\"qz-form-label\" for=\"trigger-filter-calendar\">Calendar</label>");
        builder.OpenElement(51, "input");
        builder.AddAttribute(52, "id", "trigger-filter-calendar");
        builder.AddAttribute(53, "class", "qz-input");
        // Connects the input to the datalist below, so calendar names are suggestions and any text
        // is still allowed.
        builder.AddAttribute(54, "list", "trigger-filter-calendars");
        builder.AddAttribute(55, "placeholder", "any");
        builder.AddAttribute(56, "value", BindConverter.FormatValue(_calendarInput));
        builder.AddAttribute(57, "onchange", EventCallback.Factory.CreateBinder(this, value => _calendarInput = value, _calendarInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenElement(59, "datalist");
        builder.AddAttribute(60, "id", "trigger-filter-calendars");
        foreach (string calendarName in _calendarNames)
        {
            builder.OpenElement(61, "option");
            builder.AddAttribute(62, "value", calendarName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "qz-form-group");
        builder.AddMarkupContent(66, "<label class=\"qz-form-label\" for=\"trigger-filter-state\">State</label>");
        builder.OpenElement(67, "select");
        builder.AddAttribute(68, "id", "trigger-filter-state");
        builder.AddAttribute(69, "class", "qz-select");
        builder.AddAttribute(70, "value", BindConverter.FormatValue(_stateInput));
        builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, value => _stateInput = value, _stateInput));
        builder.SetUpdatesAttributeName("value");
        // The empty value maps to no state filter in TryReadInputs.
        builder.OpenElement(72, "option");
        builder.AddAttribute(73, "value");
        builder.AddContent(74, "All states");
        builder.CloseElement();
        foreach (TriggerState state in FilterableStates)
        {
            builder.OpenElement(75, "option");
            // Enum names as values, so TryReadInputs can parse the choice back with Enum.TryParse.
            builder.AddAttribute(76, "value", state.ToString());
            builder.AddContent(77, state);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "qz-form-group");
        builder.AddMarkupContent(81, "<label class=\"qz-form-label\" for=\"trigger-filter-before\">Next fire before</label>");
        builder.OpenElement(82, "input");
        builder.AddAttribute(83, "id", "trigger-filter-before");
        builder.AddAttribute(84, "class", "qz-input");
        // Bound without a binder: the raw text goes into _beforeInput and is validated only on
        // Apply. A datetime-local value arrives as year-month-day "T" hours:minutes, optionally
        // with seconds. TryReadInputs accepts both forms.
        builder.AddAttribute(85, "type", "datetime-local");
        // Blazor omits a false boolean attribute and a null title, so the input is enabled and
        // untitled unless _beforeUnavailable is set.
        builder.AddAttribute(86, "disabled", _beforeUnavailable != null);
        builder.AddAttribute(87, "title", _beforeUnavailable);
        builder.AddAttribute(88, "value", _beforeInput);
        builder.AddAttribute(89, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnBeforeInputChanged));
        builder.CloseElement();
        if (_beforeUnavailable is { } beforeUnavailable)
        {
            builder.OpenElement(90, "span");
            builder.AddAttribute(91, "class", "qz-muted");
            builder.AddAttribute(92, "data-testid", "trigger-filter-before-unavailable");
            builder.AddContent(93, beforeUnavailable);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Shows the problem from the last failed Apply. The applied filters and the listing stay
        // unchanged meanwhile.
        if (_filterError is { } filterError)
        {
            builder.OpenElement(94, "p");
            builder.AddAttribute(95, "class", "qz-form-errors");
            builder.AddAttribute(96, "role", "alert");
            builder.AddAttribute(97, "data-testid", "trigger-filter-error");
            builder.AddContent(98, filterError);
            builder.CloseElement();
        }

        builder.OpenElement(99, "div");
        builder.AddAttribute(100, "class", "qz-actions qz-group-actions");
        builder.OpenElement(101, "button");
        builder.AddAttribute(102, "type", "button");
        builder.AddAttribute(103, "class", "qz-button qz-button-primary qz-filter-apply");
        builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFiltersAsync));
        builder.AddContent(105, "Apply filters");
        builder.CloseElement();
        builder.OpenElement(107, "button");
        builder.AddAttribute(108, "type", "button");
        builder.AddAttribute(109, "class", "qz-button qz-filter-clear");
        // Disabled only when the applied filters are None. It does not look at typed but unapplied
        // input.
        builder.AddAttribute(110, "disabled", _applied.IsEmpty);
        builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFiltersAsync));
        builder.AddContent(112, "Clear filters");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "class", "qz-actions qz-group-actions");
        builder.OpenElement(116, "button");
        builder.AddAttribute(117, "type", "button");
        // Quick state filters. The button whose state equals the applied state is highlighted.
        // "All states" passes null, so it is highlighted when no state is applied.
        builder.AddAttribute(118, "class", "qz-button " + GetStateFilterButtonClass(null));
        builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAllStates));
        builder.AddContent(120, "All states");
        builder.CloseElement();
        builder.OpenElement(122, "button");
        builder.AddAttribute(123, "type", "button");
        builder.AddAttribute(124, "class", "qz-button " + GetStateFilterButtonClass(TriggerState.Error));
        builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowErrorStateOnly));
        builder.AddContent(126, "Error only");
        builder.CloseElement();
        builder.OpenElement(128, "button");
        builder.AddAttribute(129, "type", "button");
        builder.AddAttribute(130, "class", "qz-button " + GetStateFilterButtonClass(TriggerState.Executing));
        builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowExecutingStateOnly));
        builder.AddContent(132, "Executing only");
        builder.CloseElement();
        builder.OpenElement(134, "button");
        builder.AddAttribute(135, "type", "button");
        builder.AddAttribute(136, "class", "qz-button " + GetStateFilterButtonClass(TriggerState.AwaitingContinuation));
        builder.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAwaitingStateOnly));
        builder.AddContent(138, "Awaiting only");
        builder.CloseElement();
        if (StateFilterIsUnbuttoned)
        {
            builder.OpenElement(139, "span");
            builder.AddAttribute(140, "class", "qz-muted");
            builder.AddContent(141, "Showing ");
            builder.AddContent(142, _applied.State);
            builder.AddContent(143, " triggers only");
            builder.CloseElement();
        }
        builder.CloseElement();

        // The count can include selected triggers from other pages, since paging keeps the
        // selection.
        if (!IsReadOnly && _selected.Count > 0)
        {
            builder.OpenElement(144, "div");
            builder.AddAttribute(145, "class", "qz-actions qz-group-actions qz-bulk-actions");
            builder.AddAttribute(146, "data-testid", "trigger-bulk-actions");
            builder.OpenElement(147, "span");
            builder.AddAttribute(148, "class", "qz-bulk-count");
            builder.AddContent(149, _selected.Count);
            builder.AddContent(150, " selected");
            builder.CloseElement();
            builder.OpenElement(152, "button");
            builder.AddAttribute(153, "type", "button");
            builder.AddAttribute(154, "class", "qz-button qz-bulk-pause");
            builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PromptPauseSelection));
            builder.AddContent(156, "Pause selected");
            builder.CloseElement();
            builder.OpenElement(158, "button");
            builder.AddAttribute(159, "type", "button");
            builder.AddAttribute(160, "class", "qz-button qz-bulk-resume");
            builder.AddAttribute(161, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResumeSelectionAsync));
            builder.AddContent(162, "Resume selected");
            builder.CloseElement();
            builder.OpenElement(164, "button");
            builder.AddAttribute(165, "type", "button");
            builder.AddAttribute(166, "class", "qz-button qz-button-danger qz-bulk-unschedule");
            builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PromptUnscheduleSelection));
            builder.AddContent(168, "Unschedule selected");
            builder.CloseElement();
            builder.OpenElement(170, "button");
            builder.AddAttribute(171, "type", "button");
            builder.AddAttribute(172, "class", "qz-button qz-bulk-clear");
            builder.AddAttribute(173, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSelection));
            builder.AddContent(174, "Clear selection");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Lists each selected trigger that did not take, with the reason, until it is dismissed or
        // a later run or scheduler change clears it.
        if (_bulkResult is { } result)
        {
            builder.OpenElement(175, "div");
            builder.AddAttribute(176, "class", "qz-bulk-result");
            builder.AddAttribute(177, "role", "status");
            builder.AddAttribute(178, "data-testid", "trigger-bulk-result");
            builder.OpenElement(179, "p");
            builder.AddContent(180, result.Summary);
            builder.CloseElement();
            if (result.Misses.Count > 0)
            {
                builder.OpenElement(181, "ul");
                foreach ((TriggerKeyDto key, string evidence) in result.Misses)
                {
                    builder.OpenElement(182, "li");
                    builder.OpenElement(183, "span");
                    builder.AddAttribute(184, "class", "qz-table-cell-mono");
                    builder.AddContent(185, DisplayValueHelper.FormatKey(key.Group, key.Name));
                    builder.CloseElement();
                    builder.AddContent(186, " — ");
                    builder.AddContent(187, evidence);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.OpenElement(188, "button");
            builder.AddAttribute(189, "type", "button");
            builder.AddAttribute(190, "class", "qz-button qz-bulk-result-dismiss");
            builder.AddAttribute(191, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissBulkResult));
            builder.AddContent(192, "Dismiss");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Spinner first, then the error alert, then the empty message, and the tables only when
        // none of those apply.
        if (_isLoading)
        {
            builder.OpenComponent<LoadingSpinner>(193);
            builder.CloseComponent();
        }
        else if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(194);
            builder.AddComponentParameter(195, "Message", _error);
            builder.AddComponentParameter(196, "OnRetry", EventCallback.Factory.Create(this, LoadDataAsync));
            builder.CloseComponent();
        }
        else if (_triggers.Count == 0)
        {
            builder.OpenElement(197, "p");
            builder.AddAttribute(198, "class", "qz-muted");
            // The wording depends on whether any filter is applied, not on the typed inputs.
            builder.AddContent(199, _applied.IsEmpty ? "No triggers found." : "No triggers matched the current filters.");
            builder.CloseElement();
        }
        else
        {
            foreach (IGrouping<string, TriggerHeaderDto> group in GroupedTriggers)
            {
                builder.OpenElement(200, "section");
                builder.AddAttribute(201, "class", "qz-section");
                builder.OpenElement(202, "h2");
                builder.AddContent(203, group.Key);
                builder.CloseElement();

                // Pause group opens the reason dialog, while Resume group acts at once. Both act
                // on every trigger of the group in the scheduler, not only the rows on this page.
                if (!IsReadOnly)
                {
                    builder.OpenElement(204, "div");
                    builder.AddAttribute(205, "class", "qz-actions qz-group-actions");
                    builder.OpenElement(206, "button");
                    builder.AddAttribute(207, "type", "button");
                    builder.AddAttribute(208, "class", "qz-button");
                    builder.AddAttribute(209, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PromptPauseGroup(group.Key)));
                    builder.AddContent(210, "Pause group");
                    builder.CloseElement();
                    builder.OpenElement(212, "button");
                    builder.AddAttribute(213, "type", "button");
                    builder.AddAttribute(214, "class", "qz-button");
                    builder.AddAttribute(215, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ResumeGroup(group.Key)));
                    builder.AddContent(216, "Resume group");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(217, "table");
                builder.AddAttribute(218, "class", "qz-table qz-entity-table");
                builder.OpenElement(219, "thead");
                builder.OpenElement(220, "tr");
                if (!IsReadOnly)
                {
                    // Materialized once so the checked state and the toggle handler work on the
                    // same rows.
                    List<TriggerHeaderDto> groupRows = group.ToList();
                    builder.OpenElement(221, "th");
                    builder.AddAttribute(222, "class", "qz-col-select");
                    builder.OpenElement(223, "input");
                    builder.AddAttribute(224, "type", "checkbox");
                    builder.AddAttribute(225, "class", "qz-select-group");
                    builder.AddAttribute(226, "aria-label", "Select every trigger of " + group.Key + " on this page");
                    // Checked only when every row of this group on this page is selected.
                    builder.AddAttribute(227, "checked", AllSelected(groupRows));
                    builder.AddAttribute(228, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => ToggleGroupSelection(groupRows, args)));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.AddMarkupContent(229, "<th class=\"qz-col-key\">Trigger</th>");
                builder.AddMarkupContent(230, "<th class=\"qz-col-state\">State</th>");
                builder.AddMarkupContent(231, "<th>Execution Group</th>");
                builder.AddMarkupContent(232, "<th class=\"qz-col-details\">Details</th>");
                if (!IsReadOnly)
                {
                    builder.AddMarkupContent(233, "<th class=\"qz-col-actions\">Actions</th>");
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(235, "tbody");
                foreach (TriggerHeaderDto trigger in group)
                {
                    // Copied into locals per iteration so each lambda below captures this row's
                    // group and name.
                    string triggerGroup = trigger.Group;
                    string triggerName = trigger.Name;
                    TriggerKeyDto triggerKey = new(triggerGroup, triggerName);

                    builder.OpenElement(236, "tr");
                    // The whole row behaves as a link: click, Enter or Space opens the trigger's
                    // page.
                    builder.AddAttribute(237, "class", "qz-row-link");
                    builder.AddAttribute(238, "tabindex", "0");
                    builder.AddAttribute(239, "role", "link");
                    builder.AddAttribute(240, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToTrigger(triggerGroup, triggerName)));
                    builder.AddAttribute(241, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, args => OnTriggerRowKeyDown(args, triggerGroup, triggerName)));

                    if (!IsReadOnly)
                    {
                        builder.OpenElement(242, "td");
                        builder.AddAttribute(243, "class", "qz-col-select");
                        // Stops clicks and key presses on the checkbox cell from reaching the row,
                        // which would navigate away while selecting.
                        builder.AddEventStopPropagationAttribute(244, "onclick", true);
                        builder.AddEventStopPropagationAttribute(245, "onkeydown", true);
                        builder.OpenElement(246, "input");
                        builder.AddAttribute(247, "type", "checkbox");
                        builder.AddAttribute(248, "class", "qz-select-trigger");
                        builder.AddAttribute(249, "aria-label", "Select " + DisplayValueHelper.FormatKey(triggerGroup, triggerName));
                        builder.AddAttribute(250, "checked", _selected.Contains(triggerKey));
                        builder.AddAttribute(251, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => ToggleSelection(triggerKey, args)));
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.OpenElement(252, "td");
                    builder.AddAttribute(253, "class", "qz-col-key");
                    builder.OpenComponent<KeyBadge>(254);
                    builder.AddComponentParameter(255, "GroupName", triggerGroup);
                    builder.AddComponentParameter(256, "ItemName", triggerName);
                    builder.CloseComponent();
                    // Present only for triggers that continue after another trigger. The tooltip
                    // carries the release condition.
                    if (trigger.ContinuesAfter is { } continuesAfter)
                    {
                        builder.OpenElement(257, "div");
                        builder.AddAttribute(258, "class", "qz-muted qz-continues-after");
                        builder.AddAttribute(259, "title", ContinuationTitle(trigger));
                        builder.AddMarkupContent(260, "after ");
                        builder.AddContent(261, DisplayValueHelper.FormatKey(continuesAfter.Group, continuesAfter.Name));
                        builder.CloseElement();
                    }
                    // The summary is inserted as raw markup, so it is HTML-encoded first. Without
                    // that, text containing markup would be rendered as markup.
                    builder.AddMarkupContent(262, $"<div class=\"qz-muted\">{System.Net.WebUtility.HtmlEncode(trigger.ScheduleSummary)}</div>");
                    builder.CloseElement();

                    builder.OpenElement(263, "td");
                    builder.AddAttribute(264, "class", "qz-col-state");
                    builder.OpenComponent<StateIndicator>(265);
                    // A trigger without a state passes null to the indicator.
                    builder.AddComponentParameter(266, "State", trigger.State?.ToString());
                    builder.CloseComponent();
                    builder.OpenComponent<PauseNote>(268);
                    builder.AddComponentParameter(269, "Pause", trigger.Pause);
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.OpenElement(271, "td");
                    // A missing or empty execution group shows a muted dash.
                    if (!string.IsNullOrEmpty(trigger.ExecutionGroup))
                    {
                        builder.OpenElement(272, "span");
                        builder.AddAttribute(273, "class", "qz-badge");
                        builder.AddContent(274, trigger.ExecutionGroup);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(275, "<span class=\"qz-muted\">&mdash;</span>");
                    }
                    builder.CloseElement();

                    builder.OpenElement(277, "td");
                    builder.AddAttribute(278, "class", "qz-col-details");
                    builder.OpenElement(279, "a");
                    builder.AddAttribute(280, "class", "qz-details-link");
                    // The same path the row click uses, so both lead to the same detail page.
                    builder.AddAttribute(281, "href", GetTriggerPath(triggerGroup, triggerName));
                    // The link navigates on its own. Stopping the click and the key press keeps the
                    // row handlers from navigating a second time.
                    builder.AddEventStopPropagationAttribute(282, "onclick", true);
                    builder.AddEventStopPropagationAttribute(332, "onkeydown", true);
                    builder.AddContent(283, "View details");
                    builder.CloseElement();
                    builder.CloseElement();

                    if (!IsReadOnly)
                    {
                        builder.OpenElement(284, "td");
                        builder.AddAttribute(285, "class", "qz-col-actions");
                        builder.OpenElement(286, "div");
                        builder.AddAttribute(287, "class", "qz-actions");
                        // The action buttons sit inside the clickable row. Without this, pressing
                        // Pause, by click or by key, would also open the trigger's page.
                        builder.AddEventStopPropagationAttribute(288, "onclick", true);
                        builder.AddEventStopPropagationAttribute(333, "onkeydown", true);
                        builder.OpenElement(289, "button");
                        builder.AddAttribute(290, "type", "button");
                        builder.AddAttribute(291, "class", "qz-button");
                        // Pause goes through the reason dialog, Resume runs at once, and
                        // Unschedule asks for confirmation first.
                        builder.AddAttribute(292, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PromptPauseTrigger(triggerGroup, triggerName)));
                        builder.AddContent(293, "Pause");
                        builder.CloseElement();
                        builder.OpenElement(295, "button");
                        builder.AddAttribute(296, "type", "button");
                        builder.AddAttribute(297, "class", "qz-button");
                        builder.AddAttribute(298, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ResumeTrigger(triggerGroup, triggerName)));
                        builder.AddContent(299, "Resume");
                        builder.CloseElement();
                        builder.OpenElement(301, "button");
                        builder.AddAttribute(302, "type", "button");
                        builder.AddAttribute(303, "class", "qz-button qz-button-danger");
                        builder.AddAttribute(304, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PromptUnschedule(triggerGroup, triggerName)));
                        builder.AddContent(305, "Unschedule");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Paging reloads the page's rows but keeps the selection.
            builder.OpenComponent<Pagination>(306);
            builder.AddComponentParameter(307, "TotalItems", _totalTriggers);
            builder.AddComponentParameter(308, "PageSize", _pageSize);
            builder.AddComponentParameter(309, "CurrentPage", _currentPage);
            builder.AddComponentParameter(310, "OnPageChanged", EventCallback.Factory.Create<int>(this, OnPageChangedAsync));
            builder.CloseComponent();
        }

        builder.CloseElement();

        // The dialogs sit outside the page div and are always rendered. Their IsOpen parameters
        // decide visibility.
        builder.OpenComponent<ConfirmDialog>(312);
        builder.AddComponentParameter(313, "IsOpen", _showUnscheduleConfirm);
        builder.AddComponentParameter(314, "Title", "Unschedule trigger");
        builder.AddComponentParameter(315, "Message", "Unschedule " + _pendingTriggerKey + "?");
        builder.AddComponentParameter(316, "OnConfirm", EventCallback.Factory.Create(this, ConfirmUnscheduleAsync));
        builder.AddComponentParameter(317, "OnCancel", EventCallback.Factory.Create(this, CancelUnscheduleAsync));
        builder.CloseComponent();

        builder.OpenComponent<ConfirmDialog>(319);
        builder.AddComponentParameter(320, "IsOpen", _showBulkUnscheduleConfirm);
        builder.AddComponentParameter(321, "Title", "Unschedule selected triggers");
        // The count is read at render time, so it matches the selection when the dialog opens.
        builder.AddComponentParameter(322, "Message", $"Unschedule {_selected.Count} selected trigger(s)? A job left with no trigger and no durability goes with them.");
        builder.AddComponentParameter(323, "OnConfirm", EventCallback.Factory.Create(this, UnscheduleSelectionAsync));
        builder.AddComponentParameter(324, "OnCancel", EventCallback.Factory.Create(this, CancelBulkUnscheduleAsync));
        builder.CloseComponent();

        builder.OpenComponent<PauseDialog>(326);
        // OnConfirm receives the reason typed in the dialog and passes it to ConfirmPauseAsync.
        builder.AddComponentParameter(327, "IsOpen", _pauseAction != null);
        builder.AddComponentParameter(328, "Title", _pauseTitle);
        builder.AddComponentParameter(329, "Message", _pauseMessage);
        builder.AddComponentParameter(330, "OnConfirm", EventCallback.Factory.Create<string>(this, ConfirmPauseAsync));
        builder.AddComponentParameter(331, "OnCancel", EventCallback.Factory.Create(this, CancelPauseAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Paired with Dispose, which removes the same handler.
    /// </summary>
    protected override void OnInitialized()
    {
        Scheduler.OnSchedulerChanged += OnSchedulerChanged;
    }

    /// <summary>
    /// Runs on the first render and whenever the query string changes, including the change
    /// WriteAddress makes. Record equality on TriggerFilters decides whether anything differs.
    /// After Apply, _applied already equals the parsed address, so this returns without a second
    /// load. A pasted link or history step with different filters resets page and selection and
    /// reloads.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        TriggerFilters filters = FromQuery();
        if (_loaded && filters == _applied)
        {
            return;
        }

        _loaded = true;
        _applied = filters;
        ShowInInputs(filters);
        _currentPage = 1;
        _selected.Clear();
        await LoadDataAsync();
    }

    /// <summary>
    /// This is an event handler, so it is async void, and any exception from LoadDataAsync is not
    /// observed by a caller. It can be raised outside the render context, which is why the resets,
    /// the load and StateHasChanged go through InvokeAsync.
    /// </summary>
    private async void OnSchedulerChanged(object? sender, EventArgs e)
    {
        await InvokeAsync(async () =>
        {
            // The selection and the bulk result name triggers of the previous scheduler, so they
            // are dropped before reloading.
            _selected.Clear();
            _bulkResult = null;
            // Re-enables the before input; it stays enabled unless something sets this field
            // again.
            _beforeUnavailable = null;
            await LoadDataAsync();
            StateHasChanged();
        });
    }

    // Calendar names only feed the datalist suggestions: a failure leaves the
    // field free text instead of breaking the listing. They are loaded once
    // per scheduler.
    private async Task LoadCalendarNamesAsync(string schedulerName)
    {
        if (string.Equals(_calendarNamesLoadedFor, schedulerName, StringComparison.Ordinal))
        {
            return;
        }

        // Set before the await, so a failed fetch is also remembered and not retried for the same
        // scheduler. A second call during the fetch also returns early.
        _calendarNamesLoadedFor = schedulerName;
        try
        {
            List<string> names = await Api.GetCalendarNames(schedulerName);
            _calendarNames = names;
        }
        catch (Exception)
        {
            _calendarNames = new List<string>();
        }
    }

    /// <summary>
    /// Only the page changes; filters and selection stay.
    /// </summary>
    private Task OnPageChangedAsync(int page)
    {
        _currentPage = page;
        return LoadDataAsync();
    }

    // Nothing is re-queried until Apply: the inputs stay where the operator
    // typed them. An invalid input keeps the form and names the problem
    // instead of silently not filtering.
    private Task ApplyFiltersAsync()
    {
        if (TryReadInputs(out TriggerFilters? filters, out string? problem))
        {
            _filterError = null;
            return ApplyAsync(filters);
        }

        // On invalid input, _applied and the listing stay as they were and only the message
        // appears.
        _filterError = problem;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Unlike Apply, this also empties the form fields, so form and listing agree again.
    /// </summary>
    private Task ClearFiltersAsync()
    {
        _filterError = null;
        ShowInInputs(TriggerFilters.None);
        return ApplyAsync(TriggerFilters.None);
    }

    /// <summary>
    /// _applied is set before WriteAddress. The navigation it triggers re-enters
    /// OnParametersSetAsync, which then finds equal filters and does not load a second time. The
    /// page resets to 1 because the old row offset no longer fits the new result.
    /// </summary>
    private Task ApplyAsync(TriggerFilters filters)
    {
        _applied = filters;
        _currentPage = 1;
        _selected.Clear();
        WriteAddress(filters);
        return LoadDataAsync();
    }

    // Replacing the query string re-fires OnParametersSetAsync, the same path
    // a pasted link takes.
    private void WriteAddress(TriggerFilters filters)
    {
        string relative = BuildRelativeUri(filters);
        // Both sides are base-relative without a leading slash, so applying filters identical to
        // the address does no navigation at all.
        string current = (DashboardLink.ToBaseRelative(Navigation.Uri, Navigation.BaseUri) ?? string.Empty).TrimStart('/');
        if (!string.Equals(relative, current, StringComparison.Ordinal))
        {
            // replace: true rewrites the current history entry, so Back does not step through
            // every filter change.
            Navigation.NavigateTo(relative, forceLoad: false, replace: true);
        }
    }

    // Only set filters are written: an address carries the set filters, not
    // defaults spelled out.
    private string BuildRelativeUri(TriggerFilters filters)
    {
        List<string> parts = new();
        AddPart(parts, "group", filters.Group);
        AddPart(parts, "name", filters.Name);
        AddPart(parts, "jobGroup", filters.JobGroup);
        AddPart(parts, "jobName", filters.JobName);
        AddPart(parts, "calendar", filters.Calendar);
        AddPart(parts, "state", filters.State?.ToString());
        // The round-trip "O" format keeps the offset, so FromQuery parses the same instant back.
        AddPart(parts, "before", filters.NextFireBefore?.ToString("O", CultureInfo.InvariantCulture));
        // With no filters set, the address is the plain triggers path without a "?".
        return parts.Count == 0
            ? DashboardLink.To(Options.Value, "triggers")
            : DashboardLink.To(Options.Value, "triggers?" + string.Join('&', parts));
    }

    /// <summary>
    /// Whitespace-only values add nothing. Names are fixed ASCII and values are percent-escaped, so
    /// an ampersand in a group name cannot split the query.
    /// </summary>
    private static void AddPart(List<string> parts, string name, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            parts.Add($"{name}={Uri.EscapeDataString(value)}");
        }
    }

    private TriggerFilters FromQuery()
    {
        string jobGroup = Trim(JobGroupQuery);
        string jobName = Trim(JobNameQuery);
        // A job filter needs both parts. For example "?jobGroup=g" alone yields no job filter
        // rather than an error.
        if (jobGroup.Length == 0 || jobName.Length == 0)
        {
            jobGroup = string.Empty;
            jobName = string.Empty;
        }

        // Parsing ignores case. Numeric text also parses, as Enum.TryParse accepts it. None or
        // unknown text gives no state filter, so a bad link lists every state.
        TriggerState? state = Enum.TryParse<TriggerState>(StateQuery, ignoreCase: true, out TriggerState parsed) && parsed != TriggerState.None
            ? parsed
            : null;
        // AssumeUniversal reads a value without an offset as UTC. Unparsable text gives no before
        // filter.
        DateTimeOffset? before = DateTimeOffset.TryParse(BeforeQuery, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset parsedBefore)
            ? parsedBefore
            : null;

        return new TriggerFilters(Trim(GroupQuery), Trim(NameQuery), jobGroup, jobName, Trim(CalendarQuery), state, before);
    }

    // The pane's inputs, read the way a query string is: blank atoms are not
    // filters, and group and name are contains filters where the job is an
    // exact atom.
    private bool TryReadInputs([NotNullWhen(true)] out TriggerFilters? filters, out string? problem)
    {
        filters = null;
        string jobGroup = Trim(_jobGroupInput);
        string jobName = Trim(_jobNameInput);
        // Exactly one of the two set is rejected. For example job group "g" with an empty job name
        // stops Apply with the message below.
        if ((jobGroup.Length == 0) != (jobName.Length == 0))
        {
            problem = "A job is named by its group and its name: give both to filter by job, or neither.";
            return false;
        }

        TriggerState? state = null;
        string stateInput = Trim(_stateInput);
        // Trim never returns null, so this only tests for non-empty text.
        if (stateInput is { Length: > 0 })
        {
            if (!Enum.TryParse<TriggerState>(stateInput, ignoreCase: true, out TriggerState parsed))
            {
                problem = $"'{stateInput}' is not a trigger state.";
                return false;
            }

            state = parsed;
        }

        DateTimeOffset? before = null;
        string beforeInput = Trim(_beforeInput);
        if (beforeInput is { Length: > 0 })
        {
            // Both forms a datetime-local input can send are accepted. The parsed local time is
            // then read as a time in the scheduler state's selected time zone.
            if (!DateTime.TryParseExact(beforeInput, "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime local)
                && !DateTime.TryParseExact(beforeInput, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out local))
            {
                problem = $"'{beforeInput}' is not a date and time.";
                return false;
            }

            before = Scheduler.FromSelectedTimeZone(local);
        }

        // Every string field is trimmed, so stray spaces neither filter nor reach the address.
        filters = new TriggerFilters(Trim(_groupInput), Trim(_nameInput), jobGroup, jobName, Trim(_calendarInput), state, before);
        problem = null;
        return true;
    }

    private void ShowInInputs(TriggerFilters filters)
    {
        _groupInput = filters.Group;
        _nameInput = filters.Name;
        _jobGroupInput = filters.JobGroup;
        _jobNameInput = filters.JobName;
        _calendarInput = filters.Calendar;
        _stateInput = filters.State?.ToString() ?? string.Empty;

        // Converted to the selected time zone and formatted without seconds. Seconds in an applied
        // value therefore do not appear in the input.
        _beforeInput = filters.NextFireBefore is { } before
            ? Scheduler.ConvertToSelectedTimeZone(before).ToString("yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture)
            : string.Empty;
    }

    /// <summary>
    /// Stores the raw text; parsing waits for Apply.
    /// </summary>
    private void OnBeforeInputChanged(ChangeEventArgs args)
        => _beforeInput = args.Value?.ToString() ?? string.Empty;

    /// <summary>
    /// Null becomes an empty string, so filter fields are never null.
    /// </summary>
    private static string Trim(string? value) => value?.Trim() ?? string.Empty;

    /// <summary>
    /// Inputs are trimmed before they get here, so only the empty string turns into null.
    /// </summary>
    private static string? Blank(string value) => value.Length == 0 ? null : value;

    /// <summary>
    /// Each part is escaped separately, so a slash inside a group or name stays within one path
    /// segment.
    /// </summary>
    private string GetTriggerPath(string group, string name)
        => DashboardLink.To(Options.Value, $"triggers/{Uri.EscapeDataString(group)}/{Uri.EscapeDataString(name)}");

    private void OnTriggerRowKeyDown(KeyboardEventArgs args, string group, string name)
    {
        // Both key values for the space bar are accepted along with Enter.
        if (args.Key is "Enter" or " " or "Spacebar")
        {
            NavigateToTrigger(group, name);
        }
    }

    private void NavigateToTrigger(string group, string name)
    {
        Navigation.NavigateTo(GetTriggerPath(group, name));
    }

    private void PromptPauseTrigger(string group, string name)
    {
        _pauseTitle = "Pause trigger";
        _pauseMessage = $"Pause {DisplayValueHelper.FormatKey(group, name)}?";
        // The closure captures group and name, so the confirm acts on this trigger even if the
        // rows reload while the dialog is open.
        _pauseAction = reason => PauseTrigger(group, name, reason);
    }

    private void PromptPauseGroup(string group)
    {
        _pauseTitle = "Pause trigger group";
        _pauseMessage = $"Pause every trigger in {group}?";
        // The group is captured the same way. The dialog wording says every trigger in the group,
        // matching ExecuteGroupMutatingActionAsync, which is not limited to this page.
        _pauseAction = reason => PauseGroup(group, reason);
    }

    /// <summary>
    /// The action is taken and the field cleared before it runs. The dialog closes at once, and a
    /// second confirm finds null and does nothing.
    /// </summary>
    private Task ConfirmPauseAsync(string reason)
    {
        Func<string, Task>? action = _pauseAction;
        _pauseAction = null;
        return action is null ? Task.CompletedTask : action(reason);
    }

    private Task CancelPauseAsync()
    {
        _pauseAction = null;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The reason is turned into pause details by the action log before the call, and the same text
    /// forms both the toast and the log target.
    /// </summary>
    private Task PauseTrigger(string group, string name, string reason)
    {
        PauseDetails details = ActionLog.PauseDetailsFor(reason);
        return ExecuteMutatingActionAsync(
            () => Api.PauseTriggerWith(Scheduler.ActiveSchedulerName, new TriggerKeyDto(group, name), details),
            $"Paused trigger {DisplayValueHelper.FormatKey(group, name)}.",
            $"Trigger {DisplayValueHelper.FormatKey(group, name)} was not paused - it no longer exists or cannot be paused.",
            nameof(PauseTrigger),
            DisplayValueHelper.FormatKey(group, name));
    }

    private Task ResumeTrigger(string group, string name)
        => ExecuteMutatingActionAsync(
            () => Api.ResumeTrigger(Scheduler.ActiveSchedulerName, new TriggerKeyDto(group, name)),
            $"Resumed trigger {DisplayValueHelper.FormatKey(group, name)}.",
            $"Trigger {DisplayValueHelper.FormatKey(group, name)} was not resumed - it no longer exists or was not paused.",
            nameof(ResumeTrigger),
            DisplayValueHelper.FormatKey(group, name));

    /// <summary>
    /// The details are built once and shared by every trigger of the group.
    /// </summary>
    private Task PauseGroup(string group, string reason)
    {
        PauseDetails details = ActionLog.PauseDetailsFor(reason);
        return ExecuteGroupMutatingActionAsync(group, (schedulerName, triggerKey) => Api.PauseTriggerWith(schedulerName, triggerKey, details), "Paused");
    }

    private Task ResumeGroup(string group)
        => ExecuteGroupMutatingActionAsync(group, (schedulerName, triggerKey) => Api.ResumeTrigger(schedulerName, triggerKey), "Resumed");

    // The state buttons are one-click filters: they set the state input too,
    // so the form shows what runs.
    private Task ShowAllStates() => ApplyStateFilter(null);

    private Task ShowErrorStateOnly() => ApplyStateFilter(TriggerState.Error);

    private Task ShowExecutingStateOnly() => ApplyStateFilter(TriggerState.Executing);

    private Task ShowAwaitingStateOnly() => ApplyStateFilter(TriggerState.AwaitingContinuation);

    /// <summary>
    /// Keeps all other applied filters and replaces only the state. For example, with group "x"
    /// applied and an unapplied name typed, pressing Error only filters group "x" in Error state,
    /// and the typed name stays in its field.
    /// </summary>
    private Task ApplyStateFilter(TriggerState? state)
    {
        _stateInput = state?.ToString() ?? string.Empty;
        return ApplyAsync(_applied with { State = state });
    }

    private string GetStateFilterButtonClass(TriggerState? state)
        => _applied.State == state ? "qz-button-primary" : string.Empty;

    /// <summary>
    /// Stores the target and opens the dialog. The call itself waits for ConfirmUnscheduleAsync.
    /// </summary>
    private void PromptUnschedule(string group, string name)
    {
        _pendingGroup = group;
        _pendingName = name;
        _pendingTriggerKey = DisplayValueHelper.FormatKey(group, name);
        _showUnscheduleConfirm = true;
    }

    private async Task ConfirmUnscheduleAsync()
    {
        // Without a stored target the dialog just closes.
        if (string.IsNullOrWhiteSpace(_pendingGroup) || string.IsNullOrWhiteSpace(_pendingName))
        {
            _showUnscheduleConfirm = false;
            return;
        }

        await ExecuteMutatingActionAsync(
            () => Api.UnscheduleJob(Scheduler.ActiveSchedulerName, new TriggerKeyDto(_pendingGroup, _pendingName)),
            $"Unscheduled trigger {DisplayValueHelper.FormatKey(_pendingGroup, _pendingName)}.",
            $"Trigger {DisplayValueHelper.FormatKey(_pendingGroup, _pendingName)} was not unscheduled - it no longer exists.",
            "UnscheduleTrigger",
            DisplayValueHelper.FormatKey(_pendingGroup, _pendingName));
        // The dialog closes only after the call and the reload finish. The pending fields are left
        // for the next prompt to overwrite.
        _showUnscheduleConfirm = false;
    }

    private Task CancelUnscheduleAsync()
    {
        _showUnscheduleConfirm = false;
        return Task.CompletedTask;
    }

    private void ToggleSelection(TriggerKeyDto key, ChangeEventArgs args)
    {
        if (IsChecked(args))
        {
            _selected.Add(key);
        }
        else
        {
            _selected.Remove(key);
        }
    }

    // Selects or clears every trigger of a group at once: the group is a natural
    // boundary for these operations, and the page holds triggers of other groups
    // that a record-down-the-column style "select all" would sweep along.
    private void ToggleGroupSelection(List<TriggerHeaderDto> rows, ChangeEventArgs args)
    {
        bool select = IsChecked(args);
        foreach (TriggerHeaderDto row in rows)
        {
            // Keys are rebuilt from row values, the same way the row checkboxes build theirs, so
            // both kinds of toggle agree on the set.
            TriggerKeyDto key = new(row.Group, row.Name);
            if (select)
            {
                _selected.Add(key);
            }
            else
            {
                _selected.Remove(key);
            }
        }
    }

    /// <summary>
    /// An empty row list returns false, so an empty group never shows as fully selected.
    /// </summary>
    private bool AllSelected(List<TriggerHeaderDto> rows)
    {
        foreach (TriggerHeaderDto row in rows)
        {
            if (!_selected.Contains(new TriggerKeyDto(row.Group, row.Name)))
            {
                return false;
            }
        }

        return rows.Count > 0;
    }

    /// <summary>
    /// Accepts a bool or the text "true" or "false". Any other value counts as unchecked.
    /// </summary>
    private static bool IsChecked(ChangeEventArgs args)
        => args.Value is bool value ? value : bool.TryParse(args.Value as string, out bool parsed) && parsed;

    private void ClearSelection() => _selected.Clear();

    private void DismissBulkResult() => _bulkResult = null;

    // Ordered by group then name so the per-key outcome list reads like the
    // listing the operator selected from, and dedup is already done by the set.
    private List<TriggerKeyDto> SelectedKeys()
    {
        List<TriggerKeyDto> keys = _selected.ToList();
        // Ordinal comparison sorts by code point. For example "B" comes before "a".
        keys.Sort(static (left, right) =>
        {
            int compare = string.CompareOrdinal(left.Group, right.Group);
            return compare != 0 ? compare : string.CompareOrdinal(left.Name, right.Name);
        });
        return keys;
    }

    // The selection lives in the table, so the pause dialog names how many
    // triggers it covers.
    private void PromptPauseSelection()
    {
        int count = _selected.Count;
        _pauseTitle = "Pause selected triggers";
        _pauseMessage = $"Pause {count.ToString(CultureInfo.InvariantCulture)} selected trigger(s)?";
        // The dialog's confirm passes the reason straight to PauseSelectionAsync.
        _pauseAction = PauseSelectionAsync;
    }

    private Task PauseSelectionAsync(string reason)
    {
        PauseDetails details = ActionLog.PauseDetailsFor(reason);
        return ExecuteBulkAsync(
            nameof(PauseTrigger), "Paused", "not paused - it no longer exists or was already paused",
            (schedulerName, keys) => PauseDetails.SaysNothing(details)
                ? Api.PauseTriggers(schedulerName, keys)
                : KeyAtATimeAsync(keys, key => Api.PauseTriggerWith(schedulerName, key, details)));
    }

    private Task ResumeSelectionAsync()
        => ExecuteBulkAsync(
            nameof(ResumeTrigger), "Resumed", "not resumed - it no longer exists or was not paused",
            (schedulerName, keys) => Api.ResumeTriggers(schedulerName, keys));

    private void PromptUnscheduleSelection() => _showBulkUnscheduleConfirm = true;

    private async Task UnscheduleSelectionAsync()
    {
        // The dialog closes before the run, so the summary shows with the dialog already gone.
        _showBulkUnscheduleConfirm = false;
        await ExecuteBulkAsync(
            "UnscheduleTrigger", "Unscheduled", "not unscheduled - it no longer exists",
            (schedulerName, keys) => Api.UnscheduleJobs(schedulerName, keys));
    }

    private Task CancelBulkUnscheduleAsync()
    {
        _showBulkUnscheduleConfirm = false;
        return Task.CompletedTask;
    }

    // Pause details travel only with the single-key request, so each selected
    // key runs on its own. A key that throws keeps its message in _keyFailures
    // for the log.
    private async ValueTask<List<TriggerKeyDto>> KeyAtATimeAsync(List<TriggerKeyDto> keys, Func<TriggerKeyDto, ValueTask<bool>> operation)
    {
        List<TriggerKeyDto> applied = new();
        foreach (TriggerKeyDto key in keys)
        {
            try
            {
                // A false result neither adds the key nor records a failure. ExecuteBulkAsync then
                // lists it with the missed reason. An exception on one key does not stop the rest.
                if (await operation(key))
                {
                    applied.Add(key);
                }
            }
            catch (Exception ex)
            {
                _keyFailures[key] = ex.Message;
            }
        }

        return applied;
    }

    // Every outcome is written to the action log. The toast carries the run's
    // summary, as an error when a key failed, and the per-key miss list is
    // written into _bulkResult so the panel below the actions names exactly
    // which selected trigger did not take and why.
    private async Task ExecuteBulkAsync(string actionName, string verb, string missedReason, Func<string, List<TriggerKeyDto>, ValueTask<List<TriggerKeyDto>>> operation)
    {
        // The scheduler name and a sorted snapshot of the selection are taken once, so every key
        // in the run is logged against the same scheduler.
        string schedulerName = Scheduler.ActiveSchedulerName;
        List<TriggerKeyDto> keys = SelectedKeys();
        if (IsReadOnly || string.IsNullOrWhiteSpace(schedulerName) || keys.Count == 0)
        {
            return;
        }

        // Log detail shared by every key. With three keys it reads "one of 3 selected".
        string batch = $"one of {keys.Count.ToString(CultureInfo.InvariantCulture)} selected";
        // Cleared before the operation, because KeyAtATimeAsync writes into it while the operation
        // runs.
        _keyFailures.Clear();
        HashSet<TriggerKeyDto> applied;
        try
        {
            applied = new HashSet<TriggerKeyDto>();
            List<TriggerKeyDto> appliedKeys = await operation(schedulerName, keys);
            // Only keys that were in the selection are examined below, so any other key the
            // operation returns is not counted.
            foreach (TriggerKeyDto key in appliedKeys)
            {
                applied.Add(key);
            }
        }
        catch (Exception ex)
        {
            // A failure of the whole operation means no key is known applied,
            // so every key is recorded with it.
            applied = new HashSet<TriggerKeyDto>();
            foreach (TriggerKeyDto key in keys)
            {
                _keyFailures[key] = ex.Message;
            }
        }

        List<(TriggerKeyDto Key, string Evidence)> misses = new();
        foreach (TriggerKeyDto key in keys)
        {
            string target = DisplayValueHelper.FormatKey(key.Group, key.Name);
            if (applied.Contains(key))
            {
                ActionLog.Record(schedulerName, actionName, target, succeeded: true, detail: batch);
                continue;
            }

            // Each key ends in one of three ways: applied, failed with its exception message, or
            // not applied with the missed reason. For example, three keys with one applied, one
            // throwing and one returning false give "Paused 1 of 3 selected trigger(s).", two
            // misses, and an error toast ending "1 failed."
            if (_keyFailures.TryGetValue(key, out string? failure))
            {
                misses.Add((key, failure));
                ActionLog.Record(schedulerName, actionName, target, succeeded: false, detail: $"{batch}; {failure}");
            }
            else
            {
                misses.Add((key, missedReason));
                ActionLog.Record(schedulerName, actionName, target, succeeded: false, detail: $"{batch}; {missedReason}");
            }
        }

        string summary = $"{verb} {applied.Count.ToString(CultureInfo.InvariantCulture)} of {keys.Count.ToString(CultureInfo.InvariantCulture)} selected trigger(s).";
        if (misses.Count == 0)
        {
            // With no misses there is no panel; only the success toast remains.
            _bulkResult = null;
            Toasts.Success(summary);
        }
        else
        {
            _bulkResult = new BulkResult(summary, misses);
            if (_keyFailures.Count > 0)
            {
                Toasts.Error($"{summary} {_keyFailures.Count.ToString(CultureInfo.InvariantCulture)} failed.");
            }
            else
            {
                Toasts.Info(summary);
            }
        }

        // Both are cleared so the next run and the reloaded listing start empty.
        _keyFailures.Clear();
        _selected.Clear();
        await LoadDataAsync();
    }

    /// <summary>
    /// Guarded by read-only and by an active scheduler name. A false result is logged as not
    /// succeeded and shown as an info toast. The listing is reloaded only when the call returns. An
    /// exception is logged and toasted and also set as _error, which replaces the listing with the
    /// error alert.
    /// </summary>
    private async Task ExecuteMutatingActionAsync(Func<ValueTask<bool>> operation, string successMessage, string noOpMessage, string actionName, string target)
    {
        if (IsReadOnly || string.IsNullOrWhiteSpace(Scheduler.ActiveSchedulerName))
        {
            return;
        }

        try
        {
            bool applied = await operation();
            ActionLog.Record(Scheduler.ActiveSchedulerName, actionName, target, succeeded: applied);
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
            ActionLog.Record(Scheduler.ActiveSchedulerName, actionName, target, succeeded: false, detail: ex.Message);
            Toasts.Error(ex.Message);
        }
    }

    private async Task ExecuteGroupMutatingActionAsync(string group, Func<string, TriggerKeyDto, ValueTask<bool>> operation, string actionVerb)
    {
        // Read once so every query, call and log entry below uses the same scheduler.
        string? schedulerName = Scheduler.ActiveSchedulerName;
        if (IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return;
        }

        try
        {
            List<TriggerHeaderDto> triggersInGroup = new();
            // The API filter is "contains", so it also returns other groups whose names include
            // this one. The exact ordinal check below keeps only this group. Pages of 250 are
            // fetched until the result says there are no more or a page comes back empty.
            DashboardTriggerQuery groupQuery = new() { GroupContains = group, Take = 250 };
            while (true)
            {
                PagedResult<TriggerHeaderDto> page = await Api.QueryTriggers(schedulerName, groupQuery);
                foreach (TriggerHeaderDto item in page.Items)
                {
                    if (string.Equals(item.Group, group, StringComparison.Ordinal))
                    {
                        triggersInGroup.Add(item);
                    }
                }

                if (!page.HasMore || page.Items.Count == 0)
                {
                    break;
                }

                // Skip advances by the number of items actually returned, not by Take.
                groupQuery = groupQuery with { Skip = groupQuery.Skip + page.Items.Count };
            }

            int appliedCount = 0;
            // Triggers are handled one at a time. If one call throws, the remaining triggers are
            // skipped, and the ones already done stay changed while the log records a failure.
            foreach (TriggerHeaderDto trigger in triggersInGroup)
            {
                bool applied = await operation(schedulerName, new TriggerKeyDto(trigger.Group, trigger.Name));
                if (applied)
                {
                    appliedCount++;
                }
            }

            // Logged as succeeded even when no trigger was applied; the counts in the detail tell,
            // for example "0 of 4 trigger(s)".
            ActionLog.Record(schedulerName, $"{actionVerb}TriggerGroup", group, succeeded: true, detail: $"{appliedCount} of {triggersInGroup.Count} trigger(s)");
            Toasts.Success($"{actionVerb} {appliedCount} of {triggersInGroup.Count} trigger(s) in group {group}.");
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            ActionLog.Record(schedulerName, $"{actionVerb}TriggerGroup", group, succeeded: false, detail: ex.Message);
            Toasts.Error(ex.Message);
        }
    }

    /// <summary>
    /// Removes the handler so the scheduler state no longer calls into this page once it is gone.
    /// </summary>
    public void Dispose()
    {
        Scheduler.OnSchedulerChanged -= OnSchedulerChanged;
    }

    /// <summary>
    /// Value equality of this record drives both the early return in OnParametersSetAsync and
    /// IsEmpty. Both parsers build every string through Trim, so strings are never null.
    /// </summary>
    private sealed record TriggerFilters(
        string Group,
        string Name,
        string JobGroup,
        string JobName,
        string Calendar,
        TriggerState? State,
        DateTimeOffset? NextFireBefore)
    {
        /// <summary>
        /// All strings empty and no state or time: the filter set that lists everything.
        /// </summary>
        public static readonly TriggerFilters None = new(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null, null);

        /// <summary>
        /// True only when every field equals None's.
        /// </summary>
        public bool IsEmpty => this == None;
    }

    /// <summary>
    /// Summary line plus each missed key with its reason, shown in the bulk result panel.
    /// </summary>
    private sealed record BulkResult(string Summary, List<(TriggerKeyDto Key, string Evidence)> Misses);
}
