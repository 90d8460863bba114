namespace Quartz.Dashboard;

/// <summary>
/// Display text shared by the pages.
/// </summary>
public static partial class DisplayValueHelper
{
    /// <summary>
    /// "group.name", the same text the history filters accept.
    /// </summary>
    public static string FormatKey(string group, string name) => $"{group}.{name}";
}
