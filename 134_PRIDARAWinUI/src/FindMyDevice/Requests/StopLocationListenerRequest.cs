/*
 * Handles a field-less MediatR request by writing one IPC message of kind stop_location_listener
 * through the injected pipe server, forwarding the cancellation token.
 */
using MediatR;
using Serilog;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests
{
    public record StopLocationListenerRequest : IRequest
    {
    }

    internal class StopLocationListenerRequestHandler : IRequestHandler<StopLocationListenerRequest>
    {
        private readonly DorriRoUiPipeServer _ipc;

        public StopLocationListenerRequestHandler(DorriRoUiPipeServer ipc)
        {
            _ipc = ipc;
        }

        public async Task Handle(StopLocationListenerRequest request, CancellationToken cancellationToken)
        {
            // Nothing is caught here, so an exception from Write reaches the MediatR caller.
            await _ipc.Write(new IpcMessage
            {
                Kind = "stop_location_listener",
            }, cancellationToken);
        }
    }
}
