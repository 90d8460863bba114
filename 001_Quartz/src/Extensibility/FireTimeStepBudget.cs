namespace Quartz.Extensibility;

/// <summary>
/// Bounds the calendar traversal a single fire-time computation may do.
/// </summary>
internal sealed class FireTimeStepBudget
{
    private long remaining;

    public FireTimeStepBudget(long steps)
    {
        remaining = steps;
    }

    /// <summary>
    /// True once a take was refused for want of budget.
    /// </summary>
    public bool IsSpent { get; private set; }

    /// <summary>
    /// Charges one step. Once the budget is spent every further take is
    /// refused.
    /// </summary>
    public bool TryTake()
    {
        // A budget of 3 allows three takes and refuses the fourth; zero or negative refuses the
        // first. IsSpent is never reset.
        if (remaining <= 0)
        {
            IsSpent = true;
            return false;
        }

        remaining--;
        return true;
    }
}
