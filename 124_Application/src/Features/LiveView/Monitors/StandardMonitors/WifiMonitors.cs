using System.Net.Sockets;
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;
using System.Net.NetworkInformation;
using Encoding = System.Text.Encoding;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

/// <summary>
/// Reports the current Wi-Fi signal strength as a scaled value; the topic carries no settings, so
/// Initialize and Flush do nothing.
/// </summary>
public sealed class WifiSignalMonitor(IExternalApi<WifiInfo> api)
    : IPeriodicMonitor<WifiInfo>
{
    public void Initialize(TopicIdentifier topic)
    {
    }

    public async Task<LiveViewResult> Monitor()
    {
        var wifi = await api.Fetch().FirstOrDefaultAsync();
        // An empty BSSID means no access point is associated, so a reading would be meaningless
        // and is reported as a collection failure instead.
        if (wifi == null || wifi.Bssid == Bssid.Empty)
        {
            return new LiveViewResult(LiveViewErrors.FailedToCollect);
        }

        // Signal strength is scaled by 25, so a level of 3 is reported as 75.
        return new LiveViewResult(wifi.SignalStrength * 25);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}

/// <summary>
/// Reports the BSSID of the associated access point as text, using the same empty-BSSID rule as the
/// signal monitor.
/// </summary>
public sealed class WifiBssidMonitor(IExternalApi<WifiInfo> api)
    : IPeriodicMonitor<WifiInfo>
{
    public void Initialize(TopicIdentifier topic)
    {
    }

    public async Task<LiveViewResult> Monitor()
    {
        var wifi = await api.Fetch().FirstOrDefaultAsync();
        if (wifi == null || wifi.Bssid == Bssid.Empty)
        {
            return new LiveViewResult(LiveViewErrors.FailedToCollect);
        }

        return new LiveViewResult($"{wifi.Bssid}");
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
