/*
 * Writes a find_message_log IpcMessage for one Device to the pipe server when a
 * GetMessageLogRequest is dispatched.
 */
using System.Text.Json;
using MediatR;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests;

/// <summary>
/// Args here is the Device itself; the handler serializes it into the message's Args list.
/// </summary>
public record GetMessageLogRequest(Device Args) : IRequest;

internal class GetMessageLogRequestHandler(DorriRoUiPipeServer ipc) : IRequestHandler<GetMessageLogRequest>
{
    private readonly DorriRoUiPipeServer _ipc = ipc;

    public async Task Handle(GetMessageLogRequest request, CancellationToken cancellationToken)
    {
        var ipcRequest = new IpcMessage
        {
            Kind = "find_message_log",
            Args = [JsonSerializer.Serialize(request.Args)]
        };
        
        await _ipc.Write(ipcRequest, cancellationToken);
    }

}
