namespace Quartz;

/// <summary>
/// The node a trigger prefers to fire on: any node (the default), the first node to fire it, or a
/// named node.
/// </summary>
public readonly record struct PreferredNode
{
    private PreferredNode(bool isAutomatic, string? node)
    {
        IsAutomatic = isAutomatic;
        Node = node;
    }

    public static PreferredNode None => default;

    public static PreferredNode Automatic => new(true, null);

    /// <summary>
    /// The node with this scheduler instance id.
    /// </summary>
    public static PreferredNode Named(string node) => new(false, node);

    /// <summary>
    /// The named node, or for an automatic preference the node that claimed the trigger, if any.
    /// </summary>
    public string? Node { get; }

    public bool IsAutomatic { get; }

    public bool IsNone => !IsAutomatic && Node is null;
}
