using Quartz.Dashboard.Services;

namespace Quartz.Dashboard.Components.Pages;

/// <summary>
/// Loading the page of triggers the applied filters and the current page ask for.
/// </summary>
public partial class Triggers
{
    private async Task LoadDataAsync()
    {
        _isLoading = true;
        _error = null;

        try
        {
            _triggers.Clear();
            _totalTriggers = 0;

            string? schedulerName = Scheduler.ActiveSchedulerName;
            if (string.IsNullOrWhiteSpace(schedulerName))
            {
                // With no active scheduler the page shows as empty rather than as an error.
                return;
            }

            await LoadCalendarNamesAsync(schedulerName);

            PagedResult<TriggerHeaderDto> page;
            try
            {
                page = await Api.QueryTriggers(schedulerName, PageQuery(_currentPage));
            }
            catch (NotSupportedException ex) when (_applied.NextFireBefore is not null)
            {
                // A scheduler that cannot filter by next fire time says why; the filter is dropped
                // and its input disabled with the reason.
                _beforeUnavailable = ex.Message;
                _applied = _applied with { NextFireBefore = null };
                page = await Api.QueryTriggers(schedulerName, PageQuery(_currentPage));
            }

            // Without a total only this page is counted, so paging cannot reach past it. A page
            // past the end, after a filter or an unschedule shrank the listing, falls back to the
            // last page.
            int total = page.TotalCount ?? page.Items.Count;
            int lastPage = Math.Max(1, (int)Math.Ceiling(total / (double)_pageSize));
            if (_currentPage > lastPage)
            {
                _currentPage = lastPage;
                page = await Api.QueryTriggers(schedulerName, PageQuery(_currentPage));
                total = page.TotalCount ?? page.Items.Count;
            }

            _triggers.AddRange(page.Items);
            _totalTriggers = total;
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
}
