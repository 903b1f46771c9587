/*
 * Reports memory use. Monitor returns UsedPercentage from the first MemoryInfo the injected API
 * yields, or FailedToCollect when the fetch is empty. Initialize and Flush do nothing, so each
 * poll fetches afresh.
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

#region 27. Monitors/StandardMonitors/UsedMemoryMonitor.cs
public sealed class UsedMemoryMonitor : IPeriodicMonitor<MemoryInfo>
{
    private readonly IExternalApi<MemoryInfo> _api;

    public UsedMemoryMonitor(IExternalApi<MemoryInfo> api)
    {
        _api = api;
    }
    
    public void Initialize(TopicIdentifier topic)
    {
        
    }
    
    public async Task<LiveViewResult> Monitor()
    {
        var result = await _api.Fetch().FirstOrDefaultAsync();
        // The percentage is passed on as it is, with no rounding or scaling.
        return result is not null ? new(result.UsedPercentage) 
            : new(LiveViewErrors.FailedToCollect);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
