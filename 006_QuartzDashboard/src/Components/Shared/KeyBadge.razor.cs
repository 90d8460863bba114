/*
 * Renders a group/item key as a badge with a Copy button that puts the key on the clipboard
 * through a JavaScript function. The click handler awaits the interop call and sets _copied from
 * its boolean result, and the component then re-renders so the button reads Copied.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Quartz.Dashboard.Components.Shared;

public class KeyBadge : ComponentBase
{
    private bool _copied;

    [Inject]
    private IJSRuntime JsRuntime { get; set; } = null!;

    [Parameter]
    public string GroupName { get; set; } = string.Empty;

    [Parameter]
    public string ItemName { get; set; } = string.Empty;

    private string FullKey => DisplayValueHelper.FormatKey(GroupName, ItemName);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "qz-key-badge");
        builder.AddAttribute(2, "title", FullKey);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "qz-key-badge-value");
        builder.AddContent(5, FullKey);
        builder.CloseElement();

        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "qz-key-badge-copy");
        builder.AddAttribute(9, "aria-label", "Copy key");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
        // Stops the click, or the key press that makes it, reaching a surrounding row or link, so
        // copying doesn't also trigger navigation.
        builder.AddEventStopPropagationAttribute(11, "onclick", true);
        builder.AddEventPreventDefaultAttribute(12, "onclick", true);
        builder.AddEventStopPropagationAttribute(14, "onkeydown", true);
        builder.AddContent(13, _copied ? "Copied" : "Copy");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Resetting here returns the label to Copy whenever the parent re-renders this badge with
        // parameters, including when it shows a different key.
        _copied = false;
    }

    private async Task CopyAsync()
    {
        try
        {
            // The label shows Copied only if the script returns true.
            _copied = await JsRuntime.InvokeAsync<bool>("quartzDashboardClipboard.copyText", FullKey);
        }
        catch (Exception ex) when (ex is JsonException or JSException or InvalidOperationException)
        {
            // The listed interop and deserialisation failures show as not copied; any other
            // exception propagates.
            _copied = false;
        }
    }
}
