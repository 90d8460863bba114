namespace Quartz;

/// <summary>
/// How a scheduler node's check-ins stand.
/// </summary>
public enum ClusterNodeState
{
    OK,
    /// <summary>A check-in is late.</summary>
    Overdue,
    Failed
}
