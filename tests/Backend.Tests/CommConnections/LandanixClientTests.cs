using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Config;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models;
using Landanix.Contracts;
using Xunit;

namespace Backend.Tests.CommConnections;

/// <summary>
/// The LANDANIX monitor asks each server for its device count and, by the "landanixBalancing"
/// settings, tells an overloaded server to move devices to the servers ranked first.
/// </summary>
public class LandanixClientTests
{
    private const uint Tick = 42;

    private readonly LandanixBalancingConfig _config = new LandanixBalancingConfig
    {
        TolerableImbalancePercentage = 10,
        MaxDevicesToDisconnect = 20,
        LandanixDataReceiveTimeout = TimeSpan.FromSeconds(1)
    };

    [Fact]
    public async Task OverloadedServerIsToldToMoveDevicesToTheLeastLoadedOne()
    {
        var client = new FakeLandanixClient((1, "xas1:5493", 90, Tick), (2, "xas2:5493", 10, Tick), (3, "xas3:5493", null, Tick));

        await new LandanixServiceMonitor(client, _config).Rebalance();

        var command = Assert.Single(client.Commands);
        Assert.Equal((1, 20), (command.ServerId, command.Devices));
        Assert.Equal(new[] { "xas2:5493" }, command.Priorities["high"]);
        Assert.Equal(new[] { "xas1:5493" }, command.Priorities["med"]);
        Assert.Equal(new[] { "xas3:5493" }, command.Priorities["low"]);
    }

    [Fact]
    public async Task NoCommandWhenCountsCameFromAnotherSelectedTickOrWithinTolerance()
    {
        var changed = new FakeLandanixClient((1, "xas1", 90, Tick + 1), (2, "xas2", 10, Tick + 1));
        var balanced = new FakeLandanixClient((1, "xas1", 54, Tick), (2, "xas2", 46, Tick));

        await new LandanixServiceMonitor(changed, _config).Rebalance();
        await new LandanixServiceMonitor(balanced, _config).Rebalance();

        Assert.Empty(changed.Commands);
        Assert.Empty(balanced.Commands);
    }

    /// <summary>
    /// Servers with their device counts; a null count is a server that does not answer.
    /// </summary>
    private sealed class FakeLandanixClient(params (byte Id, string Address, int? Devices, uint SelectedTick)[] servers) : ILandanixServiceClient
    {
        public List<(int ServerId, int Devices, Dictionary<string, string[]> Priorities)> Commands { get; } = new();

        public IReadOnlyCollection<LandanixServerInfo> LandanixServers => servers.Select(s => new LandanixServerInfo(s.Id, s.Address, null)).ToList();

        public event EventHandler<(int ServerId, ICommConnection Conn)> OnServerConnected { add { } remove { } }

        public event EventHandler<int> OnServerDisconnected { add { } remove { } }

        public uint GetSystemTick() => Tick;

        public Task<GetConnectedDeviceCountResponse> GetConnectedDeviceCount(int serverId, int timeoutMilliseconds)
        {
            var server = servers.Single(s => s.Id == serverId);
            return Task.FromResult(server.Devices is int devices ? new GetConnectedDeviceCountResponse(devices, server.SelectedTick) : null);
        }

        public void SendServerConnectionRebalanceCommand(int serverId, int devicesToDisconnect, Dictionary<string, string[]> balancePriority) =>
            Commands.Add((serverId, devicesToDisconnect, balancePriority));

        public void QueueProfileChange(bool isGlobal, int profile = 0) => throw new NotSupportedException();

        public Task ReconnectDeviceToChatService(string deviceId) => throw new NotSupportedException();

        public void Start() => throw new NotSupportedException();

        public void Stop() => throw new NotSupportedException();

        public bool UpdateServerList() => throw new NotSupportedException();
    }
}
