namespace Quartz.Dashboard.Services;

/// <summary>
/// Decides which schedulers a user may see. Built without a rule, it allows every scheduler; a host
/// that registers one built with a rule before calling AddQuartzDashboard() restricts the list.
/// </summary>
public class SchedulerAuthorization
{
    private readonly Func<string, ValueTask<bool>>? _isAuthorized;

    public SchedulerAuthorization()
    {
    }

    public SchedulerAuthorization(Func<string, ValueTask<bool>> isAuthorized)
    {
        _isAuthorized = isAuthorized;
    }

    public async ValueTask<bool> IsAuthorized(string schedulerName)
        => _isAuthorized is null || await _isAuthorized(schedulerName);

    /// <summary>
    /// The schedulers of the list that are allowed, in list order.
    /// </summary>
    public async ValueTask<List<SchedulerHeaderDto>> Filter(IEnumerable<SchedulerHeaderDto> schedulers)
    {
        var allowed = new List<SchedulerHeaderDto>();
        foreach (var scheduler in schedulers)
        {
            if (await IsAuthorized(scheduler.SchedulerName))
            {
                allowed.Add(scheduler);
            }
        }

        return allowed;
    }
}
