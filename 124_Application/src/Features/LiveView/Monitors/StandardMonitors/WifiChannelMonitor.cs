/*
 * Two monitors read the first WifiInfo from the injected API: WifiSsidMonitor returns the network
 * name, and WifiChannelMonitor returns the channel number. Each reports FailedToCollect when
 * nothing is fetched or when its own empty marker is seen. Both have no-op Initialize and Flush.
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

#region 32. Monitors/StandardMonitors/WifiSsidMonitor.cs
public sealed class WifiSsidMonitor : IPeriodicMonitor<WifiInfo>
{
    private readonly IExternalApi<WifiInfo> _api;
    
    public WifiSsidMonitor(IExternalApi<WifiInfo> api)
    {
        _api = api;
    }
    
    public void Initialize(TopicIdentifier topic) { }
    
    public async Task<LiveViewResult> Monitor()
    {
        var result = await _api.Fetch().FirstOrDefaultAsync();
        // The SSID is returned only when the BSSID differs from Bssid.Empty. The SSID itself is
        // not checked, so the BSSID decides success.
        if (result is null || result.Bssid == Bssid.Empty)
            return new(LiveViewErrors.FailedToCollect);

        return new(result.Ssid);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
#region 31. Monitors/StandardMonitors/WifiChannelMonitor.cs
public sealed class WifiChannelMonitor : IPeriodicMonitor<WifiInfo>
{
    private readonly IExternalApi<WifiInfo> _api;
    
    public WifiChannelMonitor(IExternalApi<WifiInfo> api)
    {
        _api = api;
    }
    
    public void Initialize(TopicIdentifier topic) { }
    
    public async Task<LiveViewResult> Monitor()
    {
        var result = await _api.Fetch().FirstOrDefaultAsync();
        // Channel 0 is read as no data and gives FailedToCollect. Any other number, such as 6, is
        // sent as is.
        if (result is null || result.Channel == 0)
            return new(LiveViewErrors.FailedToCollect);

        return new(result.Channel);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
