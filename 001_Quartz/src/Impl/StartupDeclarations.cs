namespace Quartz.Impl;

/// <summary>
/// Whether a trigger is among the set this process declared at startup.
/// </summary>
internal static class StartupDeclarations
{
    /// <summary>
    /// Whether the given trigger is among the set this process declared at startup.
    /// </summary>
    /// <param name="scheduler">The scheduler to ask.</param>
    /// <param name="triggerKey">The trigger to ask about.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The answer, or null for a scheduler that does not implement <see cref="IStartupDeclarationsScheduler"/>.</returns>
    public static ValueTask<bool?> IsDeclaredAtStartup(
        IScheduler scheduler,
        TriggerKey triggerKey,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(scheduler);
        ArgumentNullException.ThrowIfNull(triggerKey);

        // Null means the scheduler cannot answer. It is kept apart from false, which means the
        // scheduler answered that the trigger was not declared at startup.
        return scheduler is IStartupDeclarationsScheduler capable
            ? capable.IsDeclaredAtStartup(triggerKey, cancellationToken)
            : new ValueTask<bool?>(default(bool?));
    }
}
