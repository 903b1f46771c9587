/*
 * Wraps a Geolocator in two ways. It re-raises each position update through its own event, and it
 * offers a one-shot read that returns latitude and longitude, or null when the read fails.
 */
using Microsoft.Extensions.Logging;

using Windows.Devices.Geolocation;

using PRIDARA.WinUI.FindMyDevice.Models;

namespace PRIDARA.WinUI.FindMyDevice.Helpers;

internal class LocationService
{
    private readonly Geolocator _geoLocator;
    private readonly ILogger<LocationService> _logger;

    public event Action<Geoposition>? PositionChanged;

    public LocationService(ILogger<LocationService> logger, Geolocator geoLocator)
    {
        _logger = logger;
        _geoLocator = geoLocator;

        // Subscribing in the constructor forwards updates for as long as this service and the
        // injected Geolocator live.
        _geoLocator.PositionChanged += OnPositionChanged;
    }

    private void OnPositionChanged(Geolocator sender, PositionChangedEventArgs args)
    {
        PositionChanged?.Invoke(args.Position);
    }

    public async Task<Coordinate?> GetCurrentPositionAsync()
    {
        try
        {
            // A cached fix up to 5 seconds old is accepted, and the method waits at most 5 seconds
            // for a new one.
            var position = await _geoLocator.GetGeopositionAsync(
                maximumAge: TimeSpan.FromSeconds(5),
                timeout: TimeSpan.FromSeconds(5)
            );
            return new Coordinate(position.Coordinate.Latitude, position.Coordinate.Longitude);
        }
        catch (UnauthorizedAccessException)
        {
            // A refused location permission is logged and reported as null, so callers see the
            // same result as for any other failure.
            _logger.LogError("Access denied for location");
            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError("Unable to compute location: {Message}", ex.Message);
            return null;
        }
    }
}
