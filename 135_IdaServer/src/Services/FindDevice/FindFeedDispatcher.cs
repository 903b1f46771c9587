/*
 * Sends a FindFeed message to each device in a FindFeed dispatch request, one device at a time,
 * carrying the request's tracking flag.
 */
using Landanix.Contracts.Messages.FindDeviceMessages;

// ReSharper disable BuiltInTypeReferenceStyle

namespace Ida.Server.Services.FindDevice;

/// <summary>
/// Dispatches FindDevice messages to specific devices
/// </summary>
internal class FindFeedDispatcher : FindDeviceMessageDispatcher
{
    public FindFeedDispatcher(IDeviceContextManager contextManager) : base(contextManager)
    {
    }

    public override string MessageType => "FindFeed";

    /// <inheritdoc />
    public override async Task DispatchMessage(DeviceDispatchRequest request)
    {
        // Requests of any other type are dropped without logging.
        if (request is not DeviceDispatchFindFeedRequest findFeedRequest)
        {
            return;
        }

        foreach (var deviceId in request.DeviceIds)
        {
            var message = FillBasicMessage<FindFeed>();
            message.TrackType = TrackMode.FromIsTracked(findFeedRequest.IsTracked);
            // The send result is ignored, so an unreachable device is skipped and the loop goes on
            // to the next one.
            await SendMessageAsync(deviceId, message);
        }
    }
}
