/*
 * Reports cellular signal strength from the first CellularInfo the API yields, or FailedToCollect
 * when it yields none. Initialize and Flush do nothing.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;
using System.Linq;
using System.Threading.Tasks;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

#region 15. Monitors/StandardMonitors/CellSignalMonitor.cs
public sealed class CellSignalMonitor : IPeriodicMonitor<CellularInfo>
{
    private readonly IExternalApi<CellularInfo> _api;

    public CellSignalMonitor(IExternalApi<CellularInfo> api)
    {
        _api = api;
    }

    public void Initialize(TopicIdentifier topic)
    {
        
    }
    
    public async Task<LiveViewResult> Monitor()
    {
        var result = await _api.Fetch().FirstOrDefaultAsync();
        
        // The raw SignalStrength is multiplied by four before it is returned, so a reading of 10
        // is sent as 40. Unlike the RSRP and RSRQ monitors, there is no further null check.
        return result is null ? new(LiveViewErrors.FailedToCollect)
            : new(result.SignalStrength * 4);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
