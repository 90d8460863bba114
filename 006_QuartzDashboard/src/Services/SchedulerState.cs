using System.Globalization;

namespace Quartz.Dashboard.Services;

/// <summary>
/// The scheduler a circuit works on, shared by every page of that circuit. Setting another
/// <see cref="ActiveSchedulerName"/> raises <see cref="OnSchedulerChanged"/>.
/// </summary>
public partial class SchedulerState
{
    private string? _activeSchedulerName;

    /// <summary>
    /// Raised when the active scheduler changes.
    /// </summary>
    public event EventHandler? OnSchedulerChanged;

    public string? ActiveSchedulerName
    {
        get => _activeSchedulerName;
        set
        {
            if (string.Equals(_activeSchedulerName, value, StringComparison.Ordinal))
            {
                return;
            }

            _activeSchedulerName = value;
            OnSchedulerChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Schedulers this circuit may choose from.
    /// </summary>
    public IReadOnlyList<SchedulerHeaderDto> AvailableSchedulers { get; set; } = [];

    /// <summary>
    /// The first created scheduler of the list, or null when there is none.
    /// </summary>
    public string? DefaultSchedulerName => AvailableSchedulers.FirstOrDefault(scheduler => scheduler.IsCreated)?.SchedulerName;

    /// <summary>
    /// Time zone the pages show times in.
    /// </summary>
    public string SelectedTimeZoneId { get; set; } = TimeZoneInfo.Utc.Id;

    /// <summary>
    /// Tells the pages that the active scheduler changed state, so they load again.
    /// </summary>
    public void NotifyChanged() => OnSchedulerChanged?.Invoke(this, EventArgs.Empty);

    public SchedulerHeaderDto? Find(string? schedulerName)
        => AvailableSchedulers.FirstOrDefault(scheduler => string.Equals(scheduler.SchedulerName, schedulerName, StringComparison.Ordinal));

    /// <summary>
    /// Formats a time in the selected zone; null gives "".
    /// </summary>
    public string FormatInSelectedTimeZone(DateTimeOffset? value, string format)
    {
        if (value is not { } time)
        {
            return string.Empty;
        }

        var zone = TimeZoneInfo.FindSystemTimeZoneById(SelectedTimeZoneId);
        return TimeZoneInfo.ConvertTime(time, zone).ToString(format, CultureInfo.InvariantCulture);
    }
}
