using System;
using System.Threading;
using System.Threading.Tasks;

namespace Quartz.Configuration;

/// <summary>
/// A point-in-time view of a single outage window. Combines a status derived from the
/// cluster-visible nodes with the node count and how many of those nodes are not
/// <see cref="ClusterNodeState.Failed"/>.
/// </summary>
internal readonly record struct WindowLiveness(SchedulerStatus Status, int LiveNodes, int Nodes)
{
    /// <summary>
    /// Reads <paramref name="scheduler"/>'s cluster roster once and interprets it. Returns
    /// <see cref="SchedulerStatus.Offline"/> with zero counts rather than throwing when the
    /// roster is empty.
    /// </summary>
    public static async ValueTask<WindowLiveness> Read(IScheduler scheduler, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(scheduler);

        // Queried only once, so the live count and the node total come from the same snapshot.
        var nodes = await scheduler.QueryClusterNodes(cancellationToken).ConfigureAwait(false);
        var live = 0;
        foreach (var node in nodes)
        {
            // Every state other than Failed counts as live.
            if (node.State != ClusterNodeState.Failed) live++;
        }

        // Any non-failed node means Active, a roster where every node failed means ShuttingDown,
        // and an empty roster means Offline. For example, 3 nodes all Failed gives (ShuttingDown,
        // 0, 3).
        var status = live > 0 ? SchedulerStatus.Active : nodes.Count > 0 ? SchedulerStatus.ShuttingDown : SchedulerStatus.Offline;
        return new WindowLiveness(status, live, nodes.Count);
    }
}
