/*
 * Writes a LostDeviceAction, serialized to JSON, to the pipe server as an fmd_action IpcMessage.
 */
using System.Text.Json;
using MediatR;
using PRIDARA.WinUI.FindMyDevice.Pages.Track;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests;

internal class SendActionRequest(LostDeviceAction Args) : IRequest
{
    /// <summary>
    /// Unlike the record requests, this is a class, so Args is only a constructor parameter;
    /// Actions is what the handler serializes.
    /// </summary>
    public LostDeviceAction Actions { get; init; } = Args;
}

internal class SendtActionRequestHandler(DorriRoUiPipeServer ipc) : IRequestHandler<SendActionRequest>
{
    private readonly DorriRoUiPipeServer _ipc = ipc;

    public async Task Handle(SendActionRequest request, CancellationToken cancellationToken)
    {
        var ipcRequest = new IpcMessage
        {
            Kind = "fmd_action",
            Args = [JsonSerializer.Serialize(request.Actions)]
        };
        
        await _ipc.Write(ipcRequest, cancellationToken);

    }
}
