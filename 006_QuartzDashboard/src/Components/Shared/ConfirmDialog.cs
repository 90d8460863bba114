/*
 * Renders a modal with a title, a message and two buttons, and keeps no state of its own. The
 * parent decides when it shows through IsOpen and learns the choice only through OnConfirm or
 * OnCancel. Neither button changes IsOpen, so the dialog stays open until the parent sets it back
 * to false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Quartz.Dashboard.Components.Shared;

/// <summary>
/// Modal question with Confirm and Cancel while IsOpen; renders nothing otherwise.
/// </summary>
public class ConfirmDialog : ComponentBase
{
    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string Message { get; set; } = string.Empty;

    [Parameter]
    public EventCallback OnConfirm { get; set; }

    [Parameter]
    public EventCallback OnCancel { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With IsOpen false the tree is left empty, so no overlay remains to block the page.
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
        builder.AddAttribute(6, "data-testid", "confirm-dialog");
        builder.OpenElement(7, "h2");
        builder.AddContent(8, Title);
        builder.CloseElement();
        builder.OpenElement(9, "p");
        builder.AddContent(10, Message);
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "qz-confirm-actions");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "qz-button");
        builder.AddAttribute(16, "data-testid", "confirm-cancel");
        // Each button's click is wrapped in a callback owned by this component, which forwards to
        // the parent's callback. Invoking an OnCancel that was never set does nothing.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCancel.InvokeAsync()));
        builder.AddContent(18, "Cancel");
        builder.CloseElement();
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "type", "button");
        builder.AddAttribute(21, "class", "qz-button qz-button-danger");
        builder.AddAttribute(22, "data-testid", "confirm-ok");
        // Confirm passes no value; the parent must already know what is being confirmed.
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnConfirm.InvokeAsync()));
        builder.AddContent(24, "Confirm");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
