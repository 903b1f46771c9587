/*
 * Reports the list of visible access points as JSON text, taken from the first WifiInfo the
 * injected API yields. Initialize and Flush do nothing.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

#region 30. Monitors/StandardMonitors/WifiAvailableAccessPointsMonitor.cs
public sealed class WifiAvailableAccessPointsMonitor : IPeriodicMonitor<WifiInfo>
{
    private readonly IExternalApi<WifiInfo> _api;
    
    public WifiAvailableAccessPointsMonitor(IExternalApi<WifiInfo> api)
    {
        _api = api;
    }
    
    public void Initialize(TopicIdentifier topic) { }
    
    public async Task<LiveViewResult> Monitor()
    {
        var result = await _api.Fetch().FirstOrDefaultAsync();
        // An empty list counts as a failure, so an empty JSON array is never sent.
        if (result is null || result.AvailableAccessPoints.Count == 0)
            return new(LiveViewErrors.FailedToCollect);

        // Default System.Text.Json options are used, so any property names keep their declared
        // casing.
        return new(JsonSerializer.Serialize(result.AvailableAccessPoints));
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
