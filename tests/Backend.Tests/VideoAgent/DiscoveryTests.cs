using System.Net;
using Backend.Tests.SelfHost;
using CameraStandIn;
using Dratavo.DorriRo.VideoAgent.Discovery;
using Dratavo.DorriRo.VideoAgent.Discovery.Helpers;
using Dratavo.DorriRo.VideoAgent.Discovery.Zeroconf;
using Makaretu.Dns;
using OnvifDiscovery.Models;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.VideoAgent;

[Collection("OnvifDiscovery")]
public class DiscoveryTests
{
    [Fact]
    public async Task WsDiscoveryProbeFindsTheCamera()
    {
        await using var camera = await OnvifResponder.StartAsync("rtsp://127.0.0.1:8554/main", "operator", "secret");
        var previous = OnvifDiscovery.Discovery.ProbeEndpoint;
        OnvifDiscovery.Discovery.ProbeEndpoint = new IPEndPoint(IPAddress.Loopback, camera.StartDiscoveryResponder());
        try
        {
            var devices = await ProbeUntilAnswered();

            var device = Assert.Single(devices);
            Assert.Equal([camera.DeviceServiceUrl], device.XAddresses);
            Assert.Equal("127.0.0.1", device.Address);
            Assert.Equal("StandInCam", device.Model);
            Assert.Equal("StandIn", device.Mfr);
        }
        finally
        {
            OnvifDiscovery.Discovery.ProbeEndpoint = previous;
        }
    }

    [Fact]
    public async Task ACameraAnsweringBothSearchesIsOneEntryEvenWhenMdnsAnswersFirst()
    {
        await using var camera = await OnvifResponder.StartAsync("rtsp://127.0.0.1:8554/main", "operator", "secret");
        var previous = OnvifDiscovery.Discovery.ProbeEndpoint;
        OnvifDiscovery.Discovery.ProbeEndpoint = new IPEndPoint(IPAddress.Loopback, camera.StartDiscoveryResponder());
        try
        {
            // The mDNS answer is there at once; the WS-Discovery probe (repeated until answered) comes later.
            var onvif = FakeOf.Create<IOnvifDiscoveryClient>(("SearchWithProbeAsync", (_, _) => ProbeUntilAnswered()));
            var mdns = FakeOf.Create<IZeroconfDiscoverer>(("DiscoverZeroconfServicesAsync", (_, _) => Task.FromResult(
                new List<ZeroconfService> { new() { IpAddress = "127.0.0.1", Name = "cam", MacAddress = "00-40-8c-12-34-56" } })));

            var cameras = await new CameraDiscoverer(NullLogger<CameraDiscoverer>.Instance, onvif, mdns).DiscoverCamerasAsync(CancellationToken.None);

            var found = Assert.Single(cameras);
            Assert.Equal(camera.DeviceServiceUrl, found.ConnectionInfo.OnvifConnectionInfo.Url);
            Assert.Equal("00-40-8c-12-34-56", found.Details.MacAddress);
        }
        finally
        {
            OnvifDiscovery.Discovery.ProbeEndpoint = previous;
        }
    }

    /// <summary>
    /// The stand-in answers from a thread-pool thread, which a loaded machine can hold past the
    /// one-second window: probe again (at most ten times) until the answer comes within it.
    /// </summary>
    private static async Task<List<DiscoveryDevice>> ProbeUntilAnswered()
    {
        var devices = await new OnvifDiscoveryClient().SearchWithProbeAsync(1);
        for (var i = 0; i < 9 && devices.Count == 0; i++)
            devices = await new OnvifDiscoveryClient().SearchWithProbeAsync(1);
        return devices;
    }

    [Fact]
    public async Task MdnsBrowseFindsAnAxisCamera()
    {
        var instance = "AXIS Q6075E PTZ Dome Network Camera - " + Guid.NewGuid().ToString("N")[..6].ToUpperInvariant();
        using var mdns = new MulticastService();
        using var advertiser = new ServiceDiscovery(mdns);
        var profile = new ServiceProfile(instance, "_axis-video._tcp", 80, [IPAddress.Loopback]);
        profile.AddProperty("macaddress", "00408c123456");
        advertiser.Advertise(profile);
        mdns.Start();

        var services = await new ZeroconfDiscoverer(NullLogger<ZeroconfDiscoverer>.Instance)
            .DiscoverZeroconfServicesAsync(["_axis-video._tcp.local."], 2);

        var camera = Assert.Single(services, s => s.Serial == instance[^6..]);
        Assert.Equal("AXIS Q6075E PTZ Dome Network Camera", camera.Model);
        Assert.Equal("00408c123456", camera.MacAddress);
    }

    [Fact]
    public void OuiLookupNamesTheVendorOfAMacAddress()
    {
        Assert.Equal("Axis Communications AB", OuiLookup.GetManufacturer("00-40-8c-12-34-56"));
        Assert.Equal("", OuiLookup.GetManufacturer("02-00-00-12-34-56"));
    }
}
