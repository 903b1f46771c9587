using Ida.Server.McMessages;
using Microsoft.Extensions.Logging;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes.Messages;
using Landanix.Contracts;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Ida.Server.Services.FindDevice;

/// <summary>
/// FindDevice Service. It is registered as a singleton in the DI with a factory.
/// It is setup to handle messages for the FindDevice service from the XDS
/// </summary>
internal sealed class FindDeviceService : IFindDeviceLandanixService
{
    private readonly ILogger m_logger;
    private readonly IFindDeviceLandanixMessageHandler m_messageHandler;
    private readonly IFindDeviceXdsServiceWrapper m_xdsServiceWrapper;
    private readonly IDeviceContextManager m_contextManager;

    public FindDeviceService(
        IFindDeviceLandanixMessageHandler findDeviceLandanixMessageHandler,
        IFindDeviceXdsServiceWrapper findDeviceXdsServiceWrapper,
        ILogger<FindDeviceService> logger,
        IDeviceContextManager deviceContextManager
    )
    {
        // Registering in the constructor means incoming FindDevice mux messages are routed here as
        // soon as the singleton is created.
        DeviceMuxMsg.RegisterProcessor(DeviceMessageSubtypeCode.FindDevice, ProcessRequestAsync);
        m_messageHandler = findDeviceLandanixMessageHandler;
        m_xdsServiceWrapper = findDeviceXdsServiceWrapper;
        m_contextManager = deviceContextManager;
        m_logger = logger;
    }

    /// <summary>
    /// This is called when the XDS is connected. This will set the channel on the wrapper.
    /// </summary>
    /// <param name="currentHostId">
    /// Needed for management server to check if we have the service registered.
    /// Otherwise, landanix won't be able to talk back to xds.
    /// </param>
    public void Register(int currentHostId)
    {
        m_logger.LogInformation("{Connection}: FindDevice service client (XDS) registered", RemoteCallMsg.CurrentConnection);
        // CurrentConnection is the connection of the remote call now executing, so Register must
        // be called from within the back-end's register call.
        var connection = RemoteCallMsg.CurrentConnection;
        m_xdsServiceWrapper.Register(connection, currentHostId);
    }

    /// <summary>
    /// Sends the message to the specified device. This is only for raw JSON payload to pass to the agent.
    /// </summary>
    /// <param name="findDevicePayload">JSON payload as a string</param>
    /// <param name="deviceId">Device ID, GUID as a string</param>
    /// <returns>True if message was able to be sent, false if the device isn't connected</returns>
    public bool ForwardToPridara(string findDevicePayload, string deviceId)
    {
        ArgumentException.ThrowIfNullOrEmpty(findDevicePayload);
        ArgumentException.ThrowIfNullOrEmpty(deviceId);
        var context = m_contextManager.GetContext(deviceId);
        // Returns false for an unknown device; connection and agent build checks happen inside
        // SendMessage.
        if (context == null)
        {
            return false;
        }
        m_logger.LogDebug("Sending message to [{DeviceId}]: {Payload}", deviceId, findDevicePayload);
        var data = DeviceMuxMsg.CreateFindDeviceMsg(findDevicePayload);

        return FindDeviceMessageDispatcher.SendMessage(context, data);
    }

    /// <summary>
    /// Process messages that the Agent has sent up for XDS and for the LANDANIX. A FindDevice message is used to communicate with the agent.
    /// It will then be routed to the XDS or the LANDANIX's handlers depending upon the message.
    /// </summary>
    /// <param name="muxMsg">DeviceMuxMsg message from the agent</param>
    /// <param name="connection">Connection from the agent</param>
    private async Task ProcessRequestAsync(DeviceMuxMsg muxMsg, ICommConnection connection)
    {
        m_logger.LogDebug("Received message from {Connection}: {Message}",
            connection, muxMsg.Payload);
        var message = muxMsg.Payload;
        // A payload that does not parse yields null and skips local handling, so it is still
        // forwarded to a back-end server.
        var findDeviceJson = FindDeviceBaseMessage.FromJson(message);
        // Types with a local processor are handled here and never reach a back-end server.
        if (findDeviceJson != null && m_messageHandler.IsLandanixMessage(findDeviceJson))
        {
            //This will route from Agent directly to LANDANIX
            await m_messageHandler.ProcessMessage(findDeviceJson, connection);
            return;
        }

        // A positive SessionId marks a reply to a back-end request; since the originator is not
        // tracked here, it goes to all servers.
        if (findDeviceJson is { SessionId: > 0 })
        {
            // use broadcast if request is initiated from xds
            await m_xdsServiceWrapper.BroadcastToXdsAsync(message);
            return;
        }

        // sends the message to a single XDS
        await m_xdsServiceWrapper.Process(message);
    }
}
