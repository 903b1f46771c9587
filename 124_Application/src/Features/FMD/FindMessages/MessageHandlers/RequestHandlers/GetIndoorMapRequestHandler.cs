/*
 * Handles an indoor map request by replying with a GetFloor message over the comm channel. The
 * reply carries the request's session id, the device id from the MobiControl configuration and the
 * floor's location image id.
 */
using Application.Core.MobiControl;
using Application.Features.FMD.Contracts.Outgoing;
using Application.Features.FMD.Controllers;
using Application.Features.FMD.FindMessages;
using Application.Features.FMD.IndoorMapQR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

internal class GetIndoorMapRequestHandler : IRequestHandler<GetIndoorMapRequest>
{
    private readonly FindCommMessenger _comm;
    private readonly ISender _sender;

    public GetIndoorMapRequestHandler(FindCommMessenger comm, ISender sender)
    {
        _comm = comm;
        _sender = sender;
    }
    public async Task Handle(GetIndoorMapRequest request, CancellationToken cancellationToken)
    {
        // The configuration is fetched before the floor check, so the query runs even when no
        // message is sent.
        var mcConfig = await _sender.Send(new GetMobiControlConfigQuery(), cancellationToken);
        // Without both a device and a floor in the response, the handler finishes without sending
        // anything.
        if (request.Response.Device != null && request.Response.Device.Floor != null) {
            var getFloorData = new GetFloorReq()
            {
                Type = "GetFloor",
                SessionId = request.Response.SessionId,
                DeviceId = mcConfig.DeviceId,
                LocationImageId = request.Response.Device.Floor.LocationImageId
            };
            // Any failure from the comm send propagates to the caller of Handle.
            await _comm.SendFindMessage(getFloorData);
        }
    }
}
