/*
 * Reports the SINR from the first CellularInfo fetched through the injected API. Initialize and
 * Flush are no-ops, and nothing is kept between Monitor calls.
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

#region 16. Monitors/StandardMonitors/CellSinrMonitor.cs
public sealed class CellSinrMonitor : IPeriodicMonitor<CellularInfo>
{
    private readonly IExternalApi<CellularInfo> _api;

    public CellSinrMonitor(IExternalApi<CellularInfo> api)
    {
        _api = api;
    }

    public void Initialize(TopicIdentifier topic) { }
    
    public async Task<LiveViewResult> Monitor()
    {
        var result = await _api.Fetch().FirstOrDefaultAsync();
        
        if (result is null)
            return new(LiveViewErrors.FailedToCollect);
            
        // A missing SINR gives FailedToCollect, the same result as an empty fetch, so callers
        // cannot tell the two cases apart.
        if (result.SINR == null)
            return new(LiveViewErrors.FailedToCollect);
            
        return new(result.SINR.Value);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
