/*
 * Serializes live view objects to JSON and sends each one through the comm manager as a device mux
 * message of the live view kind. The generic overload accepts any LvFeed. The three typed
 * overloads build the identical message for request and feed types that are not constrained to
 * LvFeed.
 */
using System.Text.Json;
using Application.Core.Comm;
using Application.Core.Comm.Contracts.DeviceMux;
using Application.Features.LiveView.Contracts.Incoming;
using Application.Features.LiveView.Contracts.Outgoing;

namespace Application.Features.LiveView;

public sealed class LiveViewFeeder(ICommManagerService comm) : ILiveViewFeeder
{
    public async Task SendLiveViewMessage<T>(T feed) where T : LvFeed
    {
        // Serialize here uses the type argument T, not the runtime type, so a derived feed passed
        // as its base type is written with only the base type's members.
        await comm.SendMuxMessage(new DeviceMuxMessage
        {
            MessageType = DeviceMuxMessageKind.LIVE_VIEW_MSG,
            Payload     = new DeviceMuxPayload(JsonSerializer.Serialize(feed))
        });
    }
    
    /// <summary>
    /// When the argument's static type is exactly one of these types, C# overload resolution picks
    /// this non-generic method over the generic one.
    /// </summary>
    public async Task SendLiveViewMessage(LvGetHover feed)
    {
        await comm.SendMuxMessage(new DeviceMuxMessage
        {
            MessageType = DeviceMuxMessageKind.LIVE_VIEW_MSG,
            Payload     = new DeviceMuxPayload(JsonSerializer.Serialize(feed))
        });
    }

    public async Task SendLiveViewMessage(LvNetTestFeed feed)
    {
        await comm.SendMuxMessage(new DeviceMuxMessage
        {
            MessageType = DeviceMuxMessageKind.LIVE_VIEW_MSG,
            Payload     = new DeviceMuxPayload(JsonSerializer.Serialize(feed))
        });
    }

    public async Task SendLiveViewMessage(LvGetSchemaFeed feed)
    {
        await comm.SendMuxMessage(new DeviceMuxMessage
        {
            MessageType = DeviceMuxMessageKind.LIVE_VIEW_MSG,
            Payload     = new DeviceMuxPayload(JsonSerializer.Serialize(feed))
        });
    }
}
