/*
 * MediatR request whose Execute flag tells MapLocator whether to send map location updates. True
 * starts listening: a first location is fetched and changes are subscribed to. False stops
 * listening.
 */
using Application.Features.FMD.Helpers;
using MediatR;

namespace Application.Features.FMD.Services;

public record MapListenerRequest(bool Execute) : IRequest;

internal class MapListenerRequestHandler : IRequestHandler<MapListenerRequest>
{
    private readonly MapLocator _mapLocator;

    public MapListenerRequestHandler(MapLocator mapLocator)
    {
        _mapLocator = mapLocator;
    }

    public async Task Handle(MapListenerRequest request, CancellationToken cancellationToken)
    {
        if (request.Execute)
        {
            await _mapLocator.StartListening();
            return;
        }
        await _mapLocator.StopListening();
    }
}
