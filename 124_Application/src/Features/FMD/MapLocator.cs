/*
 * Pushes the device's own location to the map. StartListening subscribes to location events,
 * fetches the first available coordinate and sends it as a SendLocationForMapCommand, then
 * forwards each later change through the same command. StopListening detaches the handler and
 * unsubscribes, so the two are meant to be called as a pair.
 */
using Application.Abstractions;
using Application.Core.PridaraBus;
using Application.Features.FMD.Controllers;
using Domain.ValueObjects;
using MediatR;

namespace Application.Features.FMD
{
    public class MapLocator(
        ISender sender,
        IExternalApi<LocationInfo> locationApi,
        IEventApi<LocationInfo> locationEventApi)
    {
        private readonly ISender _sender = sender;
        private readonly IExternalApi<LocationInfo> _locationApi = locationApi;
        private readonly IEventApi<LocationInfo> _locationEventApi = locationEventApi;

        public async Task StartListening()
        {
            await _locationEventApi.Subscribe(CancellationToken.None);

            // Get Latest Coordinate
            var currentLocation = await _locationApi.Fetch().FirstOrDefaultAsync();

            // The change handler is attached only when an initial coordinate was fetched;
            // otherwise later events are not forwarded.
            if (currentLocation is not null)
            {
                await _sender.Send(new SendLocationForMapCommand(currentLocation));
                // Subscribe to location change event

                _locationEventApi.EmitEvent += OnLocationChange;
            }
        }
        public async Task StopListening()
        {
            // UnSubscribe to location change event
            _locationEventApi.EmitEvent -= OnLocationChange;
            await _locationEventApi.UnSubscribe(CancellationToken.None);
        }
        private async void OnLocationChange(object? sender, Common.EventDataArgs<LocationInfo> args)
        {
            await _sender.Send(new SendLocationForMapCommand(args.Info));
        }
    }
}
