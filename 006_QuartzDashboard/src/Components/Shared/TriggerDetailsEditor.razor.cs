/*
 * Edits the details of a single trigger through a form model and saves them through the dashboard
 * API. The form is built from the Trigger parameter whenever a different trigger arrives, and the
 * inputs write back into it on change. Calendar names from the active scheduler are loaded once to
 * feed the calendar suggestions. Saving asks the form for a validated edit, sends it only when it
 * has changes, and records the outcome in the action log. It reports back through a toast, the
 * inline error list, or the parent's OnSaved and OnUnavailable callbacks.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Shared;

public class TriggerDetailsEditor : ComponentBase
{
    /// <summary>The trigger being edited.</summary>
    [Parameter, EditorRequired]
    public ITrigger Trigger { get; set; } = null!;

    /// <summary>
    /// Fires once the details have been saved.
    /// </summary>
    [Parameter]
    public EventCallback OnSaved { get; set; }

    /// <summary>
    /// Fires with the reason when the scheduler does not support saving these details.
    /// </summary>
    [Parameter]
    public EventCallback<string> OnUnavailable { get; set; }

    /// <summary>
    /// Raised by the Cancel button. The editor only notifies the parent and keeps its current form
    /// and messages.
    /// </summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    [Inject]
    private DashboardActionLog ActionLog { get; set; } = null!;

    [Inject]
    private ToastService Toasts { get; set; } = null!;

    /// <summary>
    /// Only its ReadOnly flag is read, and only when saving, so the form still renders as editable.
    /// </summary>
    [Inject]
    private IOptions<QuartzDashboardOptions> Options { get; set; } = null!;

    /// <summary>
    /// ActiveSchedulerName is read when calendar names load and again at each save, so a save goes
    /// to whichever scheduler is active at that moment.
    /// </summary>
    [Inject]
    private SchedulerState Scheduler { get; set; } = null!;

    [Inject]
    private IQuartzApiClient Api { get; set; } = null!;

    /// <summary>
    /// Assigned in OnParametersSet, which OnInitializedAsync also calls before it awaits, so it is
    /// never null when BuildRenderTree runs.
    /// </summary>
    private TriggerDetailsForm _form = null!;

    /// <summary>
    /// Built fresh from Trigger.Key on every access.
    /// </summary>
    private TriggerKeyDto TriggerKey => new(Trigger.Key.Group, Trigger.Key.Name);

    /// <summary>
    /// The trigger instance that _form was built from. The check is by reference, so a new object
    /// for the same trigger key also rebuilds the form and drops unsaved edits.
    /// </summary>
    private ITrigger? _formFor;

    /// <summary>
    /// Validation errors from the last save attempt. Each attempt replaces the list with the one
    /// returned by the form's Build.
    /// </summary>
    private List<string> _errors = new();

    /// <summary>
    /// Empty until the load in OnInitializedAsync finishes. It stays empty when there is no active
    /// scheduler or the load throws.
    /// </summary>
    private List<string> _calendarNames = new();

    //Shown in the error list when the server refuses what was changed.
    private string? _refusal;

    /// <summary>
    /// True only after a save attempt that found neither errors nor changes. The note is shown only
    /// when there are no errors to show.
    /// </summary>
    private bool _nothingChanged;

    /// <summary>
    /// Set for the duration of the API call so the Save button is disabled against a second click.
    /// </summary>
    private bool _saving;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "qz-section qz-trigger-editor");
        builder.AddAttribute(2, "data-testid", "trigger-editor");
        builder.AddMarkupContent(3, "<h2>Edit details</h2>");

        // Errors and the refusal share one alert list and take precedence over the "nothing
        // changed" note, so the two never show together.
        if (_errors.Count > 0 || !string.IsNullOrWhiteSpace(_refusal))
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "qz-form-errors");
            builder.AddAttribute(6, "role", "alert");
            builder.AddAttribute(7, "data-testid", "trigger-editor-errors");
            builder.OpenElement(8, "ul");
            foreach (var error in _errors)
            {
                builder.OpenElement(9, "li");
                builder.AddContent(10, error);
                builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(_refusal))
            {
                builder.OpenElement(11, "li");
                builder.AddContent(12, _refusal);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_nothingChanged)
        {
            builder.AddMarkupContent(13,
                "<p class=\"qz-muted\" data-testid=\"trigger-editor-unchanged\">Nothing was changed, so nothing was saved.</p>");
        }

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "qz-live-filter-grid");

        // Description
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "qz-form-group");
        builder.AddMarkupContent(18,
            "<label class=\"qz-form-label\" for=\"trigger-edit-description\">Description</label>\r\n            ");
        builder.OpenElement(19, "input");
        builder.AddAttribute(20, "id", "trigger-edit-description");
        builder.AddAttribute(21, "class", "qz-input");
        // Each field follows the same two-way pattern. The value is formatted from the form, and
        // the onchange binder parses the submitted text back into the form field's type.
        // SetUpdatesAttributeName marks "value" as the attribute that event updates, so the
        // renderer keeps the DOM value and its own record in step.
        builder.AddAttribute(22, "value", BindConverter.FormatValue(_form.Description));
        builder.AddAttribute(23, "onchange",
            EventCallback.Factory.CreateBinder(this, value => _form.Description = value, _form.Description));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(24, "\r\n        ");

        // Priority
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "qz-form-group");
        builder.AddMarkupContent(27,
            "<label class=\"qz-form-label\" for=\"trigger-edit-priority\">Priority</label>\r\n            ");
        builder.OpenElement(28, "input");
        builder.AddAttribute(29, "id", "trigger-edit-priority");
        builder.AddAttribute(30, "class", "qz-input");
        builder.AddAttribute(31, "inputmode", "numeric");
        // Priority is typed as text with a numeric keyboard hint, and the binder converts it to
        // the field's type.
        builder.AddAttribute(32, "value", BindConverter.FormatValue(_form.Priority));
        builder.AddAttribute(33, "onchange",
            EventCallback.Factory.CreateBinder(this, value => _form.Priority = value, _form.Priority));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(34, "\r\n        ");

        // Calendar, with the known names as suggestions
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "qz-form-group");
        builder.AddMarkupContent(37,
            "<label class=\"qz-form-label\" for=\"trigger-edit-calendar\">Calendar</label>\r\n            ");
        builder.OpenElement(38, "input");
        builder.AddAttribute(39, "id", "trigger-edit-calendar");
        builder.AddAttribute(40, "class", "qz-input");
        // The list attribute links this box to the datalist below. The datalist offers the known
        // names as suggestions while the box still accepts any text, including names not in the
        // list.
        builder.AddAttribute(41, "list", "trigger-edit-calendars");
        builder.AddAttribute(42, "placeholder", "(none)");
        builder.AddAttribute(43, "value", BindConverter.FormatValue(_form.CalendarName));
        builder.AddAttribute(44, "onchange",
            EventCallback.Factory.CreateBinder(this, value => _form.CalendarName = value, _form.CalendarName));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(45, "\r\n            ");
        builder.OpenElement(46, "datalist");
        builder.AddAttribute(47, "id", "trigger-edit-calendars");
        foreach (var calendarName in _calendarNames)
        {
            builder.OpenElement(48, "option");
            builder.AddAttribute(49, "value", calendarName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(50, "\r\n        ");

        // Misfire instruction: a list when the trigger type names its options, a number otherwise
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "qz-form-group");
        builder.AddMarkupContent(53,
            "<label class=\"qz-form-label\" for=\"trigger-edit-misfire\">Misfire instruction</label>");
        // Both branches bind the same MisfireInstruction field and use the same element id, so the
        // label works either way. A select appears only when the form supplies named options, and
        // each option posts its Code.
        if (_form.MisfireOptions.Count > 0)
        {
            builder.OpenElement(54, "select");
            builder.AddAttribute(55, "id", "trigger-edit-misfire");
            builder.AddAttribute(56, "class", "qz-select");
            builder.AddAttribute(57, "value", BindConverter.FormatValue(_form.MisfireInstruction));
            builder.AddAttribute(58, "onchange",
                EventCallback.Factory.CreateBinder(this, value => _form.MisfireInstruction = value, _form.MisfireInstruction));
            builder.SetUpdatesAttributeName("value");
            foreach (var option in _form.MisfireOptions)
            {
                builder.OpenElement(59, "option");
                builder.AddAttribute(60, "value", option.Code);
                builder.AddContent(61, option.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(62, "input");
            builder.AddAttribute(63, "id", "trigger-edit-misfire");
            builder.AddAttribute(64, "class", "qz-input");
            builder.AddAttribute(65, "inputmode", "numeric");
            builder.AddAttribute(66, "value", BindConverter.FormatValue(_form.MisfireInstruction));
            builder.AddAttribute(67, "onchange",
                EventCallback.Factory.CreateBinder(this, value => _form.MisfireInstruction = value, _form.MisfireInstruction));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(68, "\r\n        ");

        // Execution group
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "qz-form-group");
        builder.AddMarkupContent(71,
            "<label class=\"qz-form-label\" for=\"trigger-edit-execution-group\">Execution group</label>\r\n            ");
        builder.OpenElement(72, "input");
        builder.AddAttribute(73, "id", "trigger-edit-execution-group");
        builder.AddAttribute(74, "class", "qz-input");
        builder.AddAttribute(75, "placeholder", "(none)");
        builder.AddAttribute(76, "value", BindConverter.FormatValue(_form.ExecutionGroup));
        builder.AddAttribute(77, "onchange",
            EventCallback.Factory.CreateBinder(this, value => _form.ExecutionGroup = value, _form.ExecutionGroup));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(78, "\r\n        ");

        // Retry policy
        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "qz-form-group");
        builder.AddMarkupContent(81,
            "<label class=\"qz-form-label\" for=\"trigger-edit-retry-policy\">Retry policy</label>\r\n            ");
        builder.OpenElement(82, "input");
        builder.AddAttribute(83, "id", "trigger-edit-retry-policy");
        builder.AddAttribute(84, "class", "qz-input qz-input-mono");
        // The placeholder and tooltip only describe the expected format; the input itself accepts
        // any text.
        builder.AddAttribute(85, "placeholder", "fixed;3;00:05:00");
        builder.AddAttribute(86, "title",
            "fixed;attempts;delay · exp;attempts;initial delay;factor · list;delay;delay… — blank for no retries");
        builder.AddAttribute(87, "value", BindConverter.FormatValue(_form.RetryPolicy));
        builder.AddAttribute(88, "onchange",
            EventCallback.Factory.CreateBinder(this, value => _form.RetryPolicy = value, _form.RetryPolicy));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(89, "\r\n        ");

        // Preferred node
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "qz-form-group");
        builder.AddMarkupContent(92,
            "<label class=\"qz-form-label\" for=\"trigger-edit-node-mode\">Preferred node</label>\r\n            ");
        builder.OpenElement(93, "select");
        builder.AddAttribute(94, "id", "trigger-edit-node-mode");
        builder.AddAttribute(95, "class", "qz-select");
        // The select posts one of three fixed values: "none", "auto" or "node".
        builder.AddAttribute(96, "value", BindConverter.FormatValue(_form.PreferredNodeMode));
        builder.AddAttribute(97, "onchange",
            EventCallback.Factory.CreateBinder(this, value => _form.PreferredNodeMode = value, _form.PreferredNodeMode));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(98, "option");
        builder.AddAttribute(99, "value", "none");
        builder.AddContent(100, "Any node");
        builder.CloseElement();
        builder.AddMarkupContent(101, "\r\n                ");
        builder.OpenElement(102, "option");
        builder.AddAttribute(103, "value", "auto");
        builder.AddContent(104, "The first node to fire it");
        builder.CloseElement();
        builder.AddMarkupContent(105, "\r\n                ");
        builder.OpenElement(106, "option");
        builder.AddAttribute(107, "value", "node");
        builder.AddContent(108, "A named node");
        builder.CloseElement();
        builder.CloseElement();
        // The name box appears only in "node" mode. Because changing the select triggers a
        // rerender, the box shows or hides as soon as the mode changes.
        if (_form.PreferredNodeMode == "node")
        {
            builder.OpenElement(109, "input");
            builder.AddAttribute(110, "id", "trigger-edit-node");
            builder.AddAttribute(111, "class", "qz-input qz-input-mono");
            builder.AddAttribute(112, "placeholder", "scheduler instance id");
            builder.AddAttribute(113, "value", BindConverter.FormatValue(_form.PreferredNodeName));
            builder.AddAttribute(114, "onchange",
                EventCallback.Factory.CreateBinder(this, value => _form.PreferredNodeName = value, _form.PreferredNodeName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(115, "\r\n        ");

        // Overlap policy
        builder.OpenElement(116, "div");
        builder.AddAttribute(117, "class", "qz-form-group");
        builder.AddMarkupContent(118,
            "<label class=\"qz-form-label\" for=\"trigger-edit-overlap\">Overlap policy</label>\r\n            ");
        builder.OpenElement(119, "select");
        builder.AddAttribute(120, "id", "trigger-edit-overlap");
        builder.AddAttribute(121, "class", "qz-select");
        // A non-null OverlapPolicyUnavailable disables the select and also supplies its tooltip
        // and the note shown under it.
        builder.AddAttribute(122, "disabled", _form.OverlapPolicyUnavailable is not null);
        builder.AddAttribute(123, "title", _form.OverlapPolicyUnavailable);
        builder.AddAttribute(124, "value", BindConverter.FormatValue(_form.OverlapPolicy));
        builder.AddAttribute(125, "onchange",
            EventCallback.Factory.CreateBinder(this, value => _form.OverlapPolicy = value, _form.OverlapPolicy));
        builder.SetUpdatesAttributeName("value");
        // One option per OverlapPolicy value, each posting the value's name, which the binder
        // parses back into the enum.
        foreach (var policy in Enum.GetValues<OverlapPolicy>())
        {
            builder.OpenElement(126, "option");
            builder.AddAttribute(127, "value", policy.ToString());
            builder.AddContent(128, policy);
            builder.CloseElement();
        }
        builder.CloseElement();
        if (_form.OverlapPolicyUnavailable is { } overlapUnavailable)
        {
            builder.OpenElement(129, "span");
            builder.AddAttribute(130, "class", "qz-muted");
            builder.AddAttribute(131, "data-testid", "trigger-editor-overlap-unavailable");
            builder.AddContent(132, overlapUnavailable);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(133, "\r\n\r\n    ");
        builder.AddMarkupContent(134, "<h3>JobDataMap</h3>\r\n    ");
        builder.OpenComponent<JobDataMapEditor>(135);
        builder.AddComponentParameter(136, "DataMap", _form.JobDataMap);
        // ReadOnly is fixed to false here; the dashboard's own ReadOnly option is checked only in
        // SaveAsync.
        builder.AddComponentParameter(137, "ReadOnly", false);
        builder.CloseComponent();
        builder.AddMarkupContent(138, "\r\n\r\n    ");

        builder.OpenElement(139, "div");
        builder.AddAttribute(140, "class", "qz-actions qz-group-actions");
        builder.OpenElement(141, "button");
        builder.AddAttribute(142, "type", "button");
        builder.AddAttribute(143, "class", "qz-button qz-button-primary qz-trigger-editor-save");
        builder.AddAttribute(144, "disabled", _saving);
        // For an async handler the framework rerenders once after the synchronous part has run and
        // again when the task ends. That is why the disabled state set in SaveAsync shows during
        // the API call.
        builder.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddContent(146, "Save details");
        builder.CloseElement();
        builder.AddMarkupContent(147, "\r\n        ");
        builder.OpenElement(148, "button");
        builder.AddAttribute(149, "type", "button");
        builder.AddAttribute(150, "class", "qz-button qz-trigger-editor-cancel");
        builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
        builder.AddContent(152, "Cancel");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The framework renders while the names below are awaited, before it calls
        // OnParametersSet, so the form is built first.
        OnParametersSet();
        //Offer the names of calendars the active scheduler holds. The combobox accepts
        //anything, so a store that cannot list them costs nothing but the suggestions.
        var schedulerName = Scheduler.ActiveSchedulerName;
        // Without an active scheduler the suggestion list stays empty and nothing is requested.
        if (string.IsNullOrWhiteSpace(schedulerName))
        {
            return;
        }

        try
        {
            // When this completes, the framework rerenders and fills the datalist.
            _calendarNames = await Api.GetCalendarNames(schedulerName!);
        }
        catch (Exception)
        {
            // Any failure leaves an empty list instead of surfacing an error.
            _calendarNames = new List<string>();
        }
    }

    protected override void OnParametersSet()
    {
        //Rebuild the form only when a different trigger comes in - not on every render
        //the parent re-drives, which would throw away unsaved edits.
        if (!ReferenceEquals(_formFor, Trigger))
        {
            _formFor = Trigger;
            // A new form starts with no messages, so errors or a refusal from the previous trigger
            // are not shown against this one.
            _form = TriggerDetailsForm.From(Trigger);
            _errors = new List<string>();
            _refusal = null;
            _nothingChanged = false;
        }
    }

    private async Task SaveAsync()
    {
        var schedulerName = Scheduler.ActiveSchedulerName;
        // In read-only mode, or with no active scheduler, the click does nothing: no validation,
        // no message and no log entry.
        if (Options.Value.ReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return;
        }

        // Build yields the validation errors, the list of change descriptions, and an Update that
        // the check below treats as null when nothing should be sent.
        var edit = _form.Build();
        _errors = edit.Errors;
        _refusal = null;
        // Errors win over the unchanged note, so a form with errors and no changes sets this to
        // false.
        _nothingChanged = edit.Errors.Count == 0 && edit.Changes.Count == 0;

        //Anything invalid or unchanged ⇒ ask no one, change nothing, say why.
        if (edit.Update is null)
        {
            return;
        }

        var target = DisplayValueHelper.FormatKey(TriggerKey.Group, TriggerKey.Name);
        // Change descriptions are joined for the log and the toast; for example, two changes "A"
        // and "B" give "A; B".
        var summary = string.Join("; ", edit.Changes);

        _saving = true;
        try
        {
            // A false result means the scheduler no longer has this trigger. The form stays open
            // with that refusal shown.
            var updated = await Api.UpdateTriggerDetails(schedulerName!, TriggerKey, edit.Update);
            if (!updated)
            {
                _refusal = $"Trigger {target} was not updated - it no longer exists.";
                ActionLog.Record(schedulerName!, "UpdateTriggerDetails", target, false,
                    $"the trigger no longer exists; asked for {summary}");
                return;
            }

            // On success, the log entry, the toast and the OnSaved callback run in that order.
            ActionLog.Record(schedulerName!, "UpdateTriggerDetails", target, true, summary);
            Toasts.Success($"Updated trigger {target}: {summary}.");

            // An exception from the parent's OnSaved handler is caught by the general handler
            // below and shown as a refusal, after the success has already been logged.
            await OnSaved.InvokeAsync();
        }
        catch (NotSupportedException ex)
        {
            //This scheduler cannot take these details; hand the reason to the page.
            ActionLog.Record(schedulerName!, "UpdateTriggerDetails", target, false, ex.Message);
            // This catch comes before the general one, so an unsupported update is handed to the
            // parent instead of the inline list. _refusal stays null, so the editor itself shows
            // no error.
            await OnUnavailable.InvokeAsync(ex.Message);
        }
        catch (Exception ex)
        {
            //Show the cause and record it together with the details asked for.
            _refusal = ex.Message;
            // Other failures keep the form open with the exception message as the refusal, and the
            // log entry also records what was asked for.
            ActionLog.Record(schedulerName!, "UpdateTriggerDetails", target, false,
                $"{ex.Message}; asked for {summary}");
        }
        finally
        {
            // Runs on every path, including the early return for a missing trigger, so the Save
            // button is always re-enabled.
            _saving = false;
        }
    }

    private Task CancelAsync()
    {
        // Cancel does no work of its own; the parent decides what closing the editor means.
        return OnCancel.InvokeAsync();
    }
}
