/*
 * Turns a trigger's editable details into text fields and back. From reads the trigger twice: one
 * result is kept as the untouched original, the other is the form the editor binds to. Build trims
 * and parses every field and compares it with that original. It gathers all errors at once instead
 * of stopping at the first, writes one readable line per change, and fills a TriggerDetailsUpdate
 * with only the changed fields. The misfire choices depend on whether the trigger is a cron
 * trigger, a simple trigger or another kind.
 */
using System.Globalization;

namespace Quartz.Dashboard.Services;

/// <summary>
/// A misfire instruction as the editor offers it: its code and what it does.
/// </summary>
public sealed record MisfireOption(string Code, string Name);

/// <summary>
/// What the details form made of its fields: the problems with them, the changes it found, and the
/// update to send, which is null when there are problems or no changes.
/// </summary>
public sealed record TriggerDetailsEdit(List<string> Errors, IReadOnlyList<string> Changes, TriggerDetailsUpdate? Update);

/// <summary>
/// The editable details of a trigger as the editor's text fields hold them.
/// </summary>
public sealed class TriggerDetailsForm
{
    /// <summary>
    /// Codes 0 and -1 are shared by both lists; the cron and simple lists add their own codes from
    /// 1 up.
    /// </summary>
    private static readonly MisfireOption[] AnyTriggerOptions = [new("0", "Smart policy"), new("-1", "Ignore misfires")];

    private static readonly IReadOnlyList<MisfireOption> CronOptions =
        [.. AnyTriggerOptions, new("1", "Fire once now"), new("2", "Do nothing")];

    private static readonly IReadOnlyList<MisfireOption> SimpleOptions =
    [
        .. AnyTriggerOptions,
        new("1", "Fire now"),
        new("2", "Reschedule now, repeat count as it was"),
        new("3", "Reschedule now, remaining repeat count"),
        new("4", "Reschedule at the next time, remaining repeat count"),
        new("5", "Reschedule at the next time, repeat count as it was")
    ];

    /// <summary>
    /// The snapshot that Build compares against; it is null only on the snapshot itself.
    /// </summary>
    private readonly TriggerDetailsForm? _original;

    private TriggerDetailsForm(TriggerDetailsForm? original)
    {
        _original = original;
    }

    public string Description { get; set; } = string.Empty;
    public string Priority { get; set; } = string.Empty;
    public string CalendarName { get; set; } = string.Empty;
    public string MisfireInstruction { get; set; } = string.Empty;
    public string ExecutionGroup { get; set; } = string.Empty;
    /// <summary>Stored text of the policy; blank for none.</summary>
    public string RetryPolicy { get; set; } = string.Empty;
    /// <summary>"none", "auto" or "node".</summary>
    public string PreferredNodeMode { get; set; } = "none";
    public string PreferredNodeName { get; set; } = string.Empty;
    public string OverlapPolicy { get; set; } = string.Empty;

    /// <summary>
    /// The instructions the trigger's kind knows; empty when it names none, and any number is taken.
    /// </summary>
    public IReadOnlyList<MisfireOption> MisfireOptions { get; private init; } = [];

    /// <summary>
    /// Why the overlap policy cannot be changed; null when it can.
    /// </summary>
    public string? OverlapPolicyUnavailable { get; private init; }

    public JobDataMap JobDataMap { get; private init; } = new();

    public static TriggerDetailsForm From(ITrigger trigger)
    {
        // A local function, so the same field mapping builds both the snapshot (with original
        // null) and the editable form.
        TriggerDetailsForm Read(TriggerDetailsForm? original) => new(original)
        {
            Description = trigger.Description ?? string.Empty,
            Priority = trigger.Priority.ToString(CultureInfo.InvariantCulture),
            CalendarName = trigger.CalendarName ?? string.Empty,
            MisfireInstruction = trigger.MisfireInstruction.ToString(CultureInfo.InvariantCulture),
            ExecutionGroup = trigger.ExecutionGroup ?? string.Empty,
            RetryPolicy = trigger.RetryPolicy?.ToStoredString() ?? string.Empty,
            PreferredNodeMode = trigger.PreferredNode.IsNone ? "none" : trigger.PreferredNode.IsAutomatic ? "auto" : "node",
            PreferredNodeName = trigger.PreferredNode.IsAutomatic ? string.Empty : trigger.PreferredNode.Node ?? string.Empty,
            OverlapPolicy = trigger.OverlapPolicy.ToString(),
            MisfireOptions = OptionsFor(trigger),
            OverlapPolicyUnavailable = trigger.Continuation.Parent is null
                ? null
                : "A trigger that continues after another fires when that one is done, so it has no overlap to govern.",
            JobDataMap = new JobDataMap(trigger.JobDataMap)
        };

        // Read(null) gives the snapshot, and the outer Read gives the form that points to it.
        // Because they are separate objects, editing the form's fields leaves the snapshot's
        // values as they were read.
        return Read(Read(null));
    }

    /// <summary>
    /// The name of the trigger's misfire instruction, or its code when its kind names none; "" for no
    /// trigger.
    /// </summary>
    public static string MisfireNameOf(ITrigger? trigger)
    {
        if (trigger is null)
        {
            return string.Empty;
        }
        var code = trigger.MisfireInstruction.ToString(CultureInfo.InvariantCulture);
        // For example, a cron trigger with code 2 gives "Do nothing", while a trigger of another
        // kind with code 2 gives "2".
        return OptionsFor(trigger).FirstOrDefault(option => option.Code == code)?.Name ?? code;
    }

    /// <summary>
    /// Checks every field, and compares each with the trigger the form was made from.
    /// </summary>
    public TriggerDetailsEdit Build()
    {
        // A form without a snapshot is its own original, so Build finds no changes on it.
        var original = _original ?? this;
        var errors = new List<string>();
        var changes = new List<string>();
        var update = new TriggerDetailsUpdate();

        var description = Description.Trim();
        if (description != original.Description)
        {
            update = update with { Description = description };
            changes.Add(Change("description", original.Description, description));
        }

        // Priority is compared after a parse-and-format round trip. So " 05 " becomes 5 and
        // matches a stored "5" without counting as a change.
        if (!int.TryParse(Priority.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var priority))
        {
            errors.Add($"Priority: '{Priority.Trim()}' is not a whole number.");
        }
        else if (priority.ToString(CultureInfo.InvariantCulture) != original.Priority)
        {
            update = update with { Priority = priority };
            changes.Add(Change("priority", original.Priority, priority.ToString(CultureInfo.InvariantCulture)));
        }

        var calendarName = CalendarName.Trim();
        if (calendarName != original.CalendarName)
        {
            update = update with { CalendarName = calendarName };
            changes.Add(Change("calendar", original.CalendarName, calendarName));
        }

        var misfireText = MisfireInstruction.Trim();
        if (!int.TryParse(misfireText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var misfire))
        {
            errors.Add($"Misfire instruction: '{misfireText}' is not a whole number.");
        }
        else if (MisfireOptions.Count > 0 && MisfireOptions.All(option => option.Code != misfireText))
        {
            // Reached only when the kind has options; an empty list lets any whole number pass.
            errors.Add($"Misfire instruction: {misfireText} is not one this kind of trigger knows.");
        }
        else if (misfireText != original.MisfireInstruction)
        {
            update = update with { MisfireInstruction = misfire };
            // Both sides are shown by name where the list has one, for example "misfire
            // instruction Smart policy → Do nothing".
            changes.Add(Change("misfire instruction", NameOf(original.MisfireInstruction), NameOf(misfireText)));
        }

        var executionGroup = ExecutionGroup.Trim();
        if (executionGroup != original.ExecutionGroup)
        {
            update = update with { ExecutionGroup = executionGroup };
            changes.Add(Change("execution group", original.ExecutionGroup, executionGroup));
        }

        var retryText = RetryPolicy.Trim();
        Quartz.RetryPolicy? retryPolicy = null;
        // A blank field means no policy and skips parsing, so retryPolicy stays null and compares
        // as "". Any other text is parsed, and the policy is compared by its stored form, not by
        // the typed text.
        if (retryText.Length > 0 && !Quartz.RetryPolicy.TryParse(retryText, out retryPolicy, out var retryError))
        {
            errors.Add($"Retry policy: {retryError}");
        }
        else if ((retryPolicy?.ToStoredString() ?? string.Empty) != original.RetryPolicy)
        {
            var stored = retryPolicy?.ToStoredString() ?? string.Empty;
            update = update with { RetryPolicy = stored };
            changes.Add(Change("retry policy", original.RetryPolicy, stored));
        }

        var nodeName = PreferredNodeName.Trim();
        // "node" with a blank name, or any unknown mode, gives null, which is reported below as an
        // error.
        PreferredNode? preferredNode = PreferredNodeMode switch
        {
            "none" => Quartz.PreferredNode.None,
            "auto" => Quartz.PreferredNode.Automatic,
            "node" when nodeName.Length > 0 => Quartz.PreferredNode.Named(nodeName),
            _ => null
        };
        if (preferredNode is null)
        {
            errors.Add(PreferredNodeMode == "node"
                ? "Preferred node: name the node, or choose another option."
                : $"Preferred node: '{PreferredNodeMode}' is not a choice.");
        }
        else if (NodeText(PreferredNodeMode, nodeName) != NodeText(original.PreferredNodeMode, original.PreferredNodeName))
        {
            // The comparison goes through NodeText. So switching between "none" and "auto" counts
            // as a change, but a node name left in the field under "none" or "auto" does not.
            update = update with { PreferredNode = preferredNode };
            changes.Add(Change("preferred node", NodeText(original.PreferredNodeMode, original.PreferredNodeName), NodeText(PreferredNodeMode, nodeName)));
        }

        // Skipped entirely when the trigger continues after another, so an edited value there is
        // neither checked nor sent.
        if (OverlapPolicyUnavailable is null && OverlapPolicy != original.OverlapPolicy)
        {
            // Enum.TryParse also accepts numeric text such as "42", so IsDefined is needed to
            // reject numbers that name no member. Names must match case exactly.
            if (!Enum.TryParse<OverlapPolicy>(OverlapPolicy, ignoreCase: false, out var overlapPolicy) || !Enum.IsDefined(overlapPolicy))
            {
                errors.Add($"Overlap policy: '{OverlapPolicy}' is not a policy.");
            }
            else
            {
                update = update with { OverlapPolicy = overlapPolicy };
                changes.Add(Change("overlap policy", original.OverlapPolicy, OverlapPolicy));
            }
        }

        // For example, {a=1,b=2} against {a=1,b=3} differs on b, and {a=1} against {a=1,b=2}
        // differs on count. Values are compared with object.Equals.
        if (!SameEntries(JobDataMap, original.JobDataMap))
        {
            update = update with { JobDataMap = new JobDataMap(JobDataMap) };
            changes.Add("job data");
        }

        // The update is null when any field failed or nothing changed, so a caller gets something
        // to send only for an error-free, non-empty edit.
        return new TriggerDetailsEdit(errors, changes, errors.Count == 0 && changes.Count > 0 ? update : null);
    }

    private static IReadOnlyList<MisfireOption> OptionsFor(ITrigger trigger) => trigger switch
    {
        ICronTrigger => CronOptions,
        ISimpleTrigger => SimpleOptions,
        _ => []
    };

    private string NameOf(string code) => MisfireOptions.FirstOrDefault(option => option.Code == code)?.Name ?? code;

    /// <summary>
    /// Folds mode and name into one comparable text: "none" gives "", "auto" gives "auto", and
    /// "node" gives the name.
    /// </summary>
    private static string NodeText(string mode, string name) => mode switch
    {
        "none" => string.Empty,
        "auto" => "auto",
        _ => name
    };

    private static string Change(string field, string from, string to)
        => $"{field} {Shown(from)} → {Shown(to)}";

    /// <summary>
    /// Empty values show as "(none)", as in "calendar (none) → Holidays".
    /// </summary>
    private static string Shown(string value) => value.Length == 0 ? "(none)" : value;

    private static bool SameEntries(JobDataMap left, JobDataMap right)
        => left.Count == right.Count
           && left.All(entry => right.TryGetValue(entry.Key, out var value) && Equals(entry.Value, value));
}
