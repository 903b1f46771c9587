/*
 * Sends the device's location to the map through MediatR. StartListening fetches one location,
 * sends it as a SendLocationForMapCommand, then subscribes so that each later location event is
 * sent the same way; StopListening removes that subscription. If the fetch yields nothing, no
 * command is sent and nothing is subscribed.
 */
using Application.Abstractions;
using Application.Common;
using Application.Core.PridaraBus;
using Domain.ValueObjects;
using MediatR;

namespace Application.Features.FMD.Helpers;

public class MapLocator
{
    private readonly ISender _sender;
    private readonly IExternalApi<LocationInfo> _locationApi;
    private readonly IEventApi<LocationInfo> _locationEventApi;
    public MapLocator(ISender sender, IExternalApi<LocationInfo> locationApi, IEventApi<LocationInfo> locationEventApi)
    {
        _sender = sender;
        _locationApi = locationApi;
        _locationEventApi = locationEventApi;
    }
    public async Task StartListening()
    {
        var location = await _locationApi.Fetch().FirstOrDefaultAsync();
        if (location is not null)
        {
            await _sender.Send(new SendLocationForMapCommand(location));
            // Each successful StartListening adds the handler once more, and one StopListening
            // removes only one of them.
            _locationEventApi.EmitEvent += OnLocationChange;
        }
    }

    public async Task StopListening()
    {
        _locationEventApi.EmitEvent -= OnLocationChange;
    }

    private async void OnLocationChange(object? sender, EventDataArgs<LocationInfo> args)
    {
        await _sender.Send(new SendLocationForMapCommand(args.Info));
    }
}
