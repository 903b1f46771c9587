/*
 * Accepts data-delivery messages from devices and stores their payloads. Once RegisterProcessors
 * has routed the DataDeliveryMsg subtype to ProcessMessage, each message runs under a shared
 * throttler. The handler resolves the device context from the connection. Find-feed payloads are
 * passed through an inspector together with the device's home building and floor. The resulting
 * payload is saved against the device id, and an empty generic reply is then sent. Exceptions are
 * logged and not rethrown.
 */
using System.Threading.Tasks;
using Ida.Server.InsightDB.Interfaces;
using Ida.Server.McMessages;
using log4net;
using System.Linq;
using Microsoft.Extensions.Logging;
using Dratavo.MobiControl.DataTypes.Messages;
using Ida.Server.Common;

namespace Ida.Server.Services;

/// <summary>
/// Service to be used by all DorriRo Agents to notify LANDANIX when there is any data to be delivered to them
/// </summary>
internal sealed class DataDeliveryService : IDataDeliveryService
{
    private readonly IDataDeliveryEventStorage eventStorage;
    private readonly IDeviceContextManager contextManager;
    private readonly IFindDeviceData deviceData;
    private readonly Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice.IFindDeviceInspector findDeviceInspector;
    private readonly Microsoft.Extensions.Logging.ILogger<DataDeliveryService> logger;

    public DataDeliveryService(IDataDeliveryEventStorage eventStorage, 
        IDeviceContextManager contextManager,
        IFindDeviceData deviceData,
        Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice.IFindDeviceInspector inspector,
        Microsoft.Extensions.Logging.ILogger<DataDeliveryService> logger)
    {
        this.eventStorage = eventStorage;
        this.contextManager = contextManager;
        this.deviceData = deviceData;
        findDeviceInspector = inspector;
        this.logger = logger;
    }

    public void RegisterProcessors()
    {
        // This must be called before ProcessMessage can receive any messages of this subtype.
        DeviceMuxMsg.RegisterProcessor(DeviceMessageSubtypeCode.DataDeliveryMsg, ProcessMessage);
    }

    internal async Task ProcessMessage(DeviceMuxMsg muxMsg, Dratavo.Comm.Protocol.ICommConnection connection)
    {
        // The pass is held until the method returns, so the throttler bounds how many messages are
        // processed at once.
        using var pass = await MessageThrottler.WaitAsync();
        var payload = muxMsg.Payload;

        logger.LogInformation("{CurrentConnection}: processing DDS: {Payload}"
                , RemoteCallMsg.CurrentConnection, payload);

        var ctx = contextManager.GetContext(connection);
        try
        {
            // This is an ordinal, case-sensitive substring test on the raw payload. Only matching
            // payloads trigger the home-location lookup, and that lookup assumes the context has a
            // device id.
            if (payload.Contains("\"findfeed\"", System.StringComparison.Ordinal))
            {
                var homeLocation = await deviceData.GetDeviceHomeLocationAsync(ctx.DeviceId!);
                // When the device has no home location, the inspector gets empty strings for both
                // building and floor.
                var homeBuilding = homeLocation.HasHomeLocation ? homeLocation.BuildingName : string.Empty;
                var homeFloor = homeLocation.HasHomeLocation ? homeLocation.FloorName : string.Empty;

                // The payload is replaced by the inspector's result, so both storage and the error
                // log see the rewritten text.
                payload = await findDeviceInspector.InspectFindFeed(payload, homeBuilding, homeFloor);
            }

            await eventStorage.Insert(ctx.DeviceId, payload);

            // The reply is sent only after the insert completes, so a failed lookup, inspection or
            // insert leaves the device without a reply.
            connection.SendReply(muxMsg.CreateGenericReply(muxMsg.Id, string.Empty));
        }
        catch (System.Exception ex)
        {
            logger.LogError(ex, "{CurrentConnection}: Error processing DDS: {Payload}"
                    , RemoteCallMsg.CurrentConnection, payload);
        }
    }
}
