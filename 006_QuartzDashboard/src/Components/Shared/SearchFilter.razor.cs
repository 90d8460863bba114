/*
 * A text box that reports its contents to the parent through OnFilterChanged only after typing
 * pauses for the Debounce interval. Each keystroke cancels the previous pending delay and starts a
 * new one, so typing a and then ab within 300 ms sends only ab. A Value parameter from the parent
 * replaces the box text only when it differs from the last one received.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Quartz.Dashboard.Components.Shared;

public class SearchFilter : ComponentBase, IDisposable
{
    private string _value = string.Empty;
    private string? _lastValueParameter;
    private CancellationTokenSource _debounceCts = new();

    [Parameter]
    public string Id { get; set; } = null!;

    [Parameter]
    public string Placeholder { get; set; } = "Filter by group or name";

    [Parameter]
    public string? Value { get; set; }

    [Parameter]
    public EventCallback<string> OnFilterChanged { get; set; }

    [Parameter]
    public TimeSpan Debounce { get; set; } = TimeSpan.FromMilliseconds(300);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "text");
        builder.AddAttribute(2, "id", Id);
        builder.AddAttribute(3, "class", "qz-input qz-search-filter");
        builder.AddAttribute(4, "placeholder", Placeholder);
        builder.AddAttribute(5, "aria-label", Placeholder);
        builder.AddAttribute(6, "value", _value);
        builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputAsync));
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Comparing with the last received parameter, not with _value, stops re-renders with an
        // unchanged Value from overwriting text the user has typed since.
        if (!string.Equals(Value, _lastValueParameter, StringComparison.Ordinal))
        {
            _lastValueParameter = Value;
            _value = Value ?? string.Empty;
        }
    }

    private async Task OnInputAsync(ChangeEventArgs args)
    {
        _value = args.Value?.ToString() ?? string.Empty;

        _debounceCts.Cancel();
        _debounceCts.Dispose();
        _debounceCts = new CancellationTokenSource();
        // The token is taken now because a later keystroke replaces _debounceCts while this call
        // is still waiting.
        CancellationToken token = _debounceCts.Token;

        try
        {
            await Task.Delay(Debounce, token);
            await OnFilterChanged.InvokeAsync(_value);
        }
        catch (OperationCanceledException)
        {
            // Next keystroke supersedes this pending notification.
        }
    }

    public void Dispose()
    {
        // Cancels any pending delay so the callback doesn't fire after the component is gone.
        _debounceCts.Cancel();
        _debounceCts.Dispose();
    }
}
