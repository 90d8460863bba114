namespace Quartz;

/// <summary>
/// One page of a listing. TotalCount is null when the source does not count the whole listing.
/// </summary>
public sealed record PagedResult<T>(IReadOnlyList<T> Items, bool HasMore, int? TotalCount);
