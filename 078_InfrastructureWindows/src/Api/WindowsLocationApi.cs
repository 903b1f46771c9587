/*
 * Reports the device's geographic position as a one-item async stream. Each Fetch starts a
 * background position request and at once yields whatever an earlier request stored in _location.
 * The first call therefore yields nothing, and later calls return the previous result. GetLocation
 * overwrites the shared _location field on success and sets it to null on any failure.
 */
using System.Runtime.CompilerServices;

namespace Infrastructure.Windows.Api;

public sealed class WindowsLocationApi(
    ILogger<WindowsLocationApi> logger,
    Geolocator geoLocator
) : IExternalApi<LocationInfo>
{
    private readonly ILogger<WindowsLocationApi> _logger = logger;
    private readonly Geolocator _geoLocator = geoLocator;
    private LocationInfo? _location;

    public async IAsyncEnumerable<LocationInfo> Fetch()
    {
        // The task is not awaited, so its result reaches _location only after this call has moved
        // on.
        _ = Task.Run(GetLocation);
        if (_location is not null)
            yield return _location;
        await Task.CompletedTask;
    }

    private async Task GetLocation()
    {
        try
        {
            // Accepts a cached position up to one minute old and gives up after five seconds.
            var geoPosition = await _geoLocator.GetGeopositionAsync(
                TimeSpan.FromMinutes(1),
                TimeSpan.FromSeconds(5)
            );
            _location = new LocationInfo
            {
                Coordinate = new Coordinate(
                    geoPosition.Coordinate.Latitude,
                    geoPosition.Coordinate.Longitude
                ),
                SpeedMetersPerSecond = geoPosition.Coordinate.Speed,
                Accuracy = geoPosition.Coordinate.Accuracy,
                Provider = geoPosition.Coordinate.PositionSource.ToString(),
            };
        }
        catch (UnauthorizedAccessException)
        {
            _logger.LogError("Access denied for location");
            _location = null;
        }
        catch (Exception e)
        {
            _logger.LogError("Unable to compute location: {Message}", e.Message);
            _location = null;
        }
    }
}
