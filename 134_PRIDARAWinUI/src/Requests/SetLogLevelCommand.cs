/*
 * Handling the command forwards the requested log level to the injected pipe server as a
 * "set_log_level" message.
 */
using MediatR;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.Requests;

public record SetLogLevelCommand : IRequest
{
    public required string LogLevel;
}



internal class SetLogLevelCommandHandler : IRequestHandler<SetLogLevelCommand>
{
    private readonly DorriRoUiPipeServer _ipc;

    public SetLogLevelCommandHandler(DorriRoUiPipeServer ipc)
    {
        _ipc = ipc;
    }

    public async Task Handle(SetLogLevelCommand request, CancellationToken cancellationToken)
    {

        var ipcMessage = new IpcMessage
        {
            Kind = "set_log_level",
            Args = [request.LogLevel]
        };

        await _ipc.Write(ipcMessage, cancellationToken);

    }
}
