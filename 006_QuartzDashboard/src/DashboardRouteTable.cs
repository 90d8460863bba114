using System.Reflection;
using Microsoft.AspNetCore.Components;

namespace Quartz.Dashboard;

/// <summary>
/// Matches dashboard-relative paths against the routes of the dashboard's pages (their
/// <see cref="RouteAttribute"/>s below "/quartz").
/// </summary>
public static class DashboardRouteTable
{
    private static readonly IReadOnlyList<(string[] Segments, Type Page)> Routes = typeof(DashboardRouteTable).Assembly
        .GetExportedTypes()
        .Where(type => typeof(IComponent).IsAssignableFrom(type))
        .SelectMany(type => type.GetCustomAttributes<RouteAttribute>().Select(route => (Template: route.Template, Page: type)))
        .Select(route => (Segments: route.Template.Trim('/').Split('/'), route.Page))
        .Where(route => string.Equals(route.Segments[0], DashboardLink.PathPrefix, StringComparison.OrdinalIgnoreCase))
        .Select(route => (route.Segments[1..], route.Page))
        .ToList();

    /// <summary>
    /// The page and its URL-decoded route values for a path such as "jobs/g/n?x=1", or null when no
    /// page matches.
    /// </summary>
    public static RouteData? Match(string dashboardRelativePath, QuartzDashboardOptions options)
    {
        var leaf = ResolveLeaf(dashboardRelativePath, options);
        var segments = leaf is null or "" ? [] : leaf.Split('/');
        foreach (var (template, page) in Routes)
        {
            if (template.Length != segments.Length)
            {
                continue;
            }

            var values = new Dictionary<string, object?>(StringComparer.Ordinal);
            var matched = true;
            for (var i = 0; i < template.Length && matched; i++)
            {
                if (template[i].StartsWith('{') && template[i].EndsWith('}'))
                {
                    // Links escape each segment separately, so "a%2Fb" is one segment "a/b".
                    values[template[i][1..^1]] = Uri.UnescapeDataString(segments[i]);
                }
                else
                {
                    matched = string.Equals(template[i], segments[i], StringComparison.OrdinalIgnoreCase);
                }
            }

            if (matched && segments.All(segment => segment.Length > 0))
            {
                return new RouteData(page, values);
            }
        }

        return null;
    }

    /// <summary>
    /// The path without query, fragment and outer slashes, for example "jobs/g/n"; "" is the root.
    /// </summary>
    public static string? ResolveLeaf(string dashboardRelativePath, QuartzDashboardOptions options)
    {
        var end = dashboardRelativePath.IndexOfAny(['?', '#']);
        var path = end < 0 ? dashboardRelativePath : dashboardRelativePath[..end];
        return path.Trim('/');
    }
}
