/*
 * A Blazor page that lists the calendar names of the active scheduler and, unless the dashboard
 * options are read-only, lets the user save a cron calendar and delete calendars after a
 * confirmation dialog. The render tree is built by hand: inputs write back to fields through
 * binders, and buttons route to the async handlers below. Each save or delete goes through
 * IQuartzApiClient, is recorded in DashboardActionLog, is reported by a toast, and on success is
 * followed by LoadDataAsync to refresh the list. The page subscribes to the scheduler state's
 * change event on initialization and reloads on each change until Dispose unsubscribes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;
using Quartz.Impl.Calendar;

namespace Quartz.Dashboard.Components.Pages;

/// <summary>
/// IDisposable is needed so the handler attached to SchedulerState in OnInitializedAsync is
/// detached when the page goes away.
/// </summary>
[Route("/quartz/calendars")]
public class Calendars : ComponentBase, IDisposable
{
    [Inject]
    private DashboardActionLog ActionLog { get; set; } = default!;
    [Inject]
    private ToastService Toasts { get; set; } = default!;
    [Inject]
    private IOptions<QuartzDashboardOptions> Options { get; set; } = default!;
    [Inject]
    private SchedulerState Scheduler { get; set; } = default!;
    [Inject]
    private IQuartzApiClient Api { get; set; } = default!;

    /// <summary>
    /// Readonly and reused: LoadDataAsync clears and refills this same list instead of replacing
    /// it.
    /// </summary>
    private readonly List<string> _calendarNames = [];
    /// <summary>
    /// Starts true so the first render, before the initial load finishes, shows the spinner rather
    /// than "No calendars found".
    /// </summary>
    private bool _isLoading = true;
    /// <summary>
    /// When non-blank, the list area shows ErrorAlert instead of the calendars. Load, save and
    /// delete failures all set it, and only the next LoadDataAsync clears it.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Target of the pending delete. It is not cleared after the dialog closes, so it always holds
    /// the last calendar prompted.
    /// </summary>
    private string _pendingCalendarName = string.Empty;
    private bool _showDeleteConfirm;

    private string _newCalendarName = string.Empty;
    /// <summary>
    /// Initial cron text for the form. ResetNewCalendarForm repeats the same literal, so the two
    /// must change together.
    /// </summary>
    private string _newCalendarCronExpression = "0 0/5 * ? * *";
    private string _newCalendarDescription = string.Empty;
    /// <summary>
    /// Passed as the replace flag of AddCalendarRequest. It also picks the action-log label,
    /// "UpsertCalendar" when true and "CreateCalendar" when false.
    /// </summary>
    private bool _replaceCalendar = true;
    private bool _updateTriggers;

    /// <summary>
    /// Read on every use, so it hides the form and delete buttons and also makes the save and
    /// delete handlers return early.
    /// </summary>
    private bool IsReadOnly => Options.Value.ReadOnly;

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can diff frames. Inside the
    /// foreach the same numbers repeat for every item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");
        builder.AddMarkupContent(2, "<h1>Calendars</h1>");

        if (!IsReadOnly)
        {
            builder.OpenElement(3, "section");
            builder.AddAttribute(4, "class", "qz-section");
            builder.AddMarkupContent(5, "<h2>Create or replace cron calendar</h2>\n");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "qz-form-group");
            builder.AddMarkupContent(8, "<label class=\"qz-form-label\" for=\"calendar-name\">Calendar name</label>\n");
            builder.OpenElement(9, "input");
            builder.AddAttribute(10, "id", "calendar-name");
            builder.AddAttribute(11, "class", "qz-input");
            builder.AddAttribute(12, "value", BindConverter.FormatValue(_newCalendarName));
            // CreateBinder plus SetUpdatesAttributeName reproduce @bind. The change event writes
            // the typed text into the field, and the renderer treats "value" as set by the browser
            // so the diff does not overwrite it.
            builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _newCalendarName = value, _newCalendarName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\n");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "qz-form-group");
            builder.AddMarkupContent(17, "<label class=\"qz-form-label\" for=\"calendar-cron\">Cron expression</label>\n");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "id", "calendar-cron");
            builder.AddAttribute(20, "class", "qz-input qz-input-mono");
            builder.AddAttribute(21, "value", BindConverter.FormatValue(_newCalendarCronExpression));
            builder.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _newCalendarCronExpression = value, _newCalendarCronExpression));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\n");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "qz-form-group");
            builder.AddMarkupContent(26, "<label class=\"qz-form-label\" for=\"calendar-description\">Description</label>\n");
            builder.OpenElement(27, "input");
            builder.AddAttribute(28, "id", "calendar-description");
            builder.AddAttribute(29, "class", "qz-input");
            builder.AddAttribute(30, "value", BindConverter.FormatValue(_newCalendarDescription));
            builder.AddAttribute(31, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _newCalendarDescription = value, _newCalendarDescription));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(32, "\n");

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "qz-live-filter-grid");
            builder.OpenElement(35, "label");
            builder.AddAttribute(36, "class", "qz-live-filter-item");
            builder.OpenElement(37, "input");
            builder.AddAttribute(38, "type", "checkbox");
            // Checkboxes bind through "checked" instead of "value". The bool binder converts the
            // change event into true or false.
            builder.AddAttribute(39, "checked", BindConverter.FormatValue(_replaceCalendar));
            builder.AddAttribute(40, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _replaceCalendar = value, _replaceCalendar));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(41, "\n");
            builder.AddMarkupContent(42, "<span>Replace if existing</span>");
            builder.CloseElement();
            builder.AddMarkupContent(43, "\n");
            builder.OpenElement(44, "label");
            builder.AddAttribute(45, "class", "qz-live-filter-item");
            builder.OpenElement(46, "input");
            builder.AddAttribute(47, "type", "checkbox");
            builder.AddAttribute(48, "checked", BindConverter.FormatValue(_updateTriggers));
            builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _updateTriggers = value, _updateTriggers));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(50, "\n");
            builder.AddMarkupContent(51, "<span>Update associated triggers</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(52, "\n");

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "qz-actions qz-group-actions");
            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "type", "button");
            builder.AddAttribute(57, "class", "qz-button qz-button-primary");
            builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateOrUpdateCalendarAsync));
            builder.AddContent(59, "Save calendar");
            builder.CloseElement();
            builder.AddMarkupContent(60, "\n");
            builder.OpenElement(61, "button");
            builder.AddAttribute(62, "type", "button");
            builder.AddAttribute(63, "class", "qz-button");
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetNewCalendarForm));
            builder.AddContent(65, "Reset");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        // Order of precedence is loading, then error, then empty, then list. After a failed save
        // the list stays hidden behind the error until a reload succeeds.
        if (_isLoading)
        {
            builder.OpenComponent<LoadingSpinner>(66);
            builder.CloseComponent();
        }
        else if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(67);
            builder.AddComponentParameter(68, "Message", _error);
            // Retry reruns LoadDataAsync. Being an EventCallback, it re-renders the page when the
            // load completes.
            builder.AddComponentParameter(69, "OnRetry", EventCallback.Factory.Create(this, LoadDataAsync));
            builder.CloseComponent();
        }
        else if (_calendarNames.Count == 0)
        {
            builder.AddMarkupContent(70, "<p class=\"qz-muted\">No calendars found.</p>");
        }
        else
        {
            builder.OpenElement(71, "ul");
            builder.AddAttribute(72, "class", "qz-list");
            foreach (var calendarName in _calendarNames)
            {
                builder.OpenElement(73, "li");
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "qz-list-item-main");
                builder.OpenElement(76, "a");
                // The name is escaped so it stays one path segment. For example, "a b/c" becomes
                // "calendars/a%20b%2Fc".
                builder.AddAttribute(77, "href", GetCalendarPath(calendarName));
                builder.AddContent(78, calendarName);
                builder.CloseElement();
                builder.CloseElement();

                if (!IsReadOnly)
                {
                    builder.OpenElement(79, "div");
                    builder.AddAttribute(80, "class", "qz-list-item-actions");
                    builder.OpenElement(81, "button");
                    builder.AddAttribute(82, "type", "button");
                    builder.AddAttribute(83, "class", "qz-button qz-button-danger");
                    // The foreach variable is fresh on each iteration, so every button's lambda
                    // captures its own calendar name.
                    builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PromptDelete(calendarName)));
                    builder.AddContent(85, "Delete");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(86, "\n\n");

        // The dialog is always rendered outside the page div, and IsOpen alone decides whether it
        // shows. Its message embeds _pendingCalendarName, which stays empty until the first
        // prompt.
        builder.OpenComponent<ConfirmDialog>(87);
        builder.AddComponentParameter(88, "IsOpen", _showDeleteConfirm);
        builder.AddComponentParameter(89, "Title", "Delete calendar");
        builder.AddComponentParameter(90, "Message", "Delete " + _pendingCalendarName + "? This cannot be undone.");
        builder.AddComponentParameter(91, "OnConfirm", EventCallback.Factory.Create(this, ConfirmDeleteAsync));
        builder.AddComponentParameter(92, "OnCancel", EventCallback.Factory.Create(this, CancelDeleteAsync));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // Subscribing before the first load means a scheduler change during that load triggers
        // another reload.
        Scheduler.OnSchedulerChanged += OnSchedulerChanged;
        await LoadDataAsync();
    }

    /// <summary>
    /// Event handlers must return void, so this is async void: an exception thrown here is not
    /// observed by any caller. LoadDataAsync catches its own errors into _error. InvokeAsync moves
    /// the load and the re-render onto the renderer's sync context, because the event can be raised
    /// from outside it.
    /// </summary>
    private async void OnSchedulerChanged(object? sender, EventArgs e)
    {
        await InvokeAsync(async () =>
        {
            await LoadDataAsync();
            // Needed because the change event does not arrive through an EventCallback, so nothing
            // else schedules a render.
            StateHasChanged();
        });
    }

    private async Task LoadDataAsync()
    {
        // LoadDataAsync does not render by itself. The lifecycle method, the event callback or
        // OnSchedulerChanged renders after it.
        _isLoading = true;
        _error = null;

        try
        {
            _calendarNames.Clear();

            // With no active scheduler the list stays empty without any call, so "No calendars
            // found." is shown.
            var schedulerName = Scheduler.ActiveSchedulerName;
            if (!string.IsNullOrWhiteSpace(schedulerName))
            {
                IReadOnlyList<string> calendars = await Api.GetCalendarNames(schedulerName);
                _calendarNames.AddRange(calendars);
            }
        }
        catch (Exception ex)
        {
            // Only the message is kept, and it is shown through ErrorAlert.
            _error = ex.Message;
        }
        finally
        {
            _isLoading = false;
        }
    }

    private string GetCalendarPath(string name) => DashboardLink.To(Options.Value, $"calendars/{Uri.EscapeDataString(name)}");

    /// <summary>
    /// Read-only mode or a missing scheduler returns silently. Blank name or cron gives an error
    /// toast, and both are trimmed before use. The form is not reset after a successful save.
    /// </summary>
    private async Task CreateOrUpdateCalendarAsync()
    {
        var schedulerName = Scheduler.ActiveSchedulerName;
        if (IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return;
        }

        var name = _newCalendarName.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            Toasts.Error("Calendar name is required.");
            return;
        }

        var cron = _newCalendarCronExpression.Trim();
        if (string.IsNullOrWhiteSpace(cron))
        {
            Toasts.Error("Cron expression is required.");
            return;
        }

        try
        {
            // Whitespace-only description becomes null rather than an empty string.
            var description = string.IsNullOrWhiteSpace(_newCalendarDescription)
                ? null
                : _newCalendarDescription.Trim();

            // Null base calendar and UTC time zone. Quartz's CronCalendar parses the expression in
            // its constructor, so an unparseable cron throws here and is reported by the catch
            // below.
            var calendar = new CronCalendar(null, cron, TimeZoneInfo.Utc)
            {
                Description = description
            };

            var request = new AddCalendarRequest(name, calendar, _replaceCalendar, _updateTriggers);
            await Api.AddCalendar(schedulerName, request);
            // Arguments are scheduler, action label, target name, success flag and an optional
            // detail; the detail notes only when triggers were updated.
            ActionLog.Record(schedulerName, _replaceCalendar ? "UpsertCalendar" : "CreateCalendar", name, true, _updateTriggers ? "updateTriggers=true" : null);
            Toasts.Success($"Saved calendar {name}.");
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            // Besides the toast, setting _error swaps the list for ErrorAlert until the next load.
            _error = ex.Message;
            ActionLog.Record(schedulerName, _replaceCalendar ? "UpsertCalendar" : "CreateCalendar", name, false, ex.Message);
            Toasts.Error(ex.Message);
        }
    }

    /// <summary>
    /// Restores the same defaults as the field initializers. It returns a completed Task to fit the
    /// Func&lt;Task&gt; overload used for the Reset button.
    /// </summary>
    private Task ResetNewCalendarForm()
    {
        _newCalendarName = string.Empty;
        _newCalendarCronExpression = "0 0/5 * ? * *";
        _newCalendarDescription = string.Empty;
        _replaceCalendar = true;
        _updateTriggers = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only sets state. The click's EventCallback re-renders, which opens the dialog for this name.
    /// </summary>
    private void PromptDelete(string calendarName)
    {
        _pendingCalendarName = calendarName;
        _showDeleteConfirm = true;
    }

    /// <summary>
    /// Every path closes the dialog. A guard failure closes it without calling the API, and
    /// _pendingCalendarName is left as is.
    /// </summary>
    private async Task ConfirmDeleteAsync()
    {
        var schedulerName = Scheduler.ActiveSchedulerName;
        if (IsReadOnly || string.IsNullOrWhiteSpace(schedulerName) || string.IsNullOrWhiteSpace(_pendingCalendarName))
        {
            _showDeleteConfirm = false;
            return;
        }

        try
        {
            // False means the scheduler had no such calendar. It is logged as an unsuccessful
            // action and shown as an info toast rather than an error.
            var result = await Api.DeleteCalendar(schedulerName, _pendingCalendarName);
            ActionLog.Record(schedulerName, "DeleteCalendar", _pendingCalendarName, result);
            if (result)
            {
                Toasts.Success($"Deleted calendar {_pendingCalendarName}.");
            }
            else
            {
                Toasts.Info($"Calendar {_pendingCalendarName} was not deleted - it no longer exists.");
            }

            // Closed before reloading, so the dialog is already gone by the time the refreshed
            // list renders.
            _showDeleteConfirm = false;
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            ActionLog.Record(schedulerName, "DeleteCalendar", _pendingCalendarName, false, ex.Message);
            Toasts.Error(ex.Message);
            // The list is not reloaded on failure, so the error alert replaces it.
            _showDeleteConfirm = false;
        }
    }

    /// <summary>
    /// Only hides the dialog. The EventCallback re-render applies the change.
    /// </summary>
    private Task CancelDeleteAsync()
    {
        _showDeleteConfirm = false;
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        // Detaches the handler added in OnInitializedAsync so the disposed page no longer reloads
        // on scheduler changes.
        Scheduler.OnSchedulerChanged -= OnSchedulerChanged;
    }
}
