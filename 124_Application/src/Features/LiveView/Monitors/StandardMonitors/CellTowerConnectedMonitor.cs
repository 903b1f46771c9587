/*
 * Always answers Monitor with a completed FailedToCollect result and does no I/O. It takes no
 * dependencies, and Initialize and Flush do nothing, so every poll of this monitor reports a
 * collection failure.
 */
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;
using System.Threading.Tasks;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

#region 17. Monitors/StandardMonitors/CellTowerConnectedMonitor.cs
public sealed class CellTowerConnectedMonitor : IPeriodicMonitor<CellularInfo>
{
    public void Initialize(TopicIdentifier topic)
    {
    }
    
    public Task<LiveViewResult> Monitor()
    {
        return Task.FromResult(new LiveViewResult(LiveViewErrors.FailedToCollect));
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
