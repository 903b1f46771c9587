/*
 * Serializes a FindMessage subtype to JSON and sends it through the comm manager as an FD_MSG
 * device mux message. Because the send is awaited, any failure reaches the caller.
 */
using Application.Core.Comm;
using Application.Core.Comm.Contracts.DeviceMux;
using System.Text.Json;

namespace Application.Features.FMD.Contracts.Outgoing;

public class FindCommMessenger
{
    private readonly ICommManagerService _comm;

    public FindCommMessenger(ICommManagerService comm)
    {
        _comm = comm;
    }

    public async Task SendFindMessage<T>(T Message) where T : FindMessages.FindMessage
    {
        await _comm.SendMuxMessage(new DeviceMuxMessage()
        {
            MessageType = DeviceMuxMessageKind.FD_MSG,
            Payload = new DeviceMuxPayload(JsonSerializer.Serialize(Message))

        });
    }
}
