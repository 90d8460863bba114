namespace Quartz.Dashboard.Services;

/// <summary>
/// One action taken from the dashboard. Detail holds the error of a failed action or a note on a
/// successful one.
/// </summary>
public sealed record DashboardActionLogEntry(
    DateTimeOffset Timestamp,
    string? SchedulerName,
    string Action,
    string Target,
    bool Succeeded,
    string? Detail,
    bool NodeLocal);

/// <summary>
/// The actions taken from the dashboard in this process, across all circuits. Keeps the newest
/// <see cref="Capacity"/> entries.
/// </summary>
public class DashboardActionLog
{
    public const int Capacity = 1000;

    /// <summary>
    /// Name the dashboard's pauses are stored under as their requester.
    /// </summary>
    private const string Requester = "dashboard";

    private readonly LinkedList<DashboardActionLogEntry> _entries = new();

    /// <summary>
    /// The pause details for a reason typed in a pause dialog; a blank reason gives none.
    /// </summary>
    public PauseDetails PauseDetailsFor(string? reason)
        => new(string.IsNullOrWhiteSpace(reason) ? null : reason.Trim(), Requester);

    public void Record(string schedulerName, string action, string target, bool succeeded, string? detail = null, bool nodeLocal = false)
    {
        var entry = new DashboardActionLogEntry(DateTimeOffset.UtcNow, schedulerName, action, target, succeeded, detail, nodeLocal);
        lock (_entries)
        {
            _entries.AddFirst(entry);
            if (_entries.Count > Capacity)
            {
                _entries.RemoveLast();
            }
        }
    }

    /// <summary>
    /// The newest entries first, at most <paramref name="count"/>.
    /// </summary>
    public IEnumerable<DashboardActionLogEntry> GetLatest(int count)
    {
        lock (_entries)
        {
            return _entries.Take(count).ToList();
        }
    }
}
