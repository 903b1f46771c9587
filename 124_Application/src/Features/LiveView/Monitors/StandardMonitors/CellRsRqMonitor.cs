/*
 * Reports the cell RSRQ reading. Monitor takes the first CellularInfo the injected API yields and
 * returns its RSRQ value, or FailedToCollect when the fetch is empty. Initialize and Flush do
 * nothing, so each poll stands alone.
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

#region 14. Monitors/StandardMonitors/CellRsRqMonitor.cs
public sealed class CellRsRqMonitor : IPeriodicMonitor<CellularInfo>
{
    private readonly IExternalApi<CellularInfo> _api;

    public CellRsRqMonitor(IExternalApi<CellularInfo> api)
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
            
        // A record with no RSRQ value is reported as FailedToCollect rather than as zero.
        if (result.RSRQ == null)
            return new(LiveViewErrors.FailedToCollect);
            
        return new(result.RSRQ.Value);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
