/*
 * Routes find-device messages to devices through whichever LANDANIX server channel serves each
 * device. The client keeps one channel per connected server id, adding it when the injected
 * LANDANIX client reports a connection and dropping it on disconnect. To send, it asks the data
 * provider for the device's LANDANIX id, looks up that server's channel, serializes the message to
 * JSON and calls ForwardToPridara. A missing channel or a failed forward is only logged.
 */
using Dratavo.HelpDesk.Framework.Client.Providers;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using System.Collections.Concurrent;
using Landanix.Contracts;
using Landanix.Contracts.Messages.FindDeviceMessages;
using ProtocolConnection = Dratavo.Comm.Protocol.ICommConnection;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services.FindDevice
{
    public interface IFindDeviceLandanixServiceClient
    {
        IFindDeviceLandanixService? GetLandanixServer(string deviceId);
        void SendMessageToDevice(string deviceId, FindDeviceBaseMessage message);
    }

    internal class FindDeviceLandanixServiceClient : IFindDeviceLandanixServiceClient
    {
        private readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(FindDeviceLandanixServiceClient));
        private readonly IFindDeviceDataProvider _findDeviceDataProvider;
        private readonly IReadOnlyHostProvider _hostProvider;
        private readonly IFindDeviceLandanixServiceFactory _landanixService;

        /// <summary>
        /// Written only by the two event handlers below and read by GetLandanixServer. A reconnect
        /// under the same server id replaces the earlier channel.
        /// </summary>
        internal readonly ConcurrentDictionary<int, IFindDeviceLandanixService> Servers = new();

        public FindDeviceLandanixServiceClient(ILandanixServiceClient landanixClient, IFindDeviceDataProvider findDeviceDataProvider, IReadOnlyHostProvider hostProvider, IFindDeviceLandanixServiceFactory landanixService)
        {
            _findDeviceDataProvider = findDeviceDataProvider;
            _hostProvider = hostProvider;
            _landanixService = landanixService;

            // Servers stays empty until OnServerConnected fires, so any send made before then
            // finds no channel and is only logged.
            landanixClient.OnServerConnected += ScrLandanixOnServerConnected;
            landanixClient.OnServerDisconnected += ScrLandanixOnServerDisconnected;
        }

        public IFindDeviceLandanixService? GetLandanixServer(string deviceId)
        {
            var landanixId = _findDeviceDataProvider.TryGetDeviceLandanixId(deviceId);
            // Any negative id, such as -1, means the device has no known server. A known id whose
            // server is not connected also yields null, because TryGetValue leaves the out value
            // at default.
            if (landanixId <= -1)
            {
                return null;
            }
            Servers.TryGetValue(landanixId, out var commsChannel);
            return commsChannel;
        }

        public void SendMessageToDevice(string deviceId, FindDeviceBaseMessage message)
        {
            var landanixServer = GetLandanixServer(deviceId);
            if (landanixServer is null)
            {
                _logger.Info($"DeviceId {deviceId} is disconnected for LANDANIX server");
                return;
            }

            var payload = message.ToJson();
            // A false return is logged at Info level. Nothing is thrown, and the caller is not
            // told.
            if (!landanixServer.ForwardToPridara(payload, deviceId))
            {
                _logger.Info($"Failed to send message to deviceId : {deviceId}");
            }
        }

        private void ScrLandanixOnServerConnected(object? sender, (int ServerId, ProtocolConnection Connection) e)
        {
            var commsChannel = _landanixService.CreateChannel(e.Connection);
            // The channel is registered with this host's id before it is published in Servers, so
            // GetLandanixServer never returns an unregistered channel.
            commsChannel.Register(_hostProvider.CurrentHost.HostId);

            Servers[e.ServerId] = commsChannel;
            _logger.Info($"FindDevice connected to LANDANIX {e.ServerId} @ {e.Connection.DataLink.RemoteEndPoint}");
        }

        private void ScrLandanixOnServerDisconnected(object? sender, int serverId)
        {
            // Removing an id that was never added is a no-op.
            Servers.TryRemove(serverId, out _);
            _logger.Info($"FindDevice disconnected from LANDANIX {serverId}");
        }
    }
}
