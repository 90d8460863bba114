/*
 * Renders a pause confirmation with a free-text reason field. Unlike ConfirmDialog, it keeps the
 * typed reason in its own field across renders. OnParametersSet remembers the previous IsOpen so
 * it can tell an opening apart from later parameter updates. The Pause button hands the current
 * reason to the parent, and only the parent closes the dialog by setting IsOpen back to false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Quartz.Dashboard.Components.Shared;

/// <summary>
/// Modal asking for the reason of a pause while IsOpen; renders nothing otherwise. OnConfirm gets the
/// reason as typed, possibly empty.
/// </summary>
public class PauseDialog : ComponentBase
{
    /// <summary>
    /// This field lives as long as the component instance, so text typed before a cancel would
    /// survive into the next opening without the reset in OnParametersSet.
    /// </summary>
    private string _reason = string.Empty;
    /// <summary>
    /// Holds IsOpen as it was at the previous parameter set.
    /// </summary>
    private bool _wasOpen;

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string Message { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<string> OnConfirm { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>
    /// Each opening starts with an empty reason.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Only a change from closed to open clears the reason. For example, going from false to
        // true clears it, while a parent re-render that keeps IsOpen true leaves the typed text in
        // place.
        if (IsOpen && !_wasOpen)
        {
            _reason = string.Empty;
        }
        _wasOpen = IsOpen;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsOpen)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-confirm-overlay");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "qz-confirm-dialog");
        builder.AddAttribute(4, "role", "dialog");
        builder.AddAttribute(5, "aria-modal", "true");
        builder.AddAttribute(6, "data-testid", "pause-dialog");
        builder.OpenElement(7, "h2");
        builder.AddContent(8, Title);
        builder.CloseElement();
        builder.OpenElement(9, "p");
        builder.AddContent(10, Message);
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "qz-form-group");
        builder.AddMarkupContent(13, "<label class=\"qz-form-label\" for=\"qz-pause-reason\">Reason (optional)</label>");
        builder.OpenElement(14, "input");
        builder.AddAttribute(15, "id", "qz-pause-reason");
        builder.AddAttribute(16, "class", "qz-input");
        builder.AddAttribute(17, "data-testid", "pause-reason");
        builder.AddAttribute(18, "value", _reason);
        // The binder runs on oninput, so _reason follows each keystroke rather than waiting for
        // the field to lose focus.
        builder.AddAttribute(19, "oninput", EventCallback.Factory.CreateBinder(this, value => _reason = value, _reason));
        // Marks the event as updating "value", so the renderer keeps its record of the field's
        // value in step with what the user typed instead of writing an older value back.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "qz-confirm-actions");
        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "type", "button");
        builder.AddAttribute(24, "class", "qz-button");
        builder.AddAttribute(25, "data-testid", "pause-cancel");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCancel.InvokeAsync()));
        builder.AddContent(27, "Cancel");
        builder.CloseElement();
        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "type", "button");
        builder.AddAttribute(30, "class", "qz-button qz-button-primary");
        builder.AddAttribute(31, "data-testid", "pause-ok");
        // The lambda reads _reason at click time, so the parent gets the text as it is when Pause
        // is pressed, which may be empty.
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConfirm.InvokeAsync(_reason)));
        builder.AddContent(33, "Pause");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
