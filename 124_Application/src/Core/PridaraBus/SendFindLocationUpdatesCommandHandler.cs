/*
 * Handles the location-update command by taking the first location the external API yields and
 * sending one "map_location_data" message through the connection. The payload is a two-element
 * coordinate list, with the device's position first and the hunting device's position second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using Domain.ValueObjects;
using MediatR;

namespace Application.Core.PridaraBus;

internal class SendFindLocationUpdatesCommandHandler : IRequestHandler<SendFindLocationUpdatesCommand>
{
    private readonly IPridaraConnection _pipe;
    private readonly IExternalApi<LocationInfo> _locationApi;

    public SendFindLocationUpdatesCommandHandler(IPridaraConnection pipe, IExternalApi<LocationInfo> locationApi)
    {
        _pipe = pipe;
        _locationApi = locationApi;
    }

    public async Task Handle(SendFindLocationUpdatesCommand request, CancellationToken cancellationToken)
    {
        // The API is fetched on every call, even when the request already carries a device
        // location. The result is null when nothing is yielded, so the fallback below can also be
        // null.
        LocationInfo? location = await _locationApi.Fetch().FirstOrDefaultAsync(cancellationToken);

        IpcMessage ipcMessage = new IpcMessage
        {
            Kind = "map_location_data",
            Data = new List<Coordinate>
            {
                request.DeviceLocation ?? location?.Coordinate,
                request.HuntingDeviceLocation
            }
        };
        await _pipe.Write(ipcMessage, cancellationToken);
    }
}
