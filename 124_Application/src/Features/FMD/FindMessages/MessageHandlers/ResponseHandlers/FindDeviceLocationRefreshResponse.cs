using Application.Abstractions;
using Application.Features.FMD.Contracts.Outgoing;
using Domain.ValueObjects;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.ResponseHandlers;

public record FindDeviceLocationRefreshResponse(TrkStartReq Request) : IRequest;

internal class FindDeviceLocationRefreshResponseHandler : IRequestHandler<FindDeviceLocationRefreshResponse>
{
    private readonly FindCommMessenger _comm;
    private readonly IExternalApi<LocationInfo> _locationApi;

    public FindDeviceLocationRefreshResponseHandler(FindCommMessenger comm,
        IExternalApi<LocationInfo> locationApi)
    {
        _comm = comm;
        _locationApi = locationApi;
    }

    public async Task Handle(FindDeviceLocationRefreshResponse request, CancellationToken cancellationToken)
    {
        // With no location available, hloc is sent as "".
        var locationInfo = await _locationApi.Fetch().FirstOrDefaultAsync(cancellationToken);

        var initReq = request.Request;

        // Command 3 marks a location-refresh reply. Header fields echo the request.
        var resp = new TrkStartLocationResp()
        {
            Type = initReq.Type,
            Mode = "resp",
            Status = initReq.Status,
            SessionId = initReq.SessionId,
            State = initReq.State,
            DeviceId = initReq.DeviceId,
            HuntingDeviceId = initReq.HuntingDeviceId,
            Command = 3,
            HuntingDeviceLocation = locationInfo is not null ? $"{locationInfo.Coordinate}" : string.Empty
        };

        // Only a TrkStartLocationReq carries the lost device's position. The three position fields
        // are copied together, and only when DeviceLocation is non-empty; otherwise all three stay
        // "".
        if (initReq is TrkStartLocationReq locReq)
        {
            if (!string.IsNullOrEmpty(locReq.DeviceLocation))
            {
                resp.DeviceLocation = locReq.DeviceLocation;
                resp.DeviceFloorId = locReq.DeviceFloorId;
                resp.DeviceFloorImageId = locReq.DeviceFloorImageId;
            }
        }

        await _comm.SendFindMessage(resp);
    }
}
