namespace Quartz;

/// <summary>
/// One page of a listing. TotalCount is null when the source does not count the whole listing.
/// </summary>
public sealed record PagedResult<T>(IReadOnlyList<T> Items, bool HasMore, int? TotalCount)
{
    /// <summary>
    /// The page of <paramref name="items"/> that skips <paramref name="skip"/> and takes <paramref name="take"/>;
    /// take 0 gives the total only.
    /// </summary>
    public static PagedResult<T> Of(IReadOnlyList<T> items, int skip, int take)
    {
        skip = Math.Max(0, skip);
        var page = items.Skip(skip).Take(Math.Max(0, take)).ToList();
        return new PagedResult<T>(page, take > 0 && skip + page.Count < items.Count, items.Count);
    }
}
