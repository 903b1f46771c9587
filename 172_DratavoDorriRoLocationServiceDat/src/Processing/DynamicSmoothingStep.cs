using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline;
using Dratavo.DorriRo.LocationService.Framework.Geometry;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

/// <summary>
/// Replaces a new position that lies within the configured radius of the cached one with the cached
/// point, so small jitter does not move the device.
/// </summary>
internal sealed class DynamicSmoothingStep : IPipelineStep<DeviceProcessingContext>
{
    private DynamicSmoothingOptions _options;

    private readonly IDevicePositionCache _cache;

    private readonly ILogger<DynamicSmoothingStep> _logger;

    public DynamicSmoothingStep(
        IDevicePositionCache cache,
        IOptionsMonitor<DynamicSmoothingOptions> options,
        ILogger<DynamicSmoothingStep> logger)
    {
        _cache = cache;
        _options = options.CurrentValue;
        // Options can change at runtime; the new value is picked up on the next call to Process.
        options.OnChange(x => _options = x);
        _logger = logger;
        if (_options.IsEnabled)
        {
            _logger.LogDebug("Smoothing is switched on");
        }
        else
        {
            _logger.LogDebug("Smoothing is switched off");
        }
    }

    /// <summary>
    /// Signals to add the position to the cache according its timestamp
    /// or to continue without putting to the cache.
    /// </summary>
    public Task<bool> Process(DeviceProcessingContext context, CancellationToken cancellationToken)
    {
        // Exits and disabled smoothing pass through unchanged, returning true so processing
        // continues.
        if (!_options.IsEnabled || context.TransitionType is DeviceTransitionType.Outside)
        {
            return Task.FromResult(true);
        }

        var positionCurrent = context.Device.Position.TimedPosition;

        // the only available position that comes from the cache is the latest
        var devicePreviousPosition = _cache.GetAllDevicePositions(context.Device.InternalFloorId, context.Device.MacAddress).LastOrDefault();

        if (devicePreviousPosition is null)
        {
            _logger.LogDebug(
                "No previous position for device {MacAddress}, it will be kept intact",
                context.Device.MacAddress);

            return Task.FromResult(true);
        }

        if (devicePreviousPosition.TimedPosition == positionCurrent)
        {
            _logger.LogTrace("Device {MacAddress} measurement is repeated and will be skipped",
                context.Device.MacAddress);
            // Returning false stops the chain for an exact repeat, so it is not cached again.
            return Task.FromResult(false);
        }

        // An older measurement is passed on as is rather than compared with a newer cached point.
        if (devicePreviousPosition.TimedPosition.At > positionCurrent.At)
        {
            _logger.LogTrace("Device {MacAddress} measurement is out of order", context.Device.MacAddress);
            return Task.FromResult(true);
        }

        // If the new position is outside the provided area relative to the previous
        if (!devicePreviousPosition.TimedPosition.Point.IsNear(positionCurrent.Point, _options.Radius))
        {
            _logger.LogTrace("Device {MacAddress} measurement will be kept intact", context.Device.MacAddress);

            return Task.FromResult(true);
        }

        // update the previous position with the new timestamp
        // to establish a start of the next area
        _logger.LogTrace("Device {MacAddress} measurement will be smoothed", context.Device.MacAddress);
        // The cached point keeps its place but takes the new timestamp in a copy, so the cached
        // position stays the previous one until the cache step stores the copy as the next anchor.
        // update the current position
        context.Device.Position = devicePreviousPosition with { TimedPosition = new(devicePreviousPosition.TimedPosition.Point, positionCurrent.At) };

        // True here lets the smoothed position continue down the chain.
        return Task.FromResult(true);
    }
}
