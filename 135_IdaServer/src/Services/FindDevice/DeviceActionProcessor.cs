/*
 * Forwards DeviceAction find-device messages to the device they target, using the routing and
 * dispatch helpers of the base class.
 */
using Ida.Server.Services;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;
using Dratavo.Comm.Protocol;
using Landanix.Contracts;
using Landanix.Contracts.Messages.FindDeviceMessages;

namespace Ida.Server.Services.FindDevice;

internal class DeviceActionProcessor : RoutingMessageProcessorBase
{
    public DeviceActionProcessor(
        IFindDeviceXdsService findDeviceXdsService,
        IDeviceContextManager deviceContextManager,
        ILogger<DeviceActionProcessor> logger) : base(findDeviceXdsService, deviceContextManager, logger)
    {
    }

    public override string MessageType => "DeviceAction";

    public override Task ProcessMessage(FindDeviceBaseMessage message, ICommConnection connection)
    {
        Logger.LogInformation("{Connection}: Processing message type {MessageType}", connection, message.GetType().Name);

        // Only hunt messages carry a target device; any other message is logged above and then
        // dropped.
        if (message is HuntBaseMessage huntMessage)
        {
            var targetDeviceId = GetTargetDeviceId(huntMessage);
            // The message is serialized to JSON again for dispatch; a failed dispatch is only
            // logged, and nothing is sent back on the connection.
            if (!TryDispatchMessage(message.ToJson(), targetDeviceId))
            {
                Logger.LogWarning("Failed to dispatch DeviceAction message to device {DeviceId}", targetDeviceId);
            }
        }

        return Task.CompletedTask;
    }
}
