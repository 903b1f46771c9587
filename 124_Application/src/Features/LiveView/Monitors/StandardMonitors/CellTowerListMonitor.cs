/*
 * Every Monitor call returns an already completed FailedToCollect result. No API or repository is
 * injected, and Initialize and Flush are empty, so nothing is ever fetched or stored.
 */
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;
using System.Threading.Tasks;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

#region 18. Monitors/StandardMonitors/CellTowerListMonitor.cs
public sealed class CellTowerListMonitor : IPeriodicMonitor<CellularInfo>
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
