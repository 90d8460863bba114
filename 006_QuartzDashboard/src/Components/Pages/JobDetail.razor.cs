/*
 * Shows one Quartz job, chosen by the group and name in the route, as a Blazor page built by hand
 * in BuildRenderTree. LoadDataAsync fills the job, its triggers, the group's pause note and an
 * editable copy of the JobDataMap. It runs on first render, on every parameter change and whenever
 * SchedulerState raises OnSchedulerChanged. Button handlers open the pause or delete dialogs, or
 * call ExecuteMutatingActionAsync directly. That method writes an action-log entry, shows a toast
 * and reloads the page data. Read-only mode hides every mutating control, and the mutating path
 * also refuses to run in that mode.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Quartz.Dashboard.Components.Shared;
using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Pages;

[Route("/quartz/jobs/{Group}/{Name}")]
public class JobDetail : ComponentBase, IDisposable
{
    [Parameter]
    public string Group { get; set; } = string.Empty;

    [Parameter]
    public string Name { get; set; } = string.Empty;

    [Inject]
    private SchedulerState Scheduler { get; set; } = null!;

    [Inject]
    private IQuartzApiClient Api { get; set; } = null!;

    [Inject]
    private IOptions<QuartzDashboardOptions> Options { get; set; } = null!;

    [Inject]
    private NavigationManager Navigation { get; set; } = null!;

    [Inject]
    private ToastService Toasts { get; set; } = null!;

    [Inject]
    private DashboardActionLog ActionLog { get; set; } = null!;

    /// <summary>
    /// Starts as true so the first render shows the spinner instead of a "Job not found." message
    /// before any load has run.
    /// </summary>
    private bool _isLoading = true;
    private string? _error;
    private JobDetailDto? _job;
    /// <summary>
    /// Readonly so the same list instance is cleared and refilled on each load; only its contents
    /// change.
    /// </summary>
    private readonly List<TriggerHeaderDto> _triggers = [];
    /// <summary>
    /// A separate copy of the job's map that the override editor may change; keeping it apart
    /// leaves the read-only view of _job's map untouched.
    /// </summary>
    private JobDataMap _triggerDataMap = new();
    private bool _showDeleteConfirm;
    private bool _showPausePrompt;
    /// <summary>
    /// Pause information for the job's group, fetched per load and passed to PauseNote beside the
    /// key badge.
    /// </summary>
    private PauseInfo? _groupPause;

    private bool IsReadOnly => Options.Value.ReadOnly;

    /// <summary>
    /// Built anew from the current route parameters on each access, so every API call uses the
    /// Group and Name of that moment.
    /// </summary>
    private JobKeyDto JobKey => new(Group, Name);

    private JobDataMap? JobDataMap => _job?.JobDataMap;

    /// <summary>
    /// The first branch that matches wins: loading, then a non-blank error, then a missing job,
    /// then the full detail view. The two dialogs below sit outside the page div, so they render in
    /// every branch.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "qz-page");
        builder.AddMarkupContent(2, "<h1>Job Detail</h1>");

        if (_isLoading)
        {
            builder.OpenComponent<LoadingSpinner>(3);
            builder.CloseComponent();
        }
        else if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenComponent<ErrorAlert>(4);
            builder.AddComponentParameter(5, "Message", _error);
            // Retry re-runs the whole LoadDataAsync, which clears the error and refetches
            // everything.
            builder.AddComponentParameter(6, "OnRetry", EventCallback.Factory.Create(this, LoadDataAsync));
            builder.CloseComponent();
        }
        else if (_job is null)
        {
            builder.AddMarkupContent(7, "<p class=\"qz-muted\">Job not found.</p>");
        }
        else
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "qz-row");
            builder.OpenComponent<KeyBadge>(10);
            builder.AddComponentParameter(11, "GroupName", Group);
            builder.AddComponentParameter(12, "ItemName", Name);
            builder.CloseComponent();
            builder.AddMarkupContent(13, "\r\n            ");
            builder.OpenComponent<PauseNote>(14);
            builder.AddComponentParameter(15, "Pause", _groupPause);
            builder.CloseComponent();
            builder.AddMarkupContent(16, "\r\n            ");
            builder.OpenElement(17, "a");
            builder.AddAttribute(18, "class", "qz-details-link");
            builder.AddAttribute(19, "href", GetHistoryPathForJob(Group, Name));
            builder.AddContent(20, "View execution history");
            builder.CloseElement();

            // Pause, Resume, Trigger now and Delete appear only when the dashboard is not
            // read-only.
            if (!IsReadOnly)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "qz-actions");

                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "type", "button");
                builder.AddAttribute(25, "class", "qz-button");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PromptPause));
                builder.AddContent(27, "Pause");
                builder.CloseElement();
                builder.AddMarkupContent(28, "\r\n                    ");

                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "type", "button");
                builder.AddAttribute(31, "class", "qz-button");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResumeAsync));
                builder.AddContent(33, "Resume");
                builder.CloseElement();
                builder.AddMarkupContent(34, "\r\n                    ");

                builder.OpenElement(35, "button");
                builder.AddAttribute(36, "type", "button");
                builder.AddAttribute(37, "class", "qz-button qz-button-primary");
                builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TriggerAsync));
                builder.AddContent(39, "Trigger now");
                builder.CloseElement();
                builder.AddMarkupContent(40, "\r\n                    ");

                builder.OpenElement(41, "button");
                builder.AddAttribute(42, "type", "button");
                builder.AddAttribute(43, "class", "qz-button qz-button-danger");
                builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PromptDelete));
                builder.AddContent(45, "Delete");
                builder.CloseElement();

                builder.CloseElement();
            }

            // Closes the qz-row div opened for the key badge, so the action buttons are nested
            // inside that row.
            builder.CloseElement();

            builder.OpenElement(46, "table");
            builder.AddAttribute(47, "class", "qz-table");
            builder.OpenElement(48, "tbody");

            builder.OpenElement(49, "tr");
            builder.AddMarkupContent(50, "<th>Type</th>");
            builder.OpenElement(51, "td");
            builder.AddContent(52, _job.JobType);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(53, "\r\n                ");

            builder.OpenElement(54, "tr");
            builder.AddMarkupContent(55, "<th>Description</th>");
            builder.OpenElement(56, "td");
            builder.AddContent(57, _job.Description);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n                ");

            builder.OpenElement(59, "tr");
            builder.AddMarkupContent(60, "<th>Durable</th>");
            builder.OpenElement(61, "td");
            builder.AddContent(62, _job.Durable);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(63, "\r\n                ");

            builder.OpenElement(64, "tr");
            builder.AddMarkupContent(65, "<th>Requests Recovery</th>");
            builder.OpenElement(66, "td");
            builder.AddContent(67, _job.RequestsRecovery);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(68, "\r\n                ");

            builder.OpenElement(69, "tr");
            builder.AddMarkupContent(70, "<th>Disallow Concurrent Execution</th>");
            builder.OpenElement(71, "td");
            builder.AddContent(72, _job.ConcurrentExecutionDisallowed);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(73, "\r\n                ");

            builder.OpenElement(74, "tr");
            builder.AddMarkupContent(75, "<th>Persist JobDataAfterExecution</th>");
            builder.OpenElement(76, "td");
            builder.AddContent(77, _job.PersistJobDataAfterExecution);
            builder.CloseElement();
            builder.CloseElement();

            // Closes tbody and then the details table.
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(78, "<h2>JobDataMap</h2>\r\n        ");
            builder.OpenComponent<JobDataMapEditor>(79);
            // Shows the job's own map, which may be null when _job has none; editing is always off
            // here.
            builder.AddComponentParameter(80, "DataMap", JobDataMap);
            builder.AddComponentParameter(81, "ReadOnly", true);
            builder.CloseComponent();

            if (!IsReadOnly)
            {
                builder.AddMarkupContent(82, "<h2>Trigger with JobDataMap overrides</h2>\r\n            ");
                builder.AddMarkupContent(83, "<p class=\"qz-muted\">Provide optional override values that will be merged for this trigger run.</p>\r\n            ");
                builder.OpenComponent<JobDataMapEditor>(84);
                // Bound to the cloned map, so edits stay local until "Trigger with overrides"
                // sends them.
                builder.AddComponentParameter(85, "DataMap", _triggerDataMap);
                builder.AddComponentParameter(86, "ReadOnly", false);
                builder.CloseComponent();
                builder.AddMarkupContent(87, "\r\n            ");

                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "qz-actions qz-group-actions");

                builder.OpenElement(90, "button");
                builder.AddAttribute(91, "type", "button");
                builder.AddAttribute(92, "class", "qz-button qz-button-primary");
                builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TriggerWithDataAsync));
                builder.AddContent(94, "Trigger with overrides");
                builder.CloseElement();
                builder.AddMarkupContent(95, "\r\n                ");

                builder.OpenElement(96, "button");
                builder.AddAttribute(97, "type", "button");
                builder.AddAttribute(98, "class", "qz-button");
                builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetTriggerDataMapAsync));
                builder.AddContent(100, "Reset");
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.AddMarkupContent(101, "<h2>Associated triggers</h2>");
            if (_triggers.Count == 0)
            {
                builder.AddMarkupContent(102, "<p class=\"qz-muted\">No associated triggers.</p>");
            }
            else
            {
                builder.OpenElement(103, "table");
                builder.AddAttribute(104, "class", "qz-table");
                builder.AddMarkupContent(105, "<thead><tr><th>Trigger</th>\r\n                        <th>Type</th>\r\n                        <th>Schedule</th>\r\n                        <th>State</th></tr></thead>\r\n                ");
                builder.OpenElement(106, "tbody");

                // The sequence numbers repeat on each pass of the loop; rows are matched by
                // position because no key is set.
                foreach (var trigger in _triggers)
                {
                    var triggerGroup = trigger.Group;
                    var triggerName = trigger.Name;
                    // Null type and schedule become empty strings so the cells below can show a
                    // dash instead of nothing.
                    var triggerType = trigger.TriggerType ?? string.Empty;
                    var schedule = trigger.ScheduleSummary ?? string.Empty;
                    // A trigger with no state is shown as "Unknown" rather than an empty
                    // indicator.
                    var state = trigger.State?.ToString() ?? "Unknown";

                    builder.OpenElement(107, "tr");

                    builder.OpenElement(108, "td");
                    builder.OpenElement(109, "a");
                    builder.AddAttribute(110, "href", GetTriggerPath(triggerGroup, triggerName));
                    builder.OpenComponent<KeyBadge>(111);
                    builder.AddComponentParameter(112, "GroupName", triggerGroup);
                    builder.AddComponentParameter(113, "ItemName", triggerName);
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(114, "\r\n                            ");

                    builder.OpenElement(115, "td");
                    builder.AddContent(116, string.IsNullOrEmpty(triggerType) ? "—" : triggerType);
                    builder.CloseElement();
                    builder.AddMarkupContent(117, "\r\n                            ");

                    builder.OpenElement(118, "td");
                    builder.AddContent(119, string.IsNullOrEmpty(schedule) ? "—" : schedule);
                    builder.CloseElement();
                    builder.AddMarkupContent(120, "\r\n                            ");

                    builder.OpenElement(121, "td");
                    builder.OpenComponent<StateIndicator>(122);
                    builder.AddComponentParameter(123, "State", state);
                    builder.CloseComponent();
                    builder.AddMarkupContent(124, "\r\n                                ");
                    builder.OpenComponent<PauseNote>(125);
                    builder.AddComponentParameter(126, "Pause", trigger.Pause);
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.AddMarkupContent(127, "\r\n\r\n");

        builder.OpenComponent<ConfirmDialog>(128);
        builder.AddComponentParameter(129, "IsOpen", _showDeleteConfirm);
        builder.AddComponentParameter(130, "Title", "Delete job");
        // The message is built on every render, even while the dialog is closed.
        builder.AddComponentParameter(131, "Message", $"Delete {DisplayValueHelper.FormatKey(Group, Name)}? This cannot be undone.");
        builder.AddComponentParameter(132, "OnConfirm", EventCallback.Factory.Create(this, DeleteAsync));
        builder.AddComponentParameter(133, "OnCancel", EventCallback.Factory.Create(this, CancelDeleteAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(134, "\r\n\r\n");

        builder.OpenComponent<PauseDialog>(135);
        builder.AddComponentParameter(136, "IsOpen", _showPausePrompt);
        builder.AddComponentParameter(137, "Title", "Pause job");
        builder.AddComponentParameter(138, "Message", $"Pause every trigger of {DisplayValueHelper.FormatKey(Group, Name)}?");
        // PauseDialog supplies the reason string that PauseAsync turns into the logged pause
        // details.
        builder.AddComponentParameter(139, "OnConfirm", EventCallback.Factory.Create<string>(this, PauseAsync));
        builder.AddComponentParameter(140, "OnCancel", EventCallback.Factory.Create(this, CancelPauseAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Subscribes before the first load, so a scheduler change raised during that load still
    /// triggers a refresh.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Scheduler.OnSchedulerChanged += OnSchedulerChanged;
        await LoadDataAsync();
    }

    /// <summary>
    /// Blazor calls this after OnInitializedAsync on first render and again when the route values
    /// change, so the data loads twice on first render. Later loads pick up a different job when
    /// navigation reuses this instance.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await LoadDataAsync();
    }

    /// <summary>
    /// This is async void because it is an event handler. LoadDataAsync catches its own exceptions
    /// into _error, so nothing escapes here from that call. InvokeAsync moves the load and the
    /// re-render onto the renderer's context, since the event can fire from elsewhere.
    /// </summary>
    private async void OnSchedulerChanged(object? sender, EventArgs e)
    {
        await InvokeAsync(async () =>
        {
            await LoadDataAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// Clears the old state first, so a failed or skipped load never leaves another job's data on
    /// screen. Every failure ends up as a message in _error, and the finally block always clears
    /// the loading flag.
    /// </summary>
    private async Task LoadDataAsync()
    {
        _isLoading = true;
        _error = null;
        try
        {
            _job = null;
            _groupPause = null;
            _triggers.Clear();
            var schedulerName = Scheduler.ActiveSchedulerName;

            // With no active scheduler the method ends with _job still null, and the page shows
            // "Job not found." instead of an error.
            if (string.IsNullOrWhiteSpace(schedulerName))
            {
                return;
            }

            // The calls run one after another. If the triggers call throws, _job is already set
            // but _error wins in BuildRenderTree, so the error alert is shown.
            _job = await Api.GetJobDetail(schedulerName, JobKey);
            // Re-cloned on every load, so override values typed into the editor are lost after any
            // reload. That includes the reload after each mutating action and after a scheduler
            // change.
            _triggerDataMap = CloneJobDataMap(JobDataMap);
            _triggers.AddRange(await Api.GetTriggersOfJob(schedulerName, JobKey));
            _groupPause = await Api.GetJobGroupPause(schedulerName, Group);

        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _isLoading = false;
        }
    }

    private string GetTriggerPath(string group, string name)
    {
        // Each key part is escaped on its own, so a group such as "a/b" becomes "a%2Fb" and stays
        // a single path segment.
        return DashboardLink.To(Options.Value, $"triggers/{Uri.EscapeDataString(group)}/{Uri.EscapeDataString(name)}");
    }

    // Deep-link to the scheduler-wide history tab
    // pre-filtered on this job.
    private string GetHistoryPathForJob(string group, string name)
    {
        // The formatted key is escaped as a whole, so any separator it holds is encoded in the
        // query value.
        var encoded = Uri.EscapeDataString(DisplayValueHelper.FormatKey(group, name));
        return DashboardLink.To(Options.Value, $"history?job={encoded}");
    }

    /// <summary>
    /// Only opens the dialog; nothing is paused until PauseDialog confirms.
    /// </summary>
    private void PromptPause() => _showPausePrompt = true;

    // Requesting reason before pausing. Cancelling closes
    // the prompt without touching the job; confirming pauses every trigger with
    // the supplied reason.
    private Task CancelPauseAsync()
    {
        _showPausePrompt = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Closes the prompt before the call runs, so the dialog is gone while the request is in
    /// flight. PauseJobWith reports whether anything was paused, so the conditional overload with a
    /// no-op message is used.
    /// </summary>
    private Task PauseAsync(string reason)
    {
        _showPausePrompt = false;
        var details = ActionLog.PauseDetailsFor(reason);
        return ExecuteMutatingActionAsync(
            () => Api.PauseJobWith(Scheduler.ActiveSchedulerName, JobKey, details),
            $"Paused job {DisplayValueHelper.FormatKey(Group, Name)}.",
            $"Job {DisplayValueHelper.FormatKey(Group, Name)} was not paused - it no longer exists.",
            "PauseJob",
            DisplayValueHelper.FormatKey(Group, Name));
    }

    private Task ResumeAsync()
    {
        return ExecuteMutatingActionAsync(
            () => Api.ResumeJob(Scheduler.ActiveSchedulerName, JobKey),
            $"Resumed job {DisplayValueHelper.FormatKey(Group, Name)}.",
            $"Job {DisplayValueHelper.FormatKey(Group, Name)} was not resumed - it no longer exists.",
            "ResumeJob",
            DisplayValueHelper.FormatKey(Group, Name));
    }

    /// <summary>
    /// TriggerJob returns no applied flag, so the overload without a no-op message is used. The
    /// null data map sends no overrides.
    /// </summary>
    private Task TriggerAsync()
    {
        return ExecuteMutatingActionAsync(
            () => Api.TriggerJob(Scheduler.ActiveSchedulerName, JobKey, null),
            $"Triggered job {DisplayValueHelper.FormatKey(Group, Name)}.",
            "TriggerJob",
            DisplayValueHelper.FormatKey(Group, Name));
    }

    /// <summary>
    /// Sends the edited clone; after success the reload replaces it with a fresh copy of the job's
    /// map.
    /// </summary>
    private Task TriggerWithDataAsync()
    {
        return ExecuteMutatingActionAsync(
            () => Api.TriggerJob(Scheduler.ActiveSchedulerName, JobKey, _triggerDataMap),
            $"Triggered job {DisplayValueHelper.FormatKey(Group, Name)} with overrides.",
            "TriggerJobWithData",
            DisplayValueHelper.FormatKey(Group, Name));
    }

    /// <summary>
    /// Discards local edits by cloning the job's current map again; a null map gives an empty one.
    /// </summary>
    private Task ResetTriggerDataMapAsync()
    {
        _triggerDataMap = CloneJobDataMap(JobDataMap);
        return Task.CompletedTask;
    }

    private void PromptDelete() => _showDeleteConfirm = true;

    /// <summary>
    /// The confirm dialog stays open while the delete runs and closes only after the result is
    /// known. The page leaves for the job list only when the delete reports it was applied; a
    /// failure or no-op keeps the user here with reloaded data.
    /// </summary>
    private async Task DeleteAsync()
    {
        var deleted = await ExecuteMutatingActionAsync(
            () => Api.DeleteJob(Scheduler.ActiveSchedulerName, JobKey),
            $"Deleted job {DisplayValueHelper.FormatKey(Group, Name)}.",
            $"Job {DisplayValueHelper.FormatKey(Group, Name)} was not deleted - it no longer exists.",
            "DeleteJob",
            DisplayValueHelper.FormatKey(Group, Name));

        _showDeleteConfirm = false;
        if (deleted)
        {
            // The target path is built through DashboardLink with the configured options, like the
            // other links on this page.
            Navigation.NavigateTo(DashboardLink.To(Options.Value, "jobs"));
        }
    }

    private Task CancelDeleteAsync()
    {
        _showDeleteConfirm = false;
        return Task.CompletedTask;
    }

    // Unconditional mutation in the job header refreshes
    // data without navigating away.
    private async Task<bool> ExecuteMutatingActionAsync(Func<ValueTask> operation, string successMessage, string actionName, string target)
    {
        // The scheduler name is read once for the guard and the log entry. The operation delegates
        // read ActiveSchedulerName again when they run.
        var schedulerName = Scheduler.ActiveSchedulerName;
        // Returns false without calling the API or logging when the dashboard is read-only or no
        // scheduler is active, even if a button somehow fired.
        if (IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return false;
        }

        try
        {
            await operation();
            ActionLog.Record(schedulerName, actionName, target, succeeded: true, detail: null, nodeLocal: false);
            Toasts.Success(successMessage);
            // LoadDataAsync clears _error, so a success after an earlier failure removes the stale
            // alert.
            await LoadDataAsync();
            return true;
        }
        catch (Exception ex)
        {
            // No reload runs on failure, so the set error makes the next render show the error
            // alert in place of the detail view.
            _error = ex.Message;
            ActionLog.Record(schedulerName, actionName, target, succeeded: false, detail: ex.Message, nodeLocal: false);
            Toasts.Error(ex.Message);
            return false;
        }
    }

    // Conditional mutation that refreshes the header on
    // success and shows an informational toast for the no-op outcome.
    private async Task<bool> ExecuteMutatingActionAsync(Func<ValueTask<bool>> operation, string successMessage, string noOpMessage, string actionName, string target)
    {
        var schedulerName = Scheduler.ActiveSchedulerName;
        if (IsReadOnly || string.IsNullOrWhiteSpace(schedulerName))
        {
            return false;
        }

        try
        {
            // The operation's result decides everything that follows: the log entry's success
            // flag, which toast appears and the value returned to the caller.
            var applied = await operation();
            // A no-op is logged as not succeeded with no detail, which sets it apart from an
            // exception, whose message goes into the detail.
            ActionLog.Record(schedulerName, actionName, target, applied, detail: null, nodeLocal: false);
            if (applied)
            {
                Toasts.Success(successMessage);
            }
            else
            {
                Toasts.Info(noOpMessage);
            }

            // Reloads after both outcomes, so a job that no longer exists shows the page's
            // not-found or error state.
            await LoadDataAsync();
            return applied;
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            ActionLog.Record(schedulerName, actionName, target, succeeded: false, detail: ex.Message, nodeLocal: false);
            Toasts.Error(ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Builds a new map with each key and value of the source, so editor changes to the copy do not
    /// reach the job's own map. A null source gives an empty map.
    /// </summary>
    private static JobDataMap CloneJobDataMap(JobDataMap? source)
    {
        var clone = new JobDataMap();
        if (source is null)
        {
            return clone;
        }

        foreach (var (key, value) in source)
        {
            clone[key] = value;
        }
        // Clears the dirty flag set by the assignments above, so the copy starts out unmodified.
        clone.ClearDirtyFlag();
        return clone;
    }

    /// <summary>
    /// Unsubscribing stops SchedulerState from calling OnSchedulerChanged, and through it
    /// LoadDataAsync and StateHasChanged, on a page that is gone.
    /// </summary>
    public void Dispose()
    {
        Scheduler.OnSchedulerChanged -= OnSchedulerChanged;
    }
}
