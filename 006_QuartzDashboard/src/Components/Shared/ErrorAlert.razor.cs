/*
 * Shows a message in an alert box, with a retry button only when the parent binds OnRetry;
 * clicking it awaits that callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Quartz.Dashboard.Components.Shared;

public class ErrorAlert : ComponentBase
{
    [Parameter]
    public string? Message { get; set; }

    [Parameter]
    public EventCallback OnRetry { get; set; }

    [Parameter]
    public string RetryText { get; set; } = "Retry";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null, empty or whitespace message renders nothing, so a parent clears the alert by
        // clearing Message.
        if (string.IsNullOrWhiteSpace(Message))
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-error-alert");
        builder.AddAttribute(2, "role", "alert");

        builder.OpenElement(3, "span");
        builder.AddContent(4, Message);
        builder.CloseElement();

        // With no callback bound there is nothing to retry, so the button is left out rather than
        // shown inert.
        if (OnRetry.HasDelegate)
        {
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "qz-button qz-button-danger");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
            // A blank RetryText falls back to "Retry" so the button never shows an empty label.
            builder.AddContent(9, string.IsNullOrWhiteSpace(RetryText) ? "Retry" : RetryText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task RetryAsync() =>
        await OnRetry.InvokeAsync();
}
