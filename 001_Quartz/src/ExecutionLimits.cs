namespace Quartz;

/// <summary>
/// Whether a limit bounds what one node runs or what the whole cluster runs.
/// </summary>
public enum ExecutionLimitScope
{
    Node,
    Cluster
}

/// <summary>
/// The rules that map firings onto the keys of execution-group limits. A limit is keyed by a group name,
/// by a prefix rule ("etl*": every group starting with "etl"), by "*" (every group with no limit of its own)
/// or by "_" (firings with no execution group).
/// </summary>
public static class ExecutionLimits
{
    /// <summary>
    /// The group a firing counts against: its execution group; when that is unset, its trigger's group if
    /// <paramref name="usesTriggerGroupWhenUnset"/>, else "" (no execution group). Never null.
    /// </summary>
    public static string ResolveGroupKey(string? executionGroup, string triggerGroup, bool usesTriggerGroupWhenUnset)
        => executionGroup ?? (usesTriggerGroupWhenUnset ? triggerGroup : string.Empty);

    /// <summary>
    /// Whether <paramref name="key"/> is a prefix rule, a prefix followed by "*" ("" otherwise); "*" alone is the
    /// catch-all.
    /// </summary>
    public static bool TryReadPrefixKey(string key, out string prefix)
    {
        var isPrefix = key.Length > 1 && key.EndsWith('*');
        prefix = isPrefix ? key[..^1] : string.Empty;
        return isPrefix;
    }
}
