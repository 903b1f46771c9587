/*
 * Runs one ONVIF WS-Discovery probe through the OnvifDiscovery library and gathers every device it
 * streams back, within the given timeout, into a list.
 */
using OnvifDiscovery.Models;

namespace Dratavo.DorriRo.VideoAgent.Discovery;

public sealed class OnvifDiscoveryClient : IOnvifDiscoveryClient
{
    public async Task<List<DiscoveryDevice>> SearchWithProbeAsync(
        int timeoutSeconds,
        CancellationToken cancellationToken = default
    )
    {
        var devices = new List<DiscoveryDevice>();
        var discovery = new OnvifDiscovery.Discovery();
        // Each device is appended as the stream yields it, so the returned list keeps arrival
        // order.
        await foreach (var device in discovery.DiscoverAsync(timeoutSeconds, cancellationToken))
        {
            devices.Add(device);
        }

        return devices;
    }
}
