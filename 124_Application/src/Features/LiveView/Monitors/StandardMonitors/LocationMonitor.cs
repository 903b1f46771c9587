/*
 * Reports the current location as text. Monitor takes the first LocationInfo from the injected API
 * and returns the string form of its Coordinate, or FailedToCollect if nothing is fetched.
 * Initialize and Flush do nothing.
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

#region 21. Monitors/StandardMonitors/LocationMonitor.cs
public sealed class LocationMonitor : IPeriodicMonitor<LocationInfo>
{
    private readonly IExternalApi<LocationInfo> _api;

    public LocationMonitor(IExternalApi<LocationInfo> api)
    {
        _api = api;
    }

    public void Initialize(TopicIdentifier topic)
    {
        
    }

    public async Task<LiveViewResult> Monitor()
    {
        var result = await _api.Fetch().FirstOrDefaultAsync();
        // The format of the sent value is whatever Coordinate.ToString produces.
        return result is null ? new(LiveViewErrors.FailedToCollect) 
            : new(result.Coordinate.ToString());
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
