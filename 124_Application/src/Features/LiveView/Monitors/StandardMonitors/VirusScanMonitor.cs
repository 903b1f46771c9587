/*
 * Reports the LastScanData value from the first VirusScanInfo fetched through the injected API.
 * Initialize and Flush are no-ops.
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

#region 29. Monitors/StandardMonitors/VirusScanMonitor.cs
public sealed class VirusScanMonitor : IPeriodicMonitor<VirusScanInfo>
{
    private readonly IExternalApi<VirusScanInfo> _api;

    public VirusScanMonitor(IExternalApi<VirusScanInfo> api)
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
        
        // A LastScanData of zero is treated like a missing record and reported as FailedToCollect,
        // so zero is never sent as a value. Any non-zero value, such as 5, is passed through
        // unchanged.
        return result.LastScanData == 0 ? new(LiveViewErrors.FailedToCollect) 
            : new(result.LastScanData);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
