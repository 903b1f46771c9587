/*
 * Handles TrkStart responses for a hunt, using the session cache and the hunting device id. A
 * Start response carrying device info first forwards map credentials or turns the map listener
 * off. It then reconciles the last location with the session and sends the device info on,
 * requesting an indoor map first when a floor is given. A Track response carrying locations
 * updates the session and finder with each location that parses, then sends both, possibly null,
 * onward.
 */
using Application.Core.PridaraBus;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Services;
using Domain.ValueObjects;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.ResponseHandlers;

public record FindTrackStartResponse(TrkStartResp Response) : IRequest;

internal class FindTrackStartResponseHandler(
    PridaraFinder finder,
    ISender sender,
    FindSessionCache cache) : IRequestHandler<FindTrackStartResponse>
{
    public async Task Handle(FindTrackStartResponse request, CancellationToken cancellationToken)
    {
        FindSession session = cache.GetFindSession(request.Response.HuntingDeviceId);

        // If the response object is not the subtype that matches its command, it falls through
        // both cases and nothing is sent.
        switch (request.Response.Command)
        {
            case TrkStartReq.TrkStartCmd.Start when request.Response is TrkStartDeviceInfoResp devInfoResponse:
                await SendMapCredentials(devInfoResponse.MapCred);
                await UpdateFindDeviceInfo(devInfoResponse);
                break;

            case TrkStartReq.TrkStartCmd.Track when request.Response is TrkStartLocationResp locationResponse:
                await UpdateLocations(
                    session,
                    locationResponse.HuntingDeviceLocation,
                    locationResponse.DeviceLocation);
                break;
        }
    }

    private async Task SendMapCredentials(MapCredData? data)
    {
        if (data is null)
        {
            await sender.Send(new MapListenerRequest(false));
            return;
        }

        // Both Key and ClientId must be non-empty. Otherwise, as with no data, a
        // MapListenerRequest(false) is sent instead of credentials.
        if (!string.IsNullOrEmpty(data.Key) && !string.IsNullOrEmpty(data.ClientId))
        {
            await sender.Send(new SendMapCredentialsCommand(data));
        }
        else
        {
            await sender.Send(new MapListenerRequest(false));
        }
    }

    private async Task UpdateLocations(FindSession session, string? huntingDeviceLocation, string? deviceLocation)
    {
        Coordinate? missingDevLocation = null;

        if (Coordinate.TryParse(huntingDeviceLocation, out Coordinate? huntingDevLocation))
        {
            session.MissingDevice.LastLocation = huntingDeviceLocation;
            finder.UpdateHuntingDeviceLocation(huntingDevLocation!);
            missingDevLocation = huntingDevLocation;
        }

        Coordinate? hunterDevLocation = null;

        if (!string.IsNullOrEmpty(deviceLocation) && Coordinate.TryParse(deviceLocation, out Coordinate? devLocation))
        {
            session.HunterDevice.LastLocation = deviceLocation;
            await finder.UpdateDeviceLocation(devLocation!);
            hunterDevLocation = devLocation;
        }

        // This is sent even when neither string parsed, in which case both coordinates are null.
        await sender.Send(new SendFindLocationUpdatesCommand(missingDevLocation, hunterDevLocation));
    }

    private async Task UpdateFindDeviceInfo(TrkStartDeviceInfoResp response)
    {
        FindSession session = cache.GetFindSession(response.HuntingDeviceId);

        // Fills an empty reported location from the session, or stores a reported location into
        // the session, so afterward both hold the same value.
        if (string.IsNullOrEmpty(response.Device.LastLocation))
        {
            response.Device.LastLocation = session.MissingDevice.LastLocation;
        }
        else
        {
            session.MissingDevice.LastLocation = response.Device.LastLocation;
        }

        if (response.Device.Floor is not null)
        {
            await sender.Send(new RequestHandlers.GetIndoorMapRequest(response));
        }

        await sender.Send(new SendFindDeviceInfoResponseCommand(response));
    }
}
