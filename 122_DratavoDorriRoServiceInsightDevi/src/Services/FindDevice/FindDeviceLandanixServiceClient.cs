/*
 * Tracks which LANDANIX servers are connected and sends find-device messages to a device through
 * the server that device is mapped to. The constructor subscribes to the LANDANIX client's connect
 * and disconnect events. On connect, a service channel is created over the connection, registered
 * with the current host id and stored in Servers under the server id. On disconnect, that entry is
 * removed. GetLandanixServer resolves a device through the data provider's LANDANIX id and then
 * Servers. SendMessageToDevice serializes a message to JSON and forwards it through that server,
 * logging rather than throwing when no server is found or the forward fails.
 */
using System.Collections.Concurrent;
using log4net;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Landanix.Contracts;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;

internal class FindDeviceLandanixServiceClient : IFindDeviceLandanixServiceClient
{
    private readonly ILog _log = LogManager.GetLogger(typeof(FindDeviceLandanixServiceClient));

    private readonly IFindDeviceDataProvider _findDeviceDataProvider;
    private readonly IReadOnlyHostProvider _hostProvider;
    private readonly IFindDeviceLandanixServiceFactory _landanixService;

    /// <summary>
    /// Written by the connect and disconnect handlers and read by GetLandanixServer; the concurrent
    /// dictionary lets these happen at the same time without extra locking.
    /// </summary>
    internal readonly ConcurrentDictionary<int, IFindDeviceLandanixService> Servers = new();

    public FindDeviceLandanixServiceClient(
        ILandanixServiceClient landanixClient,
        IFindDeviceDataProvider findDeviceDataProvider,
        IReadOnlyHostProvider hostProvider,
        IFindDeviceLandanixServiceFactory landanixService)
    {
        _findDeviceDataProvider = findDeviceDataProvider;
        _hostProvider = hostProvider;
        _landanixService = landanixService;

        landanixClient.OnServerConnected += HandleLandanixServerConnected;
        landanixClient.OnServerDisconnected += HandleLandanixServerDisconnected;
    }

    public IFindDeviceLandanixService? GetLandanixServer(string deviceId)
    {
        var landanixIdForDevice = _findDeviceDataProvider.TryGetDeviceLandanixId(deviceId);
        // An id of -1 or less means the device has no known LANDANIX server, so Servers is not
        // consulted.
        if (landanixIdForDevice <= -1)
        {
            return null;
        }

        // A mapped id whose server is not currently connected also yields null, because
        // TryGetValue leaves server at its default.
        Servers.TryGetValue(landanixIdForDevice, out var server);
        return server;
    }

    public void SendMessageToDevice(string deviceId, FindDeviceBaseMessage message)
    {
        var client = GetLandanixServer(deviceId);
        if (client == null)
        {
            _log.Info($"DeviceId {deviceId} is disconnected for LANDANIX server");
            return;
        }

        var findDeviceMessage = message.ToJson();

        if (!client.ForwardToPridara(findDeviceMessage, deviceId))
        {
            _log.Info("Failed to send message to deviceId : " + deviceId);
        }
    }

    private void HandleLandanixServerConnected(object? sender, (int serverId, ICommConnection connection) landanixServerConnection)
    {
        var (dorriRoId, connection) = landanixServerConnection;
        var server = _landanixService.CreateChannel(connection);
        // Registration happens before the channel is published in Servers, so no lookup can return
        // a server that has not yet registered this host.
        server.Register(_hostProvider.CurrentHost.HostId);
        // Assigning through the indexer overwrites any earlier channel for the same server id, so
        // a reconnect replaces the old entry instead of failing.
        Servers[dorriRoId] = server;
        _log.Info($"FindDevice connected to LANDANIX {dorriRoId} @ {connection.DataLink.RemoteEndPoint}");
    }


    private void HandleLandanixServerDisconnected(object? sender, int landanixId)
    {
        Servers.TryRemove(landanixId, out _);
        _log.Info($"FindDevice disconnected from LANDANIX {landanixId}");
    }
}
