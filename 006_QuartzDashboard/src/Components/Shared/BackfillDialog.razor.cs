using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Shared;

/// <summary>
/// A dialog for backfilling one trigger: one firing of the job for each time the trigger had in a
/// chosen range. Before anything starts the dialog says how many slots the range holds, and after a
/// backfill the audit entry records the slots found, the ones scheduled and the ones already
/// scheduled (<see cref="BackfillResult.SlotsFound"/>, <see cref="BackfillResult.Scheduled"/>,
/// <see cref="BackfillResult.AlreadyScheduled"/>). Nothing is sent before Backfill is pressed:
/// filling the dates in is not an order.
/// </summary>
public class BackfillDialog : ComponentBase
{
    /// <summary>The format the time boxes are filled with: the dashboard's time zone, no zone suffix.</summary>
    private const string DisplayFormat = "yyyy-MM-ddTHH:mm";

    /// <summary>What a time box is read as: with or without seconds.</summary>
    private static readonly string[] InputFormats = ["yyyy-MM-ddTHH:mm", "yyyy-MM-ddTHH:mm:ss"];

    private string _fromInput = string.Empty;
    private string _toInput = string.Empty;
    private string _spacingInput = "00:00:00";
    private string _maxSlotsInput = 1000.ToString(CultureInfo.InvariantCulture);
    private bool _wasOpen;
    private List<string> _errors = [];
    private string? _preview;
    private ICalendar? _calendar;
    private string? _calendarUnreadable;
    private bool _submitting;

    /// <summary>The trigger to backfill.</summary>
    [Parameter, EditorRequired] public ITrigger Trigger { get; set; } = null!;

    /// <summary>Whether the dialog is open. On opening, the dialog fills its boxes and reads the trigger's calendar.</summary>
    [Parameter] public bool IsOpen { get; set; }

    /// <summary>Called after a backfill completes successfully so the owner can close the dialog and refresh.</summary>
    [Parameter] public EventCallback OnBackfilled { get; set; }

    /// <summary>Called when the scheduler cannot backfill, with the server's reason, so the owner can drop to read-only mode.</summary>
    [Parameter] public EventCallback<string> OnUnavailable { get; set; }

    /// <summary>Called when the dialog is closed without action.</summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    [Inject] private DashboardActionLog ActionLog { get; set; } = null!;
    [Inject] private ToastService Toasts { get; set; } = null!;
    [Inject] private IOptions<QuartzDashboardOptions> Options { get; set; } = null!;
    [Inject] private SchedulerState Scheduler { get; set; } = null!;
    [Inject] private IQuartzApiClient Api { get; set; } = null!;

    private TriggerKeyDto TriggerKey => new(Trigger.Key.Group, Trigger.Key.Name);

    private string Target => DisplayValueHelper.FormatKey(Trigger.Key.Group, Trigger.Key.Name);

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsOpen)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-confirm-overlay");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "qz-confirm-dialog qz-backfill-dialog");
        builder.AddAttribute(4, "role", "dialog");
        builder.AddAttribute(5, "aria-labelledby", "qz-backfill-dialog-title");
        builder.AddAttribute(6, "data-testid", "backfill-dialog");

        builder.OpenElement(7, "h3");
        builder.AddAttribute(8, "id", "qz-backfill-dialog-title");
        builder.AddContent(9, "Backfill ");
        builder.AddContent(10, Target);
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n            ");

        builder.OpenElement(12, "p");
        builder.AddContent(13, "One firing of the job for each time the trigger had from ");
        builder.AddMarkupContent(14, "<em>From</em> up to, not including, ");
        builder.AddMarkupContent(15, "<em>To</em>. Times are in ");
        builder.AddContent(16, Scheduler.SelectedTimeZoneId);
        builder.AddContent(17, ".");
        builder.CloseElement();

        if (_errors.Count > 0)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "qz-form-errors");
            builder.AddAttribute(20, "role", "alert");
            builder.AddAttribute(21, "data-testid", "backfill-errors");
            builder.OpenElement(22, "ul");
            foreach (var error in _errors)
            {
                builder.OpenElement(23, "li");
                builder.AddContent(24, error);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "qz-form-group");
        builder.AddMarkupContent(27, "<label class=\"qz-form-label\" for=\"backfill-from\">From</label>\r\n                ");
        builder.OpenElement(28, "input");
        builder.AddAttribute(29, "id", "backfill-from");
        builder.AddAttribute(30, "class", "qz-input");
        builder.AddAttribute(31, "type", "datetime-local");
        builder.AddAttribute(32, "step", "1");
        builder.AddAttribute(33, "value", _fromInput);
        builder.AddAttribute(34, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnFromChanged));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(35, "\r\n            ");

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "qz-form-group");
        builder.AddMarkupContent(38, "<label class=\"qz-form-label\" for=\"backfill-to\">To</label>\r\n                ");
        builder.OpenElement(39, "input");
        builder.AddAttribute(40, "id", "backfill-to");
        builder.AddAttribute(41, "class", "qz-input");
        builder.AddAttribute(42, "type", "datetime-local");
        builder.AddAttribute(43, "step", "1");
        builder.AddAttribute(44, "value", _toInput);
        builder.AddAttribute(45, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnToChanged));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(46, "\r\n            ");

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "qz-form-group");
        builder.AddMarkupContent(49, "<label class=\"qz-form-label\" for=\"backfill-spacing\">Spacing</label>\r\n                ");
        builder.OpenElement(50, "input");
        builder.AddAttribute(51, "id", "backfill-spacing");
        builder.AddAttribute(52, "class", "qz-input qz-input-mono");
        builder.AddAttribute(53, "placeholder", "00:00:00");
        builder.AddAttribute(54, "title", "hh:mm:ss between one firing's start and the next; zero starts them all now");
        builder.AddAttribute(55, "value", _spacingInput);
        builder.AddAttribute(56, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSpacingChanged));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(57, "\r\n            ");

        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "qz-form-group");
        builder.AddMarkupContent(60, "<label class=\"qz-form-label\" for=\"backfill-max-slots\">Max slots</label>\r\n                ");
        builder.OpenElement(61, "input");
        builder.AddAttribute(62, "id", "backfill-max-slots");
        builder.AddAttribute(63, "class", "qz-input");
        builder.AddAttribute(64, "inputmode", "numeric");
        builder.AddAttribute(65, "value", _maxSlotsInput);
        builder.AddAttribute(66, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMaxSlotsChanged));
        builder.CloseElement();
        builder.CloseElement();

        if (_preview is { } preview)
        {
            builder.OpenElement(67, "p");
            builder.AddAttribute(68, "class", "qz-muted");
            builder.AddAttribute(69, "data-testid", "backfill-preview");
            builder.AddContent(70, preview);
            builder.CloseElement();
        }

        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "qz-confirm-actions");
        builder.OpenElement(73, "button");
        builder.AddAttribute(74, "type", "button");
        builder.AddAttribute(75, "class", "qz-button qz-button-primary qz-backfill-confirm");
        builder.AddAttribute(76, "disabled", _submitting);
        builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
        builder.AddContent(78, "Backfill");
        builder.CloseElement();
        builder.AddMarkupContent(79, "\r\n                ");
        builder.OpenElement(80, "button");
        builder.AddAttribute(81, "type", "button");
        builder.AddAttribute(82, "class", "qz-button qz-backfill-cancel");
        builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
        builder.AddContent(84, "Cancel");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // This runs only on the closed-to-open edge. Any other parameter change while the dialog
        // is open keeps what the operator typed instead of resetting the boxes to the default
        // range.
        if (IsOpen && !_wasOpen)
        {
            // To opens at the current minute, From a day earlier.
            var now = Scheduler.ConvertToSelectedTimeZone(TimeProvider.System.GetUtcNow());
            // Seconds are dropped so the box shows whole minutes. For example, 14:37:52 in the
            // selected zone gives To 14:37 and From 14:37 on the previous day.
            var to = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Unspecified);
            _toInput = to.ToString(DisplayFormat, CultureInfo.InvariantCulture);
            _fromInput = to.AddDays(-1).ToString(DisplayFormat, CultureInfo.InvariantCulture);
            _errors = [];

            await ReadCalendarAsync();
            UpdatePreview();
        }

        // This is recorded after the check so the next call can tell that the dialog has just
        // opened.
        _wasOpen = IsOpen;
    }

    /// <summary>
    /// Fetches the trigger's calendar, if named, for the preview count. Best effort: when the calendar
    /// cannot be read, the preview gives no count and says why instead.
    /// </summary>
    private async Task ReadCalendarAsync()
    {
        // Both fields are reset first so a calendar, or a failure, from an earlier opening never
        // carries over to this trigger.
        _calendar = null;
        _calendarUnreadable = null;

        var scheduler = Scheduler.ActiveSchedulerName;
        var calendarName = Trigger.CalendarName;
        // With no calendar named, or no active scheduler, the walk runs with a null calendar.
        if (calendarName is null || string.IsNullOrWhiteSpace(scheduler))
        {
            return;
        }

        try
        {
            _calendar = await Api.GetCalendar(scheduler, calendarName);
        }
        catch (Exception ex)
        {
            // The message is the server's; the preview shows it in place of the count.
            _calendarUnreadable = ex.Message;
        }
    }

    private void OnFromChanged(ChangeEventArgs args)
    {
        // A null value becomes empty, which TryReadTime rejects, so the preview goes blank.
        _fromInput = args.Value?.ToString() ?? string.Empty;
        UpdatePreview();
    }

    private void OnToChanged(ChangeEventArgs args)
    {
        _toInput = args.Value?.ToString() ?? string.Empty;
        UpdatePreview();
    }

    private void OnSpacingChanged(ChangeEventArgs args)
    {
        // Spacing and max slots don't affect the slot count, so they don't refresh the preview.
        _spacingInput = args.Value?.ToString() ?? string.Empty;
    }

    private void OnMaxSlotsChanged(ChangeEventArgs args)
    {
        _maxSlotsInput = args.Value?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Walks the range as the backfill will, for the line under the dates: how many slots it holds,
    /// so the per-slot order is one the operator can expect. Blank while either box holds nothing
    /// readable, and while the range runs the wrong way.
    /// </summary>
    private void UpdatePreview()
    {
        _preview = null;

        // The preview stays blank for an empty or zero-length range, and while To is at or before
        // From. Because To is exclusive, From equal to To holds no slots.
        if (!TryReadTime(_fromInput, out var from) || !TryReadTime(_toInput, out var to) || to <= from)
        {
            return;
        }

        // An unreadable calendar is checked before walking. Counting without the calendar would
        // include times it excludes, and the number shown would be wrong.
        if (_calendarUnreadable is { } message)
        {
            _preview = $"The slots cannot be counted here: calendar '{Trigger.CalendarName}' could not be read. {message}";
            return;
        }

        // One past the largest count an order may hold, so a range holding more says so rather than
        // walking on.
        var count = Backfilling.Walk(Trigger, _calendar, from, to, 0, 100_001L);
        // The walk is capped at 100,001 slots, one more than the largest count an order may hold,
        // so reaching the cap proves the range holds too many. Without it, a long range with a
        // frequent trigger would be walked in full on every keystroke.
        _preview = count.Capped
            ? string.Create(CultureInfo.InvariantCulture, $"The range holds more than {100_000} slots.")
            : string.Create(CultureInfo.InvariantCulture, $"The range holds {count.Count} {(count.Count == 1 ? "slot" : "slots")}.");
    }

    /// <summary>Reads the boxes, backfills, and reports. Nothing here is kept between dialogs.</summary>
    private async Task SubmitAsync()
    {
        var scheduler = Scheduler.ActiveSchedulerName;
        // In read-only mode, or with no active scheduler, pressing Backfill does nothing: no error
        // and no audit entry.
        if (Options.Value.ReadOnly || string.IsNullOrWhiteSpace(scheduler))
        {
            return;
        }

        // All four boxes are checked together so every problem is listed at once. Nothing is sent
        // while any box is unreadable.
        _errors = Read(out var from, out var to, out var options);
        if (_errors.Count > 0)
        {
            return;
        }

        // This is built before the call so that success and failure audit entries name the same
        // requested range.
        var asked = $"{Utc(from)} to {Utc(to)}";
        // The button stays disabled until the call settles, so a second click cannot send a second
        // order.
        _submitting = true;
        try
        {
            BackfillResult result;
            try
            {
                result = await Api.Backfill(scheduler, TriggerKey, from, to, options);
                ActionLog.Record(
                    scheduler,
                    "BackfillTrigger",
                    Target,
                    succeeded: true,
                    detail: string.Create(CultureInfo.InvariantCulture, $"{asked}: {result.SlotsFound} slots, {result.Scheduled} scheduled, {result.AlreadyScheduled} already scheduled"));
                Toasts.Success(string.Create(CultureInfo.InvariantCulture, $"Backfilled trigger {Target}: {result.Scheduled} scheduled, {result.AlreadyScheduled} already scheduled."));
                await OnBackfilled.InvokeAsync();
            }
            catch (NotSupportedException ex)
            {
                // The configured provider cannot backfill: stop here; the owner flips into
                // read-only mode.
                ActionLog.Record(scheduler, "BackfillTrigger", Target, succeeded: false, detail: ex.Message);
                await OnUnavailable.InvokeAsync(ex.Message);
            }
            catch (Exception ex)
            {
                // The error replaces any earlier errors and is shown in the dialog, which stays
                // open so the operator can adjust and retry.
                _errors = [ex.Message];
                ActionLog.Record(
                    scheduler,
                    "BackfillTrigger",
                    Target,
                    succeeded: false,
                    detail: $"{ex.Message}; asked for {asked}");
            }
        }
        finally
        {
            _submitting = false;
        }
    }

    /// <summary>Parses the four boxes; spacing and max slots may be left empty, for none and the default.</summary>
    private List<string> Read(out DateTimeOffset from, out DateTimeOffset to, out BackfillOptions options)
    {
        List<string> errors = [];

        if (!TryReadTime(_fromInput, out from))
        {
            errors.Add($"From: '{_fromInput}' is not a date and time.");
        }

        if (!TryReadTime(_toInput, out to))
        {
            errors.Add($"To: '{_toInput}' is not a date and time.");
        }

        var spacing = TimeSpan.Zero;
        var spacingText = _spacingInput.Trim();
        // An empty box means zero spacing, so all firings start at once. Any text TimeSpan parses
        // is accepted, so "1.02:00:00" means a day and two hours.
        if (spacingText.Length > 0 && !TimeSpan.TryParse(spacingText, CultureInfo.InvariantCulture, out spacing))
        {
            errors.Add($"Spacing: '{spacingText}' is not a duration; write hh:mm:ss.");
        }

        // This default matches the value the box opens with.
        var maxSlots = 1000;
        var maxSlotsText = _maxSlotsInput.Trim();
        // Only a sign is accepted, not thousands separators or spaces inside. A negative or zero
        // count parses here and is passed on unchanged.
        if (maxSlotsText.Length > 0 && !int.TryParse(maxSlotsText, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out maxSlots))
        {
            errors.Add($"Max slots: '{maxSlotsText}' is not a whole number.");
        }

        options = new BackfillOptions { MaxSlots = maxSlots, Spacing = spacing };
        return errors;
    }

    /// <summary>
    /// A time as the boxes hold it, in the dashboard's time zone, turned back into the instant to
    /// say to Quartz.
    /// </summary>
    private bool TryReadTime(string text, out DateTimeOffset value)
    {
        // Only the two listed formats with invariant culture are accepted, with nothing lenient. A
        // datetime-local box sends seconds when they are set, hence the second format.
        if (DateTime.TryParseExact(text.Trim(), InputFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var local))
        {
            // A wall time that falls in a zone gap or overlap is resolved however
            // FromSelectedTimeZone chooses.
            value = Scheduler.FromSelectedTimeZone(local);
            return true;
        }

        value = default;
        return false;
    }

    /// <summary>The server's spelling of a range, for the audit entry and the error echo.</summary>
    private static string Utc(DateTimeOffset value)
        => value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

    private async Task CancelAsync()
    {
        // Errors are cleared on cancel so they don't reappear the next time the dialog opens.
        _errors = [];
        await OnCancel.InvokeAsync();
    }
}
