/*
 * Reports the current speed from the first LocationInfo fetched, converted from metres per second
 * to a whole number in kilometres or miles per hour by two near-identical classes. Both return
 * FailedToCollect when nothing is fetched or the speed is absent, and both have no-op Initialize
 * and Flush.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

#region 24. Monitors/StandardMonitors/SpeedMonitorKph.cs
public sealed class SpeedMonitorKph : IPeriodicMonitor<LocationInfo>
{
    private readonly IExternalApi<LocationInfo> _api;

    public SpeedMonitorKph(IExternalApi<LocationInfo> api)
    {
        _api = api;
    }

    public void Initialize(TopicIdentifier topic)
    {
        
    }

    public async Task<LiveViewResult> Monitor()
    {
        var result = await _api.Fetch().FirstOrDefaultAsync();

        // The null-conditional test covers both an empty fetch and a record without a speed.
        if (result?.SpeedMetersPerSecond is null)
            return new(LiveViewErrors.FailedToCollect);
        
        // Example: 10 m/s times 3.6 is 36 km/h. Math.Round rounds half to even, so 35.5 gives 36
        // and 36.5 also gives 36. The unchecked cast raises no OverflowException.
        return new(unchecked((int)Math.Round(result.SpeedMetersPerSecond.Value * 3.6)));
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
#region 25. Monitors/StandardMonitors/SpeedMonitorMph.cs
public sealed class SpeedMonitorMph : IPeriodicMonitor<LocationInfo>
{
    private readonly IExternalApi<LocationInfo> _api;

    public SpeedMonitorMph(IExternalApi<LocationInfo> api)
    {
        _api = api;
    }

    public void Initialize(TopicIdentifier topic)
    {
       
    }

    public async Task<LiveViewResult> Monitor()
    {
        var result = await _api.Fetch().FirstOrDefaultAsync();

        if (result?.SpeedMetersPerSecond is null)
            return new(LiveViewErrors.FailedToCollect);
        
        // Example: 10 m/s times 2.237 is 22.37, which rounds to 22 mph.
        return new(unchecked((int)Math.Round(result.SpeedMetersPerSecond.Value * 2.237)));
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
