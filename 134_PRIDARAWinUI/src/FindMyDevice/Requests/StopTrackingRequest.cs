/*
 * Sends a stop_finder command for one device: the handler serializes the request's Device with
 * System.Text.Json and writes it through the injected pipe server.
 */
using System.Text.Json;

using MediatR;
using Serilog;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests
{
    public record StopTrackingRequest(Device Device) : IRequest
    {
    }

    internal class StopTrackingRequestHandler : IRequestHandler<StopTrackingRequest>
    {
        private readonly DorriRoUiPipeServer _ipc;

        public StopTrackingRequestHandler(DorriRoUiPipeServer ipc)
        {
            _ipc = ipc;
        }

        public async Task Handle(StopTrackingRequest request, CancellationToken cancellationToken)
        {
            await _ipc.Write(new IpcMessage
            {
                Kind = "stop_finder",
                Args = [JsonSerializer.Serialize<Device>(request.Device)],
            }, cancellationToken);
        }
    }
}
