/*
 * Renders the messages held by the injected ToastService as a stack of notifications, each with a
 * close button that asks the service to dismiss that message by Id. The component subscribes to
 * the service's Changed event on initialization, rerenders whenever it fires, and unsubscribes on
 * dispose. When the service holds no messages, nothing is rendered at all.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Shared;

public class ToastHost : ComponentBase, IDisposable
{
    [Inject]
    private ToastService Toasts { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Toasts.Messages.Count == 0)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-toast-stack");
        // The container is a polite live region with aria-atomic false, so screen readers announce
        // only the added toasts and do not interrupt.
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");
        builder.AddAttribute(4, "aria-atomic", "false");
        foreach (var toast in Toasts.Messages)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", $"qz-toast {GetToastClass(toast.Level)}");
            builder.OpenElement(7, "span");
            builder.AddContent(8, toast.Message);
            builder.CloseElement();
            builder.AddMarkupContent(9, "\r\n                ");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "qz-toast-close");
            builder.AddAttribute(13, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Toasts.Dismiss(toast.Id)));
            builder.AddAttribute(14, "aria-label", "Dismiss notification");
            builder.AddContent(15, "×");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        Toasts.Changed += OnToastsChanged;
    }

    private async void OnToastsChanged(object? sender, EventArgs args)
    {
        // InvokeAsync runs the rerender on the component's dispatcher, whatever thread raised
        // Changed.
        await InvokeAsync(StateHasChanged);
    }

    private static string GetToastClass(ToastLevel level)
    {
        // Levels other than Success and Error get the info style.
        return level switch
        {
            ToastLevel.Success => "qz-toast-success",
            ToastLevel.Error => "qz-toast-error",
            _ => "qz-toast-info"
        };
    }

    public void Dispose()
    {
        Toasts.Changed -= OnToastsChanged;
    }
}
