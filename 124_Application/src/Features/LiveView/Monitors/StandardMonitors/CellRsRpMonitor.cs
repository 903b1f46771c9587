/*
 * Reports the cell RSRP reading. Monitor takes the first CellularInfo fetched from the injected
 * API and returns its RSRP value, or FailedToCollect when nothing is fetched. Initialize ignores
 * the topic and Flush completes at once, so nothing is kept between calls.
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

#region 13. Monitors/StandardMonitors/CellRsRpMonitor.cs
public sealed class CellRsRpMonitor : IPeriodicMonitor<CellularInfo>
{
    private readonly IExternalApi<CellularInfo> _api;

    public CellRsRpMonitor(IExternalApi<CellularInfo> api)
    {
        _api = api;
    }

    public void Initialize(TopicIdentifier topic)
    {
        
    }
    
    public async Task<LiveViewResult> Monitor()
    {
        var result = await _api.Fetch().FirstOrDefaultAsync();
        
        if (result is null)
            return new(LiveViewErrors.FailedToCollect);
            
        // RSRP is nullable. A record without it counts as a failed collection, not as zero.
        if (result.RSRP == null)
            return new(LiveViewErrors.FailedToCollect);
            
        return new(result.RSRP.Value);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
