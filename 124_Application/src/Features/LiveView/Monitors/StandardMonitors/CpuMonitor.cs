/*
 * Reports CPU usage. Monitor takes the first CpuInfo from the injected API and returns its Used
 * value unchanged, or FailedToCollect when the fetch yields nothing. Initialize and Flush are
 * no-ops.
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

#region 19. Monitors/StandardMonitors/CpuMonitor.cs
public sealed class CpuMonitor : IPeriodicMonitor<CpuInfo>
{
    private readonly IExternalApi<CpuInfo> _api;

    public CpuMonitor(IExternalApi<CpuInfo> api)
    {
        _api = api;
    }
    
    public void Initialize(TopicIdentifier topic)
    {
        
    }
    
    public async Task<LiveViewResult> Monitor()
    {
        // FirstOrDefaultAsync reads only the first item, so any later items from Fetch are
        // ignored.
        var result = await _api.Fetch().FirstOrDefaultAsync();
        
        return result is null ? new(LiveViewErrors.FailedToCollect) 
            : new(result.Used);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
