namespace Quartz.Diagnostics;

/// <summary>
/// One page of retained execution entries and, as a separate figure,
/// the entries that will never be served again.
/// </summary>
internal sealed record ExecutionLogPage(
    string[] Entries,
    long Next,
    long Missed,
    bool HasMore);
