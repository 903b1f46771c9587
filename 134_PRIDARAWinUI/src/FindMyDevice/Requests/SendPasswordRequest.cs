/*
 * Passes a password to the pipe server as an fmd_password IpcMessage.
 */
using MediatR;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests;

internal class SendPasswordRequest : IRequest
{
    /// <summary>
    /// The required modifier forces callers to set it; the handler puts it in Args as is,
    /// unserialized.
    /// </summary>
    internal required string Password { get; set; }
}

internal class SendPasswordRequestHandler(DorriRoUiPipeServer ipc) : IRequestHandler<SendPasswordRequest>
{
    private readonly DorriRoUiPipeServer _ipc = ipc;

    public async Task Handle(SendPasswordRequest request, CancellationToken cancellationToken)
    {
        var ipcRequest = new IpcMessage
        {
            Kind = "fmd_password",
            Args = [request.Password]
        };
        
        await _ipc.Write(ipcRequest, cancellationToken);
    }
}
