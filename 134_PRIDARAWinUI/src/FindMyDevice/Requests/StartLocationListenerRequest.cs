/*
 * Handles a field-less MediatR request by writing one IPC message of kind start_location_listener
 * to the injected pipe server, passing the caller's cancellation token through.
 */
using MediatR;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests
{
    public record StartLocationListenerRequest : IRequest
    {
    }

    internal class StartLocationListenerRequestHandler : IRequestHandler<StartLocationListenerRequest>
    {
        private readonly DorriRoUiPipeServer _ipc;

        public StartLocationListenerRequestHandler(DorriRoUiPipeServer ipc)
        {
            _ipc = ipc;
        }

        public async Task Handle(StartLocationListenerRequest request, CancellationToken cancellationToken)
        {
            // The message sets only Kind and carries no Args.
            await _ipc.Write(new IpcMessage
            {
                Kind = "start_location_listener",
            }, cancellationToken);
        }
    }
}
