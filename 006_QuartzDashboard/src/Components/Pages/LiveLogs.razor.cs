/*
 * Blazor page that streams live scheduler events for the currently active scheduler and lists the
 * most recent ones, filtered by event type. After the first render it subscribes to
 * scheduler-change notifications and calls WatchAsync. WatchAsync stops any earlier subscription,
 * resolves an event source, looks up this node's instance id through the API and starts ReadAsync
 * as a background loop. Each event that arrives is turned into a LiveEventItem by AddAsync, placed
 * at the front of a capped list, and passed through the checkbox filter before the page
 * re-renders. Disposal detaches the change handler and waits for the read loop to stop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;
using Quartz.Extensibility;
using Quartz.HttpApiContract;

namespace Quartz.Dashboard.Components.Pages;

[Route("/quartz/live")]
public class LiveLogs : ComponentBase, IAsyncDisposable
{
  /// <summary>
  /// AddAsync drops the oldest entry once the list grows past this limit, so at most 100 events are
  /// held. For example, the 101st event is inserted at index 0 and the entry at index 100 is
  /// removed.
  /// </summary>
  private const int Kept = 100;

  /// <summary>
  /// Names of every SchedulerEventKind except Heartbeat. These drive both the checkboxes and the
  /// initial selection. An event of that kind can still be kept in _events, but its name is never
  /// in the selection, so it never passes the filter.
  /// </summary>
  private static readonly string[] EventTypes =
    Enum.GetNames<SchedulerEventKind>().Where(kind => kind != nameof(SchedulerEventKind.Heartbeat)).ToArray();

  /// <summary>
  /// Newest first. _filteredEvents below keeps the same order and is rebuilt in full by
  /// ApplyEventTypeFilter whenever events or the selection change.
  /// </summary>
  private readonly List<LiveEventItem> _events = [];
  private readonly List<LiveEventItem> _filteredEvents = [];
  /// <summary>
  /// Starts with every listed type selected, and matches type names case-insensitively.
  /// </summary>
  private readonly HashSet<string> _selectedEventTypes = new(EventTypes, StringComparer.OrdinalIgnoreCase);
  private string? _error;
  private string? _watchedScheduler;
  /// <summary>
  /// Set to true only when a read loop starts. Both StopAsync and the finally block of ReadAsync
  /// clear it.
  /// </summary>
  private bool _streaming;
  private string? _thisNode;
  /// <summary>
  /// Cancelling this ends the current read loop; _reading holds that loop's task so StopAsync can
  /// wait for it to finish.
  /// </summary>
  private CancellationTokenSource? _subscription;
  private Task? _reading;
  /// <summary>
  /// Counts WatchAsync calls, so one that a later call overtook while it awaited leaves the fields
  /// and the stream to that later call.
  /// </summary>
  private int _watches;

  [Inject]
  private IServiceProvider Services { get; set; } = null!;

  [Inject]
  private IQuartzApiClient Api { get; set; } = null!;

  [Inject]
  private SchedulerState Scheduler { get; set; } = null!;

  /// <summary>
  /// Each helper uses its own fixed range of sequence numbers: toolbar 3–11, filters 13–42, error
  /// alert 43–45, events 46–68. This lets the renderer match the same element across renders.
  /// </summary>
  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "qz-page");
    builder.AddMarkupContent(2, "<h1>Live Logs</h1>\n");

    RenderToolbar(builder);
    builder.AddMarkupContent(12, "\n");
    RenderFilters(builder);

    // The alert's retry button restarts the watch on whichever scheduler is active at the time of
    // the click.
    if (!string.IsNullOrWhiteSpace(_error))
    {
      builder.OpenComponent<ErrorAlert>(43);
      builder.AddComponentParameter(44, "Message", _error);
      builder.AddComponentParameter(45, "OnRetry", EventCallback.Factory.Create(this, RestartAsync));
      builder.CloseComponent();
    }

    RenderEvents(builder);
    builder.CloseElement();
  }

  private void RenderToolbar(RenderTreeBuilder builder)
  {
    builder.OpenElement(3, "div");
    builder.AddAttribute(4, "class", "qz-toolbar");

    if (_streaming)
    {
      builder.AddMarkupContent(5, "<span class=\"qz-badge qz-badge-success\">● Streaming</span>");
    }
    else
    {
      builder.AddMarkupContent(6, "<span class=\"qz-badge qz-badge-error\">● Not streaming</span>");
    }

    if (!string.IsNullOrWhiteSpace(_watchedScheduler))
    {
      builder.OpenElement(7, "span");
      builder.AddAttribute(8, "class", "qz-muted");
      builder.AddContent(9, "Listening to: ");
      builder.AddContent(10, _watchedScheduler);
      // The node suffix appears only when the API lookup in WatchAsync returned an instance id.
      builder.AddContent(11, string.IsNullOrWhiteSpace(_thisNode) ? "" : " · this node is " + _thisNode);
      builder.CloseElement();
    }

    builder.CloseElement();
  }

  private void RenderFilters(RenderTreeBuilder builder)
  {
    builder.OpenElement(13, "div");
    builder.AddAttribute(14, "class", "qz-live-filters");
    builder.AddMarkupContent(15, "<span class=\"qz-muted\">Event types:</span>\n");

    builder.OpenElement(16, "div");
    builder.AddAttribute(17, "class", "qz-actions");

    builder.OpenElement(18, "button");
    builder.AddAttribute(19, "type", "button");
    builder.AddAttribute(20, "class", "qz-button");
    builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectAllEventTypes));
    builder.AddContent(22, "All");
    builder.CloseElement();

    builder.AddMarkupContent(23, "\n");

    builder.OpenElement(24, "button");
    builder.AddAttribute(25, "type", "button");
    builder.AddAttribute(26, "class", "qz-button");
    builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearEventTypes));
    builder.AddContent(28, "None");
    builder.CloseElement();

    builder.CloseElement();
    builder.AddMarkupContent(29, "\n");

    builder.OpenElement(30, "div");
    builder.AddAttribute(31, "class", "qz-live-filter-grid");

    foreach (string eventType in EventTypes)
    {
      // The id is built from the kind name, so each label's "for" points at its own checkbox.
      string inputId = "qz-live-filter-" + eventType;

      builder.OpenElement(32, "label");
      builder.AddAttribute(33, "class", "qz-live-filter-item");
      builder.AddAttribute(34, "for", inputId);

      builder.OpenElement(35, "input");
      builder.AddAttribute(36, "id", inputId);
      builder.AddAttribute(37, "type", "checkbox");
      builder.AddAttribute(38, "checked", _selectedEventTypes.Contains(eventType));
      // The foreach variable is a fresh variable on each iteration, so every checkbox's handler
      // toggles its own event type.
      builder.AddAttribute(39, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => ToggleEventType(eventType, args)));
      builder.CloseElement();

      builder.AddMarkupContent(40, "\n");

      builder.OpenElement(41, "span");
      builder.AddContent(42, eventType);
      builder.CloseElement();

      builder.CloseElement();
    }

    builder.CloseElement();
    builder.CloseElement();
  }

  private void RenderEvents(RenderTreeBuilder builder)
  {
    // Two distinct empty states: nothing has been received yet, versus events exist but none pass
    // the current filter.
    if (_events.Count == 0)
    {
      builder.AddMarkupContent(46, "<p class=\"qz-muted\">No events yet. Events will appear when jobs execute, triggers fire, or scheduler state changes.</p>");
      return;
    }

    if (_filteredEvents.Count == 0)
    {
      builder.AddMarkupContent(47, "<p class=\"qz-muted\">No events match the selected event types.</p>");
      return;
    }

    builder.OpenElement(48, "ul");
    builder.AddAttribute(49, "class", "qz-live-events");

    foreach (LiveEventItem item in _filteredEvents)
    {
      builder.OpenElement(50, "li");
      // CategoryOf yields "success", "error" or "info", which becomes part of the CSS class.
      builder.AddAttribute(51, "class", "qz-live-event qz-live-" + item.Category);

      builder.OpenElement(52, "span");
      builder.AddAttribute(53, "class", "qz-live-time");
      builder.OpenComponent<TimeAgo>(54);
      builder.AddComponentParameter(55, "Timestamp", (DateTimeOffset?)item.Timestamp);
      builder.CloseComponent();
      builder.CloseElement();

      builder.AddMarkupContent(56, "\n");

      builder.OpenElement(57, "span");
      builder.AddAttribute(58, "class", "qz-live-type");
      builder.AddContent(59, item.EventType);
      builder.CloseElement();

      builder.AddMarkupContent(60, "\n");

      builder.OpenElement(61, "span");
      builder.AddAttribute(62, "class", "qz-live-node");
      builder.AddAttribute(63, "title", "Node");
      // Shows an em dash when the event carries no instance id.
      builder.AddContent(64, string.IsNullOrWhiteSpace(item.SchedulerInstanceId) ? "—" : item.SchedulerInstanceId);
      builder.CloseElement();

      builder.AddMarkupContent(65, "\n");

      builder.OpenElement(66, "span");
      builder.AddAttribute(67, "class", "qz-live-description");
      builder.AddContent(68, item.Description);
      builder.CloseElement();

      builder.CloseElement();
    }

    builder.CloseElement();
  }

  protected override async Task OnAfterRenderAsync(bool firstRender)
  {
    // Subscribing here, and only on the first render, attaches the handler exactly once.
    // StateHasChanged is called explicitly because WatchAsync changes fields after the render has
    // already happened.
    if (firstRender)
    {
      Scheduler.OnSchedulerChanged += OnSchedulerChanged;
      await WatchAsync(Scheduler.ActiveSchedulerName);
      StateHasChanged();
    }
  }

  /// <summary>
  /// This handler is async void, so failures are caught here; otherwise they would escape with no
  /// caller to observe them.
  /// </summary>
  private async void OnSchedulerChanged(object? sender, EventArgs e)
  {
    try
    {
      // The event can be raised off the renderer's context, so the switch and the render run on it.
      await InvokeAsync(async () =>
      {
        await WatchAsync(Scheduler.ActiveSchedulerName);
        StateHasChanged();
      });
    }
    catch (Exception exception)
    {
      _error = exception.Message;
      await InvokeAsync(StateHasChanged);
    }
  }

  private Task RestartAsync() => WatchAsync(Scheduler.ActiveSchedulerName);

  private async Task WatchAsync(string? schedulerName)
  {
    // Each call takes a new stamp and re-checks it after every await. Example: call A takes 1 and
    // awaits StopAsync; call B then takes 2. When A resumes, 1 != 2, so A returns and leaves the
    // fields and the stream to B.
    int watch = ++_watches;
    await StopAsync();
    if (watch != _watches)
    {
      return;
    }

    // State is reset before validating the name, so a failed or empty switch does not leave the
    // previous scheduler's label or error on screen.
    _error = null;
    _watchedScheduler = null;
    _thisNode = null;

    // With no active scheduler the page stays idle and shows no error.
    if (string.IsNullOrWhiteSpace(schedulerName))
    {
      return;
    }

    // A null source leads to one of two explanations, depending on whether the scheduler header is
    // marked as a window onto a store.
    ISchedulerEventSource? source = SchedulerEventSources.For(Services, schedulerName);
    if (source is null)
    {
      SchedulerHeaderDto? header = Scheduler.Find(schedulerName);
      _error = header is { IsWindow: true }
        ? $"'{header.DisplayName}' is a window onto an attached store, and a database carries no live event stream: the events are raised in the processes that run the jobs. Its History page shows what those nodes ran; live events need an API or agent target."
        : "This application registers no event stream, so there is nothing to watch. AddQuartzDashboard() registers one for the schedulers in this process.";
      return;
    }

    // A second stamp check follows the node lookup, because another switch may have started while
    // the API call was pending.
    _watchedScheduler = schedulerName;
    string? thisNode = await ReadThisNodeAsync(schedulerName);
    if (watch != _watches)
    {
      return;
    }

    _thisNode = thisNode;
    _streaming = true;
    // Each watch gets its own token source. The read loop is started without awaiting it and is
    // kept in _reading.
    _subscription = new CancellationTokenSource();
    _reading = ReadAsync(source, schedulerName, _subscription.Token);
  }

  /// <summary>
  /// Runs until the source ends, the token is cancelled, or the source throws. Cancellation ends
  /// quietly, while any other exception is recorded in _error. The finally block clears the
  /// streaming flag and re-renders, ignoring ObjectDisposedException in case the component is
  /// already gone.
  /// </summary>
  private async Task ReadAsync(ISchedulerEventSource source, string schedulerName, CancellationToken cancellationToken)
  {
    try
    {
      await foreach (SchedulerEvent schedulerEvent in source.Subscribe(schedulerName, cancellationToken))
      {
        // Each event is awaited in turn, so events are added in the order the source yields them.
        await AddAsync(schedulerEvent);
      }
    }
    catch (OperationCanceledException)
    {
    }
    catch (Exception exception)
    {
      _error = exception.Message;
    }
    finally
    {
      _streaming = false;
      try
      {
        await InvokeAsync(StateHasChanged);
      }
      catch (ObjectDisposedException)
      {
      }
    }
  }

  /// <summary>
  /// Cancels and disposes the token source, then awaits the old loop and discards its exceptions.
  /// Waiting for the loop means no event from the old subscription can be added after a new watch
  /// begins.
  /// </summary>
  private async Task StopAsync()
  {
    _streaming = false;
    if (_subscription is not null)
    {
      await _subscription.CancelAsync();
      _subscription.Dispose();
      _subscription = null;
    }

    if (_reading is not null)
    {
      try
      {
        await _reading;
      }
      catch (Exception)
      {
      }
      _reading = null;
    }
  }

  /// <summary>
  /// Any failure returns null. A missing node id only hides the toolbar suffix and never blocks
  /// streaming.
  /// </summary>
  private async Task<string?> ReadThisNodeAsync(string schedulerName)
  {
    try
    {
      SchedulerDetailDto scheduler = await Api.GetScheduler(schedulerName);
      return scheduler.SchedulerInstanceId;
    }
    catch (Exception)
    {
      return null;
    }
  }

  private Task AddAsync(SchedulerEvent schedulerEvent)
  {
    LiveEventItem item = new(
      schedulerEvent.OccurredAtUtc,
      schedulerEvent.Kind.ToString(),
      CategoryOf(schedulerEvent),
      schedulerEvent.SchedulerInstanceId,
      Describe(schedulerEvent));

    // Inserting at index 0 keeps the newest event first.
    _events.Insert(0, item);
    if (_events.Count > Kept)
    {
      _events.RemoveAt(_events.Count - 1);
    }

    // The filter is rebuilt over at most Kept items on every event.
    ApplyEventTypeFilter();
    return InvokeAsync(StateHasChanged);
  }

  private Task ToggleEventType(string eventType, ChangeEventArgs args)
  {
    // The checkbox value may arrive as a bool or as a string. Only true or a case-insensitive
    // "true" selects the type; null or any other value clears it.
    bool isSelected = args.Value is bool value ? value : string.Equals(args.Value?.ToString(), "true", StringComparison.OrdinalIgnoreCase);

    if (isSelected)
    {
      _selectedEventTypes.Add(eventType);
    }
    else
    {
      _selectedEventTypes.Remove(eventType);
    }

    ApplyEventTypeFilter();
    return InvokeAsync(StateHasChanged);
  }

  private Task SelectAllEventTypes()
  {
    // Clearing first and then adding every listed type restores exactly the default selection.
    _selectedEventTypes.Clear();
    foreach (string eventType in EventTypes)
    {
      _selectedEventTypes.Add(eventType);
    }

    ApplyEventTypeFilter();
    return InvokeAsync(StateHasChanged);
  }

  private Task ClearEventTypes()
  {
    _selectedEventTypes.Clear();
    ApplyEventTypeFilter();
    return InvokeAsync(StateHasChanged);
  }

  private void ApplyEventTypeFilter()
  {
    _filteredEvents.Clear();
    foreach (LiveEventItem item in _events)
    {
      if (_selectedEventTypes.Contains(item.EventType))
      {
        _filteredEvents.Add(item);
      }
    }
  }

  /// <summary>
  /// Builds one line of text from the event's keys and details. For example, a JobWasExecuted event
  /// for job group "G", name "N", with a run time of 250 ms and no exception, gives "G.N · ran for
  /// 250 ms". Kinds not listed give an empty string.
  /// </summary>
  private static string Describe(SchedulerEvent schedulerEvent)
    => schedulerEvent.Kind switch
    {
      SchedulerEventKind.JobToBeExecuted => Job(schedulerEvent) + FiredBy(schedulerEvent),
      SchedulerEventKind.JobWasExecuted => Job(schedulerEvent) + Outcome(schedulerEvent),
      SchedulerEventKind.JobInterrupted => Job(schedulerEvent) + Firing(schedulerEvent),
      SchedulerEventKind.JobScheduled or SchedulerEventKind.JobUnscheduled => Job(schedulerEvent),
      SchedulerEventKind.TriggerVetoed or SchedulerEventKind.TriggerFired => Trigger(schedulerEvent) + Fires(schedulerEvent),
      SchedulerEventKind.TriggerMisfired => Trigger(schedulerEvent) + Fires(schedulerEvent) + " · missed its firing",
      SchedulerEventKind.TriggerComplete => Trigger(schedulerEvent) + " · will not fire until it is reset",
      SchedulerEventKind.TriggerPaused or SchedulerEventKind.TriggerResumed => Trigger(schedulerEvent),
      SchedulerEventKind.SchedulerStateChanged => schedulerEvent.Status?.ToString() ?? "",
      SchedulerEventKind.SchedulerError => Error(schedulerEvent),
      _ => ""
    };

  /// <summary>
  /// Arms are checked in order and the first match wins, so a JobWasExecuted event that has an
  /// exception message is "error" even if it was also vetoed.
  /// </summary>
  private static string CategoryOf(SchedulerEvent schedulerEvent)
    => schedulerEvent.Kind switch
    {
      SchedulerEventKind.JobWasExecuted when schedulerEvent.ExceptionMessage is not null => "error",
      SchedulerEventKind.JobWasExecuted when schedulerEvent.Vetoed == true => "info",
      SchedulerEventKind.JobWasExecuted or SchedulerEventKind.JobToBeExecuted => "success",
      SchedulerEventKind.TriggerFired or SchedulerEventKind.TriggerResumed or SchedulerEventKind.JobScheduled => "success",
      SchedulerEventKind.TriggerMisfired or SchedulerEventKind.TriggerComplete or SchedulerEventKind.SchedulerError => "error",
      _ => "info"
    };

  private static string Job(SchedulerEvent schedulerEvent) => Key(schedulerEvent.JobKey);

  private static string Trigger(SchedulerEvent schedulerEvent) => Key(schedulerEvent.TriggerKey);

  private static string FiredBy(SchedulerEvent schedulerEvent)
    => schedulerEvent.TriggerKey is not null ? $" · fired by {Key(schedulerEvent.TriggerKey)}" : "";

  private static string Fires(SchedulerEvent schedulerEvent)
    => schedulerEvent.JobKey is not null ? $" · fires {Key(schedulerEvent.JobKey)}" : "";

  private static string Firing(SchedulerEvent schedulerEvent)
    => string.IsNullOrWhiteSpace(schedulerEvent.FireInstanceId) ? "" : $" · firing {schedulerEvent.FireInstanceId}";

  private static string Outcome(SchedulerEvent schedulerEvent)
  {
    // Vetoed is nullable, and only an explicit true counts; a vetoed run reports no run time and
    // no failure.
    if (schedulerEvent.Vetoed == true)
    {
      return " · vetoed before it ran";
    }

    string ran = schedulerEvent.RunTime is null ? "" : $" · ran for {Ran(schedulerEvent.RunTime.Value)}";
    // The failure text follows the run time. When the run time is null, the text starts directly
    // with " · failed: ".
    return schedulerEvent.ExceptionMessage is null ? ran : $"{ran} · failed: {schedulerEvent.ExceptionMessage}";
  }

  private static string Error(SchedulerEvent schedulerEvent)
  {
    string message = schedulerEvent.Message ?? "";
    string about = About(schedulerEvent);
    return schedulerEvent.Cause is null ? message + about : $"{message}{about} · {schedulerEvent.Cause}";
  }

  /// <summary>
  /// A trigger key is preferred over a job key; if neither is present the result is empty.
  /// </summary>
  private static string About(SchedulerEvent schedulerEvent)
  {
    if (schedulerEvent.TriggerKey is not null)
    {
      return $" · {Key(schedulerEvent.TriggerKey)}";
    }

    return schedulerEvent.JobKey is not null ? $" · {Key(schedulerEvent.JobKey)}" : "";
  }

  /// <summary>
  /// Formats a key as "Group.Name", or returns an empty string for a null key.
  /// </summary>
  private static string Key(KeyDto? key) => key is null ? "" : $"{key.Group}.{key.Name}";

  /// <summary>
  /// Under one second the value is shown in milliseconds (0.25 s gives "250 ms"). Under one minute
  /// it is shown in seconds (12.5 s gives "12.5 s"). Otherwise the invariant "g" form is used (90 s
  /// gives "0:01:30").
  /// </summary>
  private static string Ran(TimeSpan runTime)
  {
    if (runTime < TimeSpan.FromSeconds(1))
    {
      return runTime.TotalMilliseconds.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " ms";
    }

    return runTime < TimeSpan.FromMinutes(1)
      ? runTime.TotalSeconds.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " s"
      : runTime.ToString("g", System.Globalization.CultureInfo.InvariantCulture);
  }

  public async ValueTask DisposeAsync()
  {
    // The handler is detached before stopping, so a scheduler change cannot start a new watch
    // while disposal is waiting on the old loop.
    Scheduler.OnSchedulerChanged -= OnSchedulerChanged;
    await StopAsync();
  }

  /// <summary>
  /// One rendered row, already formatted, so rendering and filtering never go back to the raw
  /// event.
  /// </summary>
  private sealed record LiveEventItem(DateTimeOffset Timestamp, string EventType, string Category, string? SchedulerInstanceId, string Description);
}
