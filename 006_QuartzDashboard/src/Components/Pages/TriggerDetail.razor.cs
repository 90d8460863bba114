/*
 * Shows one Quartz trigger, picked by the Group and Name route values, as a page built by hand
 * with RenderTreeBuilder. LoadDataAsync fills the private fields: the trigger, its state, pause
 * info, cron expression, misfire name and whether a continuation parent still exists. The render
 * methods only read those fields. Loading runs on init, whenever parameters are set, on Retry,
 * after every action and when SchedulerState raises OnSchedulerChanged. Buttons mostly flip flags
 * that open dialogs, and confirmed changes go through the ExecuteMutatingActionAsync overloads,
 * which call the API, log, toast and reload. The event subscription made in OnInitializedAsync is
 * removed in Dispose.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Pages;

[Route("/quartz/triggers/{Group}/{Name}")]
public class TriggerDetail : ComponentBase, IDisposable
{
    /// <summary>
    /// Message from the last failed load or action; while it is non-blank it replaces the trigger
    /// content with an ErrorAlert, until a load clears it.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Null both when the API returns no trigger and when no scheduler is active; either way the
    /// page renders "Trigger not found."
    /// </summary>
    private ITrigger? _trigger;

    /// <summary>
    /// Starts true so the first render, which happens before OnInitializedAsync's load completes,
    /// shows the spinner instead of "Trigger not found."
    /// </summary>
    private bool _isLoading = true;
    private TriggerState _triggerState = TriggerState.None;
    private PauseInfo? _pause;
    private bool _showPausePrompt;
    /// <summary>
    /// True only when the trigger has a continuation parent and the parent's state lookup returned
    /// something other than TriggerState.None; it decides between a link and the "no longer
    /// scheduled" note.
    /// </summary>
    private bool _continuationParentExists;
    private bool _showUnscheduleConfirm;
    /// <summary>
    /// Set only for cron triggers; null hides both the cron editor and the upcoming-fires list.
    /// </summary>
    private string? _cronExpression;
    /// <summary>
    /// Holds the input's text, separate from _cronExpression so Reset can restore the loaded value;
    /// every load overwrites it.
    /// </summary>
    private string _editedCronExpression = string.Empty;
    private string _misfireName = string.Empty;
    private bool _editing;
    /// <summary>
    /// Reason reported by TriggerDetailsEditor. It disables the Edit button and shows a note, and
    /// it is cleared only by OnSchedulerChanged, not by ordinary reloads.
    /// </summary>
    private string? _editUnavailable;
    private bool _showBackfill;
    /// <summary>
    /// Same pattern as _editUnavailable, but the reason comes from BackfillDialog and disables the
    /// Backfill button.
    /// </summary>
    private string? _backfillUnavailable;

    [Parameter]
    public string Group { get; set; } = string.Empty;

    [Parameter]
    public string Name { get; set; } = string.Empty;

    [Inject]
    private DashboardActionLog ActionLog { get; set; } = default!;

    [Inject]
    private ToastService Toasts { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IOptions<QuartzDashboardOptions> Options { get; set; } = default!;

    [Inject]
    private SchedulerState Scheduler { get; set; } = default!;

    [Inject]
    private IQuartzApiClient Api { get; set; } = default!;

    /// <summary>
    /// Read from options on each access, so the render checks and the action guards use the current
    /// setting.
    /// </summary>
    private bool IsReadOnly => Options.Value.ReadOnly;

    /// <summary>
    /// Builds a new DTO from the route values on each access, so it always follows the current
    /// Group and Name.
    /// </summary>
    private TriggerKeyDto TriggerKey => new(this.Group, this.Name);

    private JobDataMap? TriggerDataMap => this._trigger?.JobDataMap;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals that are unique across all the Build methods,
        // letting the diffing algorithm match frames between renders whichever branch was taken.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");
        builder.AddMarkupContent(2, "<h1>Trigger Detail</h1>");

        // Order matters: loading wins over an error, and an error wins over a missing trigger, so
        // a stale _trigger is not shown while _error is set.
        if (this._isLoading)
        {
            builder.OpenComponent<LoadingSpinner>(3);
            builder.CloseComponent();
        }
        else if (!string.IsNullOrWhiteSpace(this._error))
        {
            builder.OpenComponent<ErrorAlert>(4);
            builder.AddComponentParameter(5, "Message", this._error);
            // Retry reruns the full load; the callback is bound to this component, so the page
            // re-renders once the load finishes.
            builder.AddComponentParameter(6, "OnRetry", EventCallback.Factory.Create(this, this.LoadDataAsync));
            builder.CloseComponent();
        }
        else if (this._trigger is null)
        {
            builder.AddMarkupContent(7, "<p class=\"qz-muted\">Trigger not found.</p>");
        }
        else
        {
            this.BuildTriggerContent(builder, this._trigger);
        }

        builder.CloseElement();
        builder.AddMarkupContent(192, "\n\n");

        // Dialogs sit outside the page div and are emitted in every state. The unschedule and
        // pause dialogs are always present and open only through their IsOpen flags.
        this.BuildDialogs(builder);
    }

    private void BuildTriggerContent(RenderTreeBuilder builder, ITrigger trigger)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "qz-row");
        builder.OpenComponent<KeyBadge>(10);
        builder.AddComponentParameter(11, "GroupName", this.Group);
        builder.AddComponentParameter(12, "ItemName", this.Name);
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\n");
        builder.OpenComponent<StateIndicator>(14);
        // The enum is passed by name, e.g. TriggerState.Paused becomes "Paused".
        builder.AddComponentParameter(15, "State", this._triggerState.ToString());
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n");
        builder.OpenComponent<PauseNote>(17);
        builder.AddComponentParameter(18, "Pause", this._pause);
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\n");
        builder.OpenElement(20, "a");
        builder.AddAttribute(21, "class", "qz-details-link");
        builder.AddAttribute(22, "href", this.GetHistoryPathForTrigger(this.Group, this.Name));
        builder.AddContent(23, "View execution history");
        builder.CloseElement();
        builder.CloseElement();

        // Hiding the buttons is only one layer; ExecuteMutatingActionAsync and RescheduleCronAsync
        // check IsReadOnly again before calling the API.
        if (!this.IsReadOnly)
        {
            this.BuildActions(builder);
        }

        // The editor is mounted only while _editing is true. Cancel, save or an unavailable report
        // sets the flag back to false, which unmounts it.
        if (this._editing && !this.IsReadOnly)
        {
            builder.OpenComponent<TriggerDetailsEditor>(73);
            builder.AddComponentParameter(74, "Trigger", trigger);
            builder.AddComponentParameter(75, "OnSaved", EventCallback.Factory.Create(this, this.OnDetailsSavedAsync));
            builder.AddComponentParameter(76, "OnUnavailable", EventCallback.Factory.Create<string>(this, this.OnEditingUnavailable));
            builder.AddComponentParameter(77, "OnCancel", EventCallback.Factory.Create(this, this.CancelEditing));
            builder.CloseComponent();
        }

        this.BuildDetailsTable(builder, trigger);

        builder.AddMarkupContent(159, "<h2>JobDataMap</h2>\n");
        builder.OpenComponent<JobDataMapEditor>(160);
        builder.AddComponentParameter(161, "DataMap", this.TriggerDataMap);
        // The data map is always shown read-only here, whatever the dashboard's ReadOnly option
        // says.
        builder.AddComponentParameter(162, "ReadOnly", true);
        builder.CloseComponent();

        // Editing needs a cron trigger and write access, but the upcoming-fires list below needs
        // only a cron trigger, so it also appears in read-only mode.
        if (!this.IsReadOnly && !string.IsNullOrWhiteSpace(this._cronExpression))
        {
            this.BuildCronEditor(builder);
        }

        if (!string.IsNullOrWhiteSpace(this._cronExpression))
        {
            builder.AddMarkupContent(188, "<h2>Upcoming cron fires</h2>\n");
            builder.OpenComponent<CronNextFires>(189);
            builder.AddComponentParameter(190, "Expression", this._cronExpression);
            builder.AddComponentParameter(191, "Count", 5);
            builder.CloseComponent();
        }
    }

    private void BuildActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "qz-actions");

        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "type", "button");
        builder.AddAttribute(28, "class", "qz-button");
        // Pause only opens PauseDialog; the API call waits for the reason the dialog returns
        // through PauseAsync. Resume and Reset error state act immediately, without a confirmation
        // step.
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.PromptPause));
        builder.AddContent(30, "Pause");
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n");

        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "type", "button");
        builder.AddAttribute(34, "class", "qz-button");
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.ResumeAsync));
        builder.AddContent(36, "Resume");
        builder.CloseElement();
        builder.AddMarkupContent(37, "\n");

        builder.OpenElement(38, "button");
        builder.AddAttribute(39, "type", "button");
        builder.AddAttribute(40, "class", "qz-button");
        builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.ResetFromErrorAsync));
        builder.AddContent(42, "Reset error state");
        builder.CloseElement();
        builder.AddMarkupContent(43, "\n");

        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "type", "button");
        builder.AddAttribute(46, "class", "qz-button qz-trigger-edit");
        // Disabled while the editor is already open or after the editor reported it cannot handle
        // this trigger; the title carries that reason as a tooltip.
        builder.AddAttribute(47, "disabled", this._editing || this._editUnavailable is not null);
        builder.AddAttribute(48, "title", this._editUnavailable);
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.StartEditing));
        builder.AddContent(50, "Edit details");
        builder.CloseElement();
        builder.AddMarkupContent(51, "\n");

        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "type", "button");
        builder.AddAttribute(54, "class", "qz-button qz-trigger-backfill");
        // Unlike Edit, Backfill stays enabled while its dialog is open; it is disabled only by a
        // reported reason.
        builder.AddAttribute(55, "disabled", this._backfillUnavailable is not null);
        builder.AddAttribute(56, "title", this._backfillUnavailable);
        builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.PromptBackfill));
        builder.AddMarkupContent(58, "Backfill…");
        builder.CloseElement();
        builder.AddMarkupContent(59, "\n");

        builder.OpenElement(60, "button");
        builder.AddAttribute(61, "type", "button");
        builder.AddAttribute(62, "class", "qz-button qz-button-danger");
        builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.PromptUnschedule));
        builder.AddContent(64, "Unschedule");
        builder.CloseElement();

        builder.CloseElement();

        // The property pattern both checks for null and captures the value, so the note appears
        // only when a reason was reported.
        if (this._editUnavailable is { } editUnavailable)
        {
            builder.OpenElement(65, "p");
            builder.AddAttribute(66, "class", "qz-muted");
            builder.AddAttribute(67, "data-testid", "trigger-editor-unavailable");
            builder.AddContent(68, editUnavailable);
            builder.CloseElement();
        }

        if (this._backfillUnavailable is { } backfillUnavailable)
        {
            builder.OpenElement(69, "p");
            builder.AddAttribute(70, "class", "qz-muted");
            builder.AddAttribute(71, "data-testid", "trigger-backfill-unavailable");
            builder.AddContent(72, backfillUnavailable);
            builder.CloseElement();
        }
    }

    private void BuildDetailsTable(RenderTreeBuilder builder, ITrigger trigger)
    {
        builder.OpenElement(78, "table");
        builder.AddAttribute(79, "class", "qz-table");
        builder.OpenElement(80, "tbody");

        builder.OpenElement(81, "tr");
        builder.AddMarkupContent(82, "<th>Type</th>");
        builder.OpenElement(83, "td");
        builder.AddContent(84, TriggerDisplay.TypeName(trigger));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(85, "\n");

        builder.OpenElement(86, "tr");
        builder.AddMarkupContent(87, "<th>Execution Group</th>");
        builder.OpenElement(88, "td");
        string? executionGroup = trigger.ExecutionGroup;
        // Null and empty values both show an em dash, so the cell is never blank.
        builder.AddContent(89, string.IsNullOrEmpty(executionGroup) ? "—" : executionGroup);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(90, "\n");

        builder.OpenElement(91, "tr");
        builder.AddMarkupContent(92, "<th>Description</th>");
        builder.OpenElement(93, "td");
        // Description is added as-is; a null renders as an empty cell.
        builder.AddContent(94, trigger.Description);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(95, "\n");

        builder.OpenElement(96, "tr");
        builder.AddMarkupContent(97, "<th>Priority</th>");
        builder.OpenElement(98, "td");
        builder.AddContent(99, trigger.Priority);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(100, "\n");

        builder.OpenElement(101, "tr");
        builder.AddMarkupContent(102, "<th>Calendar</th>");
        builder.OpenElement(103, "td");
        string? calendarName = trigger.CalendarName;
        builder.AddContent(104, string.IsNullOrEmpty(calendarName) ? "—" : calendarName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(105, "\n");

        builder.OpenElement(106, "tr");
        builder.AddMarkupContent(107, "<th>Preferred Node</th>");
        builder.OpenElement(108, "td");
        // See DisplayPreferredNode for how the none, automatic and explicit cases are turned into
        // text.
        builder.AddContent(109, DisplayPreferredNode(trigger.PreferredNode));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(110, "\n");

        builder.OpenElement(111, "tr");
        builder.AddMarkupContent(112, "<th>Misfire Instruction</th>");
        builder.OpenElement(113, "td");
        // Computed once per load by TriggerDetailsForm.MisfireNameOf, not on each render.
        builder.AddContent(114, this._misfireName);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(115, "\n");

        builder.OpenElement(116, "tr");
        builder.AddMarkupContent(117, "<th>Schedule</th>");
        builder.OpenElement(118, "td");
        builder.AddContent(119, this.BuildScheduleDescription());
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(120, "\n");

        builder.OpenElement(121, "tr");
        builder.AddMarkupContent(122, "<th>Next Fire</th>");
        builder.OpenElement(123, "td");
        // Times are shown in the dashboard's selected time zone with the "u" format, e.g.
        // "2024-01-02 03:04:05Z"-style text.
        builder.AddContent(124, this.FormatDate(trigger.NextFireTimeUtc));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(125, "\n");

        builder.OpenElement(126, "tr");
        builder.AddMarkupContent(127, "<th>Previous Fire</th>");
        builder.OpenElement(128, "td");
        builder.AddContent(129, this.FormatDate(trigger.PreviousFireTimeUtc));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(130, "\n");

        builder.OpenElement(131, "tr");
        builder.AddMarkupContent(132, "<th>Retry Policy</th>");
        builder.OpenElement(133, "td");
        // A policy is shown in its stored text form; a trigger without one shows a dash.
        builder.AddContent(134, trigger.RetryPolicy is { } retryPolicy ? retryPolicy.ToStoredString() : "—");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(135, "\n");

        builder.OpenElement(136, "tr");
        builder.AddMarkupContent(137, "<th>Retry Attempt</th>");
        builder.OpenElement(138, "td");
        builder.AddContent(139, trigger.RetryAttempt);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(140, "\n");

        builder.OpenElement(141, "tr");
        builder.AddMarkupContent(142, "<th>Overlap Policy</th>");
        builder.OpenElement(143, "td");
        builder.AddContent(144, trigger.OverlapPolicy);
        builder.CloseElement();
        builder.CloseElement();

        // The global:: qualifier is required because the component's own TriggerKey property would
        // otherwise hide the Quartz.TriggerKey type inside this class.
        global::Quartz.TriggerKey? continuationParent = trigger.Continuation.Parent;
        if (continuationParent is not null)
        {
            string parentKeyText = DisplayValueHelper.FormatKey(continuationParent.Group, continuationParent.Name);

            builder.OpenElement(145, "tr");
            builder.AddMarkupContent(146, "<th>Continues after</th>\n");
            builder.OpenElement(147, "td");
            // The flag comes from the last load. A parent that existed then is linked even if it
            // has since been removed, until the next reload.
            if (this._continuationParentExists)
            {
                builder.OpenElement(148, "a");
                builder.AddAttribute(149, "class", "qz-details-link");
                builder.AddAttribute(150, "href", this.GetTriggerPath(continuationParent.Group, continuationParent.Name));
                builder.AddContent(151, parentKeyText);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(152, parentKeyText);
                builder.AddMarkupContent(153, "<span class=\"qz-muted\">&mdash; no longer scheduled</span>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(154, "\n");

            builder.OpenElement(155, "tr");
            builder.AddMarkupContent(156, "<th>When</th>");
            builder.OpenElement(157, "td");
            // Both continuation rows appear only when a parent is set; "When" shows the condition
            // that DisplayValueHelper formats.
            builder.AddContent(158, DisplayValueHelper.FormatContinuationCondition(trigger.Continuation.When));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildCronEditor(RenderTreeBuilder builder)
    {
        builder.OpenElement(163, "section");
        builder.AddAttribute(164, "class", "qz-section");
        builder.AddMarkupContent(165, "<h2>Edit cron schedule</h2>\n");

        builder.OpenElement(166, "div");
        builder.AddAttribute(167, "class", "qz-form-group");
        builder.AddMarkupContent(168, "<label class=\"qz-form-label\" for=\"trigger-cron-expression\">Cron expression</label>\n");
        builder.OpenElement(169, "input");
        builder.AddAttribute(170, "id", "trigger-cron-expression");
        builder.AddAttribute(171, "class", "qz-input qz-input-mono");
        // This is a hand-written @bind: FormatValue renders the field, and the binder writes the
        // input back on the change event, i.e. when the field loses focus, not on each keystroke.
        builder.AddAttribute(172, "value", BindConverter.FormatValue(this._editedCronExpression));
        builder.AddAttribute(173, "onchange", EventCallback.Factory.CreateBinder(
            this,
            value => this._editedCronExpression = value,
            this._editedCronExpression));
        // Tells the renderer that the onchange handler updates "value", so the DOM value and the
        // field stay in sync between renders.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(174, "\n");

        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "qz-actions qz-group-actions");
        builder.OpenElement(177, "button");
        builder.AddAttribute(178, "type", "button");
        builder.AddAttribute(179, "class", "qz-button qz-button-primary");
        // Save takes whatever text was last committed by onchange; Reset discards edits by copying
        // _cronExpression back.
        builder.AddAttribute(180, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.RescheduleCronAsync));
        builder.AddContent(181, "Save schedule");
        builder.CloseElement();
        builder.AddMarkupContent(182, "\n");
        builder.OpenElement(183, "button");
        builder.AddAttribute(184, "type", "button");
        builder.AddAttribute(185, "class", "qz-button");
        builder.AddAttribute(186, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.ResetCronEditAsync));
        builder.AddContent(187, "Reset");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildDialogs(RenderTreeBuilder builder)
    {
        // Computed even before a trigger loads, because the pause and unschedule dialogs are
        // emitted in every state.
        string keyText = DisplayValueHelper.FormatKey(this.Group, this.Name);

        builder.OpenComponent<ConfirmDialog>(193);
        builder.AddComponentParameter(194, "IsOpen", this._showUnscheduleConfirm);
        builder.AddComponentParameter(195, "Title", "Unschedule trigger");
        builder.AddComponentParameter(196, "Message", "Unschedule " + keyText + "?");
        builder.AddComponentParameter(197, "OnConfirm", EventCallback.Factory.Create(this, this.UnscheduleAsync));
        builder.AddComponentParameter(198, "OnCancel", EventCallback.Factory.Create(this, this.CancelUnscheduleAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(199, "\n\n");

        builder.OpenComponent<PauseDialog>(200);
        builder.AddComponentParameter(201, "IsOpen", this._showPausePrompt);
        builder.AddComponentParameter(202, "Title", "Pause trigger");
        builder.AddComponentParameter(203, "Message", "Pause " + keyText + "?");
        // The confirm callback carries the reason the user typed, which PauseAsync turns into
        // PauseDetails.
        builder.AddComponentParameter(204, "OnConfirm", EventCallback.Factory.Create<string>(this, this.PauseAsync));
        builder.AddComponentParameter(205, "OnCancel", EventCallback.Factory.Create(this, this.CancelPauseAsync));
        builder.CloseComponent();

        // BackfillDialog needs a real trigger, so unlike the other two dialogs it is only emitted
        // once one is loaded and writes are allowed.
        if (this._trigger is not null && !this.IsReadOnly)
        {
            builder.OpenComponent<BackfillDialog>(206);
            builder.AddComponentParameter(207, "Trigger", this._trigger);
            builder.AddComponentParameter(208, "IsOpen", this._showBackfill);
            builder.AddComponentParameter(209, "OnBackfilled", EventCallback.Factory.Create(this, this.OnBackfilledAsync));
            builder.AddComponentParameter(210, "OnUnavailable", EventCallback.Factory.Create<string>(this, this.OnBackfillUnavailable));
            builder.AddComponentParameter(211, "OnCancel", EventCallback.Factory.Create(this, this.CancelBackfill));
            builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // The handler is attached before the first load, so a scheduler switch during that load
        // still triggers a reload.
        Scheduler.OnSchedulerChanged += this.OnSchedulerChanged;
        await this.LoadDataAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        // This also runs on the first render, right after OnInitializedAsync, and again whenever
        // Group or Name change, e.g. after following the "Continues after" link to another trigger
        // on the same route.
        await this.LoadDataAsync();
    }

    private async void OnSchedulerChanged(object? sender, EventArgs e)
    {
        // The event can be raised off the renderer's synchronization context, so the resets, the
        // load and the re-render are marshalled through InvokeAsync.
        await this.InvokeAsync(async () =>
        {
            // A different scheduler may accept edits or backfills that the previous one refused,
            // so the sticky unavailable reasons are cleared and any open editor or backfill dialog
            // is closed.
            this._editUnavailable = null;
            this._editing = false;
            this._backfillUnavailable = null;
            this._showBackfill = false;
            await this.LoadDataAsync();
            // The event is not a UI event, so nothing re-renders on its own; this explicit call
            // shows the reloaded data.
            this.StateHasChanged();
        });
    }

    private async Task LoadDataAsync()
    {
        // Clearing _error here is what makes Retry and every reload dismiss a previous error
        // alert.
        this._isLoading = true;
        this._error = null;

        try
        {
            string schedulerName = Scheduler.ActiveSchedulerName;
            // With no active scheduler the page shows "Trigger not found."; the early return still
            // passes through finally, so loading is switched off.
            if (string.IsNullOrWhiteSpace(schedulerName))
            {
                this._trigger = null;
                this._triggerState = TriggerState.None;
                this._pause = null;
                return;
            }

            // The calls run one after another, and the pause record is fetched only when the state
            // is Paused, so an unpaused trigger costs two round trips.
            this._trigger = await Api.GetTrigger(schedulerName, this.TriggerKey);
            this._triggerState = await Api.GetTriggerState(schedulerName, this.TriggerKey);
            this._pause = this._triggerState == TriggerState.Paused
                ? await Api.GetTriggerPause(schedulerName, this.TriggerKey)
                : null;
            // The 'as' cast yields null for non-cron triggers, which hides the cron sections; the
            // editor text falls back to an empty string.
            this._cronExpression = (this._trigger as ICronTrigger)?.CronExpressionString;
            this._editedCronExpression = this._cronExpression ?? string.Empty;
            this._misfireName = TriggerDetailsForm.MisfireNameOf(this._trigger);

            global::Quartz.TriggerKey? continuationParent = this._trigger?.Continuation.Parent;
            // The && short-circuits, so the parent's state is queried only when a parent is set; a
            // state of None counts as "no longer scheduled".
            this._continuationParentExists = continuationParent is not null
                                             && await Api.GetTriggerState(
                                                    schedulerName,
                                                    new TriggerKeyDto(continuationParent.Group, continuationParent.Name))
                                                != TriggerState.None;
        }
        catch (Exception ex)
        {
            // Any failure keeps only its message. Fields assigned before the failing call keep
            // their new values, but the error branch in BuildRenderTree hides them.
            this._error = ex.Message;
        }
        finally
        {
            this._isLoading = false;
        }
    }

    private string BuildScheduleDescription()
    {
        if (this._trigger == null)
        {
            return string.Empty;
        }

        // When no summary is available for this trigger type, e.g. a null result, the type name is
        // shown instead, so the cell is never empty.
        return TriggerDisplay.ScheduleSummary(this._trigger)
               ?? TriggerDisplay.TypeName(this._trigger);
    }

    private string FormatDate(DateTimeOffset? value)
    {
        return Scheduler.FormatInSelectedTimeZone(value, "u");
    }

    private string GetTriggerPath(string group, string name)
    {
        // Group and name are escaped separately so a slash inside either stays one route segment,
        // e.g. group "a/b" becomes "a%2Fb".
        return DashboardLink.To(Options.Value, $"triggers/{Uri.EscapeDataString(group)}/{Uri.EscapeDataString(name)}");
    }

    private string GetHistoryPathForTrigger(string group, string name)
    {
        // The key is formatted first and then escaped as a single query value, so separators in it
        // cannot break the query string.
        string triggerKeyText = Uri.EscapeDataString(DisplayValueHelper.FormatKey(group, name));
        return DashboardLink.To(Options.Value, $"history?trigger={triggerKeyText}");
    }

    private void PromptPause() => this._showPausePrompt = true;

    private Task CancelPauseAsync()
    {
        this._showPausePrompt = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// The prompt closes before the call, so the dialog does not stay open during the request.
    /// Action names are plain strings written to the action log.
    /// </summary>
    private Task PauseAsync(string reason)
    {
        this._showPausePrompt = false;
        PauseDetails details = this.ActionLog.PauseDetailsFor(reason);
        return this.ExecuteMutatingActionAsync(
            () => Api.PauseTriggerWith(Scheduler.ActiveSchedulerName, this.TriggerKey, details),
            $"Paused trigger {DisplayValueHelper.FormatKey(this.Group, this.Name)}.",
            $"Trigger {DisplayValueHelper.FormatKey(this.Group, this.Name)} was not paused - it no longer exists or cannot be paused.",
            "PauseTrigger",
            DisplayValueHelper.FormatKey(this.Group, this.Name));
    }

    private Task ResumeAsync()
    {
        return this.ExecuteMutatingActionAsync(
            () => Api.ResumeTrigger(Scheduler.ActiveSchedulerName, this.TriggerKey),
            $"Resumed trigger {DisplayValueHelper.FormatKey(this.Group, this.Name)}.",
            $"Trigger {DisplayValueHelper.FormatKey(this.Group, this.Name)} was not resumed - it no longer exists or was not paused.",
            nameof(Api.ResumeTrigger),
            DisplayValueHelper.FormatKey(this.Group, this.Name));
    }

    private Task ResetFromErrorAsync()
    {
        return this.ExecuteMutatingActionAsync(
            () => Api.ResetTriggerFromErrorState(Scheduler.ActiveSchedulerName, this.TriggerKey),
            $"Reset error state for trigger {DisplayValueHelper.FormatKey(this.Group, this.Name)}.",
            $"Trigger {DisplayValueHelper.FormatKey(this.Group, this.Name)} was not reset - it no longer exists or is not in the error state.",
            nameof(Api.ResetTriggerFromErrorState),
            DisplayValueHelper.FormatKey(this.Group, this.Name));
    }

    /// <summary>
    /// The guard is repeated here so read-only mode or a missing scheduler returns quietly, before
    /// any validation toast can appear.
    /// </summary>
    private async Task RescheduleCronAsync()
    {
        string schedulerName = Scheduler.ActiveSchedulerName;
        if (this.IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return;
        }

        // The text is trimmed, so whitespace around an otherwise valid expression is accepted;
        // blank input gets an error toast and no API call.
        string expression = this._editedCronExpression.Trim();
        if (string.IsNullOrWhiteSpace(expression))
        {
            this.Toasts.Error("Cron expression is required.");
            return;
        }

        ITrigger? replacement;
        // TryWithCronExpression builds the replacement trigger; if it returns false, or no trigger
        // is loaded, nothing is sent.
        if (this._trigger is null || !TriggerPayloadBuilder.TryWithCronExpression(this._trigger, expression, out replacement))
        {
            this.Toasts.Error("This trigger cannot be rescheduled from the dashboard.");
            return;
        }

        RescheduleRequest request = new(replacement);
        // RescheduleJob takes the ValueTask overload, so success is assumed when it does not
        // throw, and no no-op message exists for this action.
        await this.ExecuteMutatingActionAsync(
            () => Api.RescheduleJob(schedulerName, this.TriggerKey, request),
            $"Rescheduled trigger {DisplayValueHelper.FormatKey(this.Group, this.Name)}.",
            "RescheduleTrigger",
            DisplayValueHelper.FormatKey(this.Group, this.Name));
    }

    private Task ResetCronEditAsync()
    {
        // This only resets the input; the saved schedule is untouched.
        this._editedCronExpression = this._cronExpression ?? string.Empty;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Three cases: none gives a dash; automatic gives "auto", or e.g. "auto (claimed by node1)"
    /// once a node has claimed it; otherwise the explicit node name, or a dash if it is null.
    /// </summary>
    private static string DisplayPreferredNode(PreferredNode preferredNode)
    {
        if (preferredNode.IsNone)
        {
            return "—";
        }

        if (preferredNode.IsAutomatic)
        {
            string? node = preferredNode.Node;
            return node is null ? "auto" : $"auto (claimed by {node})";
        }

        return preferredNode.Node ?? "—";
    }

    private void StartEditing()
    {
        // Like the other actions, this rechecks write access and needs a loaded trigger, because
        // the button can be reached in a stale render.
        if (this.IsReadOnly || this._trigger is null)
        {
            return;
        }

        this._editing = true;
    }

    private void CancelEditing() => this._editing = false;

    /// <summary>
    /// After a save the editor closes and the page reloads, showing the stored values rather than
    /// the form's.
    /// </summary>
    private async Task OnDetailsSavedAsync()
    {
        this._editing = false;
        await this.LoadDataAsync();
    }

    /// <summary>
    /// The reason sticks and keeps Edit disabled until OnSchedulerChanged clears it.
    /// </summary>
    private void OnEditingUnavailable(string reason)
    {
        this._editUnavailable = reason;
        this._editing = false;
    }

    private void PromptBackfill() => this._showBackfill = true;

    private void CancelBackfill() => this._showBackfill = false;

    private async Task OnBackfilledAsync()
    {
        this._showBackfill = false;
        await this.LoadDataAsync();
    }

    /// <summary>
    /// The reason sticks and keeps Backfill disabled until OnSchedulerChanged clears it.
    /// </summary>
    private void OnBackfillUnavailable(string reason)
    {
        this._backfillUnavailable = reason;
        this._showBackfill = false;
    }

    private void PromptUnschedule()
    {
        this._showUnscheduleConfirm = true;
    }

    private async Task UnscheduleAsync()
    {
        // The confirm dialog stays open until the call and reload finish, then closes whatever the
        // outcome.
        bool removed = await this.ExecuteMutatingActionAsync(
            () => Api.UnscheduleJob(Scheduler.ActiveSchedulerName, this.TriggerKey),
            $"Unscheduled trigger {DisplayValueHelper.FormatKey(this.Group, this.Name)}.",
            $"Trigger {DisplayValueHelper.FormatKey(this.Group, this.Name)} was not unscheduled - it no longer exists.",
            "UnscheduleTrigger",
            DisplayValueHelper.FormatKey(this.Group, this.Name));
        this._showUnscheduleConfirm = false;
        // Only a real removal leaves the page. A no-op or an error keeps the user here with the
        // toast, and the error alert too when the call failed.
        if (removed)
        {
            this.Navigation.NavigateTo(DashboardLink.To(this.Options.Value, "triggers"));
        }
    }

    private Task CancelUnscheduleAsync()
    {
        this._showUnscheduleConfirm = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Used for mutating actions whose <see cref="IQuartzApiClient"/> method returns
    /// <see cref="ValueTask"/> - i.e. those that throw when the target is missing rather than
    /// reporting a boolean "no-op"; success is implied by not throwing.
    /// </summary>
    private async Task<bool> ExecuteMutatingActionAsync(
        Func<ValueTask> operation,
        string successMessage,
        string actionName,
        string target)
    {
        // In read-only mode or with no active scheduler, this returns false without logging or
        // toasting anything.
        string schedulerName = Scheduler.ActiveSchedulerName;
        if (this.IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return false;
        }

        try
        {
            await operation();
            // The log entry and toast come before the reload; LoadDataAsync catches its own
            // errors, so a failed reload still returns true here.
            this.ActionLog.Record(schedulerName, actionName, target, succeeded: true, detail: null, nodeLocal: false);
            this.Toasts.Success(successMessage);
            await this.LoadDataAsync();
            return true;
        }
        catch (Exception ex)
        {
            // Setting _error makes the page show the ErrorAlert in place of the content until
            // Retry or the next load clears it.
            this._error = ex.Message;
            this.ActionLog.Record(schedulerName, actionName, target, succeeded: false, detail: ex.Message, nodeLocal: false);
            this.Toasts.Error(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Overload for API calls that report a no-op as false rather than throwing.
    /// </summary>
    private async Task<bool> ExecuteMutatingActionAsync(
        Func<ValueTask<bool>> operation,
        string successMessage,
        string noOpMessage,
        string actionName,
        string target)
    {
        string schedulerName = Scheduler.ActiveSchedulerName;
        if (this.IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return false;
        }

        try
        {
            bool applied = await operation();
            // A no-op is logged as not succeeded with no detail and shown as an info toast, not an
            // error, and the page still reloads.
            this.ActionLog.Record(schedulerName, actionName, target, applied, detail: null, nodeLocal: false);
            if (applied)
            {
                this.Toasts.Success(successMessage);
            }
            else
            {
                this.Toasts.Info(noOpMessage);
            }

            await this.LoadDataAsync();
            return applied;
        }
        catch (Exception ex)
        {
            this._error = ex.Message;
            this.ActionLog.Record(schedulerName, actionName, target, succeeded: false, detail: ex.Message, nodeLocal: false);
            this.Toasts.Error(ex.Message);
            return false;
        }
    }

    public void Dispose()
    {
        // The method group compares equal to the delegate added in OnInitializedAsync, so this
        // removes that same subscription.
        Scheduler.OnSchedulerChanged -= this.OnSchedulerChanged;
    }
}
