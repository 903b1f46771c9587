/*
 * Turns Geolocator position-change events into EmitEvent notifications for as long as Listen runs.
 * Listen attaches the handler, waits until the token is cancelled, then detaches it in finally.
 * Subscribe and UnSubscribe do nothing. Each reading becomes a LocationInfo, and OnPositionChange
 * forwards it only when its coordinate differs from the last one forwarded.
 */
namespace Infrastructure.Windows.Api;

internal sealed class WindowsLocationEventApi(Geolocator geolocator)
    : IEventApi<LocationInfo>
{
    private readonly Geolocator _geoLocator = geolocator;
    /// <summary>
    /// Coordinate of the last forwarded event; it is null until the first event, so the first
    /// reading is always emitted.
    /// </summary>
    private Coordinate? lastcoordinate;
    public event EventHandler<EventDataArgs<LocationInfo>>? EmitEvent;

    public Task Subscribe(CancellationToken token)
    {
        return Task.CompletedTask;
    }

    public async Task Listen(CancellationToken token)
    {
        _geoLocator.PositionChanged += _geoLocator_PositionChanged;
        try
        {
            // Task.Delay(-1) waits with no time limit and ends only by throwing on cancellation,
            // which still runs the finally block.
            while (!token.IsCancellationRequested)
                await Task.Delay(-1, token);
        }
        finally
        {
            _geoLocator.PositionChanged -= _geoLocator_PositionChanged;
        }
    }

    public Task UnSubscribe(CancellationToken token)
    {
        return Task.CompletedTask;
    }

#pragma warning disable IDE1006 // Naming Styles
    private void _geoLocator_PositionChanged(
        Geolocator sender,
        PositionChangedEventArgs args
    )
    {
        OnPositionChange(
            new LocationInfo
            {
                Coordinate = new Coordinate(
                    args.Position.Coordinate.Latitude,
                    args.Position.Coordinate.Longitude
                ),
                SpeedMetersPerSecond = args.Position.Coordinate.Speed,
                Accuracy = args.Position.Coordinate.Accuracy,
                Provider = args.Position.Coordinate.PositionSource.ToString(),
            }
        );
    }
#pragma warning restore IDE1006 // Naming Styles

    private void OnPositionChange(LocationInfo location)
    {
        // A reading whose coordinate equals the last one (compared with !=) is dropped even if its
        // speed or accuracy changed.
        if (
            lastcoordinate is null
            || lastcoordinate != location.Coordinate
        )
        {
            lastcoordinate = location.Coordinate;
            EmitEvent?.Invoke(this, new EventDataArgs<LocationInfo>(location));
        }
    }
}
