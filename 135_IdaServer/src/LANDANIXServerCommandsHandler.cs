/*
 * Handles the server-to-server commands in IXASServerCommands: it reports the connected device
 * count, tells a device to reconnect to chat or to rebalance onto another server, registers a
 * connecting XDS client, and forwards profile and live-view notifications. Devices are found
 * through the static DeviceContextManager and reached through their Connection. Registration
 * validates the caller's signature, records the caller with XdsMasterServerSelector and, when a
 * Mellerex server ID maps to it, adds an inter-server channel. Failures are mostly logged and
 * returned as false, an empty string or a silent return.
 */
using Ida.Server.Common;
using Ida.Server.McDsServiceClient;
using Ida.Server.McMessages;
using Ida.Server.Services;
using Ida.Server.Utils;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Landanix.Contracts;

namespace Ida.Server;

internal sealed class LANDANIXServerCommandsHandler : IXASServerCommands
{
    private readonly ILogger _logger;
    private readonly IDeviceConfigurationService _deviceConfigService;
    private readonly IDeviceBalancingService _loadBalancingService;
    private readonly IMellerexServerIdProvider _mellerexServerIdProvider;
    private readonly IInterMellerexServerManager _interMellerexServerManager;
    private readonly IDeviceContextManager _deviceContextManager;
    private readonly IConnectionValidator _commConnectionValidator;

    public LANDANIXServerCommandsHandler(IDeviceConfigurationService deviceConfigService,
        IDeviceBalancingService deviceBalancingService, IInterMellerexServerManager interMellerexServerManager,
        IMellerexServerIdProvider mellerexServerIdProvider,
        IDeviceContextManager deviceContextManager, IConnectionValidator connectionValidator)
    {
        _logger = Ida.Server.Logging.ApplicationLogging.CreateLogger<LANDANIXServerCommandsHandler>();
        _loadBalancingService = deviceBalancingService;
        _deviceConfigService = deviceConfigService;
        _interMellerexServerManager = interMellerexServerManager;
        _mellerexServerIdProvider = mellerexServerIdProvider;
        _deviceContextManager = deviceContextManager;
        _commConnectionValidator = connectionValidator;
    }

    public Task<GetConnectedDeviceCountResponse> GetConnectedDeviceCount()
    {
        // The count comes from the static DeviceContextManager. The nullable master tick passes
        // through unchanged, so the response may carry no tick.
        var deviceCount = DeviceContextManager.Count;
        uint? xdsMasterServerTick = XdsMasterServerSelector.GetXdsMasterServerTick();
        return Task.FromResult(new GetConnectedDeviceCountResponse(deviceCount, xdsMasterServerTick));
    }

    /// <summary>
    /// Returns false when the device is unknown or sending throws. True only means Send returned
    /// without an exception, not that the device reconnected.
    /// </summary>
    public bool ReconnectDeviceToChatService(string deviceId)
    {
        try
        {
            var device = DeviceContextManager.FromDeviceId(deviceId);
            if (device == null)
            {
                _logger.LogDebug("ReconnectDeviceToChatService(): device not found: [{DeviceId}]", deviceId);
                return false;
            }
            var messageToDevice = DeviceMuxMsg.CreateMellerexAppMsg("{\"Type\": \"Reconnect\"}");
            device.Connection.Send(messageToDevice);
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "ReconnectDeviceToChatService() error, Device: [{DeviceId}]", deviceId);
            return false;
        }
    }

    public async Task ReconnectDeviceToLandanix(string deviceId, string server, string[] otherServers)
    {
        try
        {
            var device = DeviceContextManager.FromDeviceId(deviceId);
            if (device == null)
            {
                return;
            }

            // There are three priority tiers: the target server alone is high, med is empty, and
            // the other servers are low. For server A and others [B, C] this gives high [A], med
            // [], low [B, C]. A null otherServers becomes an empty low tier.
            var priorities = new Dictionary<string, string[]>
            {
                {"high", new[]{server}},
                {"med", Array.Empty<string>()},
                {"low", otherServers ?? Array.Empty<string>()},
            };
            var messageToDevice = DeviceMuxMsg.CreateDeviceRebalanceMsg(priorities);
            // Waits for the device's reply, with 10000 passed as the timeout argument. A null
            // result returns early and leaves the device connected with its context untouched.
            var result = await device.Connection.SendRequestAsync(messageToDevice, 10000);
            if (result == null)
            {
                return;
            }

            // The device context is cleaned up for this connection before Disconnect. Any
            // exception in the method is logged and swallowed, so the returned task does not fault
            // from these steps.
            _deviceContextManager.Cleanup(device.Connection);
            device.Disconnect();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "ReconnectDeviceToLandanix() error, Device: [{DeviceId}]", deviceId);
        }
    }

    public Task RunDeviceConnectionRebalancing(int devicesToDisconnect, Dictionary<string, string[]> priorities)
    {
        return _loadBalancingService.BalanceDeviceConnections(devicesToDisconnect, priorities);
    }

    /// <summary>
    /// Returns an empty string when serverId is not a GUID or the signature check fails, and
    /// otherwise a fresh token from CommConnectionsHelper. The token is still returned when no
    /// Mellerex ID maps to serverId or the channel cannot be created; those cases are only logged.
    /// </summary>
    public Task<string> RegisterClient(string serverId, uint serverTick, string signature)
    {
        if (!Guid.TryParse(serverId, out var xdsServerId))
        {
            _logger.LogError("Failed to parse server ID {ServerId}", serverId);
            return Task.FromResult(string.Empty);
        }
                
        var connection = _commConnectionValidator.ValidateConnection(xdsServerId, signature);
        if (connection == null)
        {
            _logger.LogError("Failed to validate server {ServerId}", serverId);
            return Task.FromResult(string.Empty);
        }

        XdsMasterServerSelector.AddServer(connection.DataLink, serverTick);

        if (_mellerexServerIdProvider.TryGetMellerexServerIdByXdsId(serverId, out var mellerexServerId))
        {
            var messageHandler =
                ServiceChannelFactory.CreateChannel<IInterMellerexMessageHandler>(connection, false);
                
            if (messageHandler == null)
            {
                _logger.LogError("Failed to create COMM channel for XDS client {ServerId}", serverId);
            }
            else
            {
                _logger.LogInformation("Mellerex server connected: {ServerId}", mellerexServerId);
                    
                _interMellerexServerManager.AddServer(
                    mellerexServerId, 
                    SignalingServerType.Xai, 
                    messageHandler);
            }
        }
        return Task.FromResult(CommConnectionsHelper.GenerateToken());
    }

    /// <summary>
    /// profileId is not used: every call queues the same configuration update.
    /// </summary>
    public Task NotifyProfileChanged(int? profileId)
    {
        return _deviceConfigService.QueueConfigurationUpdate();
    }

    public void OnConnectNotifyLiveViewService()
    {
        // The service is resolved through the static Container, so ContainerExtensions.Init must
        // have run. The same LiveViewService singleton is registered for ILiveViewLandanixService.
        var liveViewService = Container.GetService<Services.LiveViewService>();
        ((ILiveViewLandanixService)liveViewService).OnConnectXDSToLANDANIX();
    }
}
