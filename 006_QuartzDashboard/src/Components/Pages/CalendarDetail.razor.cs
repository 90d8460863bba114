/*
 * Loads one named calendar from the active scheduler through the API client, turns its public
 * instance properties into name/value rows through reflection, and renders either a spinner, an
 * error with retry, a not-found note or the property table. Loading reruns on first render, on
 * every parameter change and whenever the shared scheduler state raises its change event; the
 * handler is removed in Dispose. Unless the dashboard is read-only, a Delete button opens a
 * confirmation dialog whose confirm path deletes the calendar, logs the outcome, shows a toast and
 * returns to the calendar list on success.
 */
using System.Reflection;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Quartz.Dashboard.Components.Layout;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Pages;

/// <summary>
/// Calendar detail page showing the full property bag of a single calendar.
/// </summary>
[Route("/quartz/calendars/{CalendarName}")]
public class CalendarDetail : ComponentBase, IDisposable
{
    /// <summary>
    /// Starts true so that the first render shows the spinner before any load has finished.
    /// </summary>
    private bool _isLoading = true;
    private string? _error;
    private ICalendar? _calendar;
    /// <summary>
    /// The list object is kept and refilled in place: each load clears it before adding rows.
    /// </summary>
    private readonly List<CalendarProperty> _properties = [];
    private bool _showDeleteConfirm;

    private bool IsReadOnly => Options.Value.ReadOnly;

    [Inject]
    private IOptions<Quartz.Dashboard.QuartzDashboardOptions> Options { get; set; } = default!;

    [Inject]
    private SchedulerState Scheduler { get; set; } = default!;

    [Inject]
    private IQuartzApiClient Api { get; set; } = default!;

    [Inject]
    private DashboardActionLog ActionLog { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private ToastService Toasts { get; set; } = default!;

    /// <summary>URL-decoded calendar name from the route.</summary>
    [Parameter]
    public string CalendarName { get; set; } = string.Empty;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");
        builder.AddMarkupContent(2, "<h1>Calendar Detail</h1>");

        // The branches are checked in order, so loading wins over an error, and an error wins over
        // a missing calendar; the table is only built when all three are false.
        if (_isLoading)
        {
            builder.OpenComponent<LoadingSpinner>(3);
            builder.CloseComponent();
        }
        else if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(4);
            builder.AddComponentParameter(5, "Message", _error);
            // Retry reruns the full load, and the EventCallback re-renders the page once it
            // finishes.
            builder.AddComponentParameter(6, "OnRetry", EventCallback.Factory.Create(this, LoadDataAsync));
            builder.CloseComponent();
        }
        else if (_calendar is null)
        {
            builder.AddMarkupContent(7, "<p class=\"qz-muted\">Calendar not found.</p>");
        }
        else
        {
            builder.OpenElement(8, "h2");
            builder.AddContent(9, CalendarName);
            builder.CloseElement();

            if (!IsReadOnly)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "qz-actions qz-group-actions");
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "type", "button");
                builder.AddAttribute(14, "class", "qz-button qz-button-danger");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PromptDelete));
                builder.AddContent(16, "Delete calendar");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(17, "p");
            builder.AddContent(18, "Type: ");
            builder.OpenElement(19, "strong");
            // Shows the runtime class of the returned calendar rather than the ICalendar interface
            // name.
            builder.AddContent(20, _calendar.GetType().Name);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "table");
            builder.AddAttribute(22, "class", "qz-table");
            builder.OpenElement(23, "tbody");
            // Rows appear in the order GetProperties returned them when the calendar was last
            // loaded.
            foreach (var property in _properties)
            {
                builder.OpenElement(24, "tr");
                builder.OpenElement(25, "th");
                builder.AddContent(26, property.Name);
                builder.CloseElement();
                builder.AddMarkupContent(27, "\r\n                        ");
                builder.OpenElement(28, "td");
                builder.AddContent(29, property.Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n\r\n");

        // The dialog is rendered in every page state, and its visibility depends only on
        // _showDeleteConfirm.
        builder.OpenComponent<ConfirmDialog>(31);
        builder.AddComponentParameter(32, "IsOpen", _showDeleteConfirm);
        builder.AddComponentParameter(33, "Title", "Delete calendar");
        builder.AddComponentParameter(34, "Message", $"Delete {CalendarName}? This cannot be undone.");
        builder.AddComponentParameter(35, "OnConfirm", EventCallback.Factory.Create(this, ConfirmDeleteAsync));
        builder.AddComponentParameter(36, "OnCancel", EventCallback.Factory.Create(this, CancelDeleteAsync));
        builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // Subscribing before the first load means a scheduler switch during that load still
        // triggers a reload.
        Scheduler.OnSchedulerChanged += OnSchedulerChanged;
        await LoadDataAsync();
    }

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // A reused component gets new parameters when navigation goes from one calendar's page to
        // another, so the rows must be rebuilt for the new name.
        await LoadDataAsync();
    }

    /// <summary>
    /// async void is required by the event signature; LoadDataAsync catches its own exceptions, so
    /// none escape here. The load and the render run on the renderer's context, as the event can be
    /// raised off it.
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
        _isLoading = true;
        _error = null;

        try
        {
            // Cleared inside the try so a skipped or failed load cannot leave the previous
            // calendar's rows on screen.
            _calendar = null;
            _properties.Clear();

            var scheduler = Scheduler.ActiveSchedulerName;
            if (string.IsNullOrWhiteSpace(scheduler))
            {
                // With no active scheduler the page ends with a null calendar and shows "Calendar
                // not found."; the finally block still clears the loading flag.
                return;
            }

            var result = await Api.GetCalendar(scheduler, CalendarName);
            _calendar = result;
            if (_calendar is not null)
            {
                BuildPropertyRows(_calendar);
            }
        }
        catch (Exception ex)
        {
            // Only the message is kept; _calendar stays null, so the ErrorAlert branch renders.
            _error = ex.Message;
        }
        finally
        {
            _isLoading = false;
        }
    }

    private void BuildPropertyRows(ICalendar calendar)
    {
        var type = calendar.GetType();
        // Public instance properties, inherited ones included, each becoming one row.
        var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        foreach (var prop in properties)
        {
            var value = prop.GetValue(calendar);
            // A null property value becomes an empty cell instead of the text "null".
            var display = value?.ToString() ?? string.Empty;
            _properties.Add(new CalendarProperty(prop.Name, display));
        }
    }

    private void PromptDelete()
    {
        _showDeleteConfirm = true;
    }

    private async Task ConfirmDeleteAsync()
    {
        var schedulerName = Scheduler.ActiveSchedulerName;
        // Read-only mode is checked again here, not only when the button is rendered, so this path
        // cannot delete in that mode.
        if (IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            _showDeleteConfirm = false;
            return;
        }

        try
        {
            var deleted = await Api.DeleteCalendar(schedulerName, CalendarName);
            // Logged before the outcome is checked, so a false result is recorded too.
            ActionLog.Record(schedulerName, "DeleteCalendar", CalendarName, deleted);
            _showDeleteConfirm = false;

            if (deleted)
            {
                Toasts.Success($"Deleted calendar {CalendarName}.");
                Navigation.NavigateTo(DashboardLink.To(Options.Value, "calendars"));
            }
            else
            {
                // A false result leaves the user on this page with the dialog closed.
                Toasts.Info($"Calendar {CalendarName} was not deleted - it no longer exists.");
            }
        }
        catch (Exception ex)
        {
            // Setting _error also switches the page to the ErrorAlert view on the next render.
            _error = ex.Message;
            ActionLog.Record(schedulerName, "DeleteCalendar", CalendarName, false, ex.Message);
            Toasts.Error(ex.Message);
            _showDeleteConfirm = false;
        }
    }

    private Task CancelDeleteAsync()
    {
        _showDeleteConfirm = false;
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // After disposal the page no longer reloads when the scheduler changes.
        Scheduler.OnSchedulerChanged -= OnSchedulerChanged;
    }

    private sealed record CalendarProperty(string Name, string Value);
}
