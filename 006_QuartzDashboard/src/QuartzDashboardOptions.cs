namespace Quartz.Dashboard;

/// <summary>
/// Settings of the dashboard, read by the pages through <c>IOptions&lt;QuartzDashboardOptions&gt;</c>.
/// </summary>
public class QuartzDashboardOptions
{
    /// <summary>
    /// Hides every action that changes a scheduler, and the pages refuse such actions.
    /// </summary>
    public bool ReadOnly { get; set; }

    /// <summary>
    /// How far back the home page counts misfires.
    /// </summary>
    public TimeSpan HistoryRetention { get; set; } = TimeSpan.FromHours(24);
}
