namespace Quartz.Dashboard;

/// <summary>
/// Builds and reads the dashboard's addresses. Links are base-relative without a leading slash, so
/// they compare equal to <see cref="ToBaseRelative"/> of the current address.
/// </summary>
public static class DashboardLink
{
    /// <summary>
    /// First path segment of every dashboard page (the pages' routes start with "/quartz").
    /// </summary>
    internal const string PathPrefix = "quartz";

    /// <summary>
    /// Link to a dashboard-relative path such as "jobs?group=a" or "calendars/x"; "" is the root.
    /// Query strings and fragments pass through unchanged.
    /// </summary>
    public static string To(QuartzDashboardOptions options, string relativePath)
    {
        var path = relativePath.TrimStart('/');
        if (path.Length == 0)
        {
            return PathPrefix;
        }

        return path[0] is '?' or '#' ? PathPrefix + path : PathPrefix + "/" + path;
    }

    /// <summary>
    /// The part of <paramref name="uri"/> after <paramref name="baseUri"/>, or null when the address
    /// lies outside the base.
    /// </summary>
    public static string? ToBaseRelative(string uri, string baseUri)
    {
        if (uri.StartsWith(baseUri, StringComparison.OrdinalIgnoreCase))
        {
            return uri[baseUri.Length..];
        }

        // The base without its trailing slash is the base itself.
        if (baseUri.EndsWith('/') && string.Equals(uri, baseUri[..^1], StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        return null;
    }

    /// <summary>
    /// The path below the dashboard root, with its query and fragment ("" for the root), or null for
    /// an address outside the dashboard.
    /// </summary>
    public static string? ToDashboardRelativePath(string uri, string baseUri, QuartzDashboardOptions options)
    {
        var relative = ToBaseRelative(uri, baseUri)?.TrimStart('/');
        if (relative is null || !relative.StartsWith(PathPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var rest = relative[PathPrefix.Length..];
        if (rest.Length == 0 || rest[0] is '?' or '#')
        {
            return rest;
        }

        return rest[0] == '/' ? rest[1..] : null;
    }
}
