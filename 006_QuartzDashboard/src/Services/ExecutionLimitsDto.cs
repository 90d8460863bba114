namespace Quartz.Dashboard.Services;

/// <summary>
/// A scheduler's execution-group limits, keyed as <see cref="ExecutionLimits"/> reads them.
/// </summary>
/// <param name="UsesTriggerGroupWhenUnset">A firing with no execution group counts against its trigger's group.</param>
/// <param name="CanReport">False when the scheduler cannot tell its limits.</param>
public sealed record ExecutionLimitsDto(
    IReadOnlyDictionary<string, DashboardExecutionLimit> Limits,
    bool UsesTriggerGroupWhenUnset,
    bool CanReport);

/// <summary>
/// How many firings of a group may run at once (null: no limit, 0: none), on a node or across the cluster.
/// </summary>
public readonly record struct DashboardExecutionLimit(int? MaxConcurrent, ExecutionLimitScope Scope);
