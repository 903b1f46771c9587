/*
 * Fills in a device's GPS coordinate from its floor position when it has none. Exits and devices
 * that already have a usable coordinate pass straight on. A missing floor or missing reference
 * points stops the chain. Otherwise the position's point is converted with the floor's converter.
 */
using Microsoft.Extensions.Logging;

using NetTopologySuite.Geometries;

using Dratavo.DorriRo.LocationService.Framework.Core;
using Dratavo.DorriRo.LocationService.Framework.Geometry;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Pipeline;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing;

/// <summary>
/// Assigns position coordinates to device according to it actual position relative to a floor and entering exit event.
/// if GPSCoordinates is not valid calculates GPSCoordinates using the floor's transformation
/// </summary>
internal class GetGeoCoordinateStep(ILogger<GetGeoCoordinateStep> logger) : IPipelineStep<DeviceProcessingContext>
{
    private readonly ILogger<GetGeoCoordinateStep> _logger = logger;

    /// <summary>
    /// Assigns given device GPSCoordinates
    /// </summary>
    /// <param name="context">The device to handle</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>true if should continue processing chain, false otherwise</returns>
    public Task<bool> Process(DeviceProcessingContext context, CancellationToken cancellationToken)
    {
        // Exit transitions need no coordinate, so returning true lets later steps handle them
        // unchanged.
        if (context.TransitionType == DeviceTransitionType.Outside)
        {
            _logger.LogTrace(
                "Ignoring GetGeoCoordinateStep for Exit for Device {DeviceMac}", context.Device.MacAddress);
            return Task.FromResult(true);
        }

        // An existing coordinate with neither axis NaN is kept, so a value set earlier is not
        // overwritten.
        if (IsGeoCoordinateValid(context.Device.Position.GeoCoordinate))
        {
            _logger.LogTrace(
                "Skipping GetGeoCoordinateStep as Device {DeviceMac} already has coordinates", context.Device.MacAddress);
            return Task.FromResult(true);
        }

        // Returning false ends processing for this device, because there is nothing to convert
        // against.
        if (context.Floor is null)
        {
            _logger.LogError("No Floor configured for device with InternalFloorId: {FloorId}",
                             context.Device.InternalFloorId);
            return Task.FromResult(false);
        }

        if (!HasGeolocation(context))
        {
            _logger.LogError(
                "There are no locations with their location points correctly configured");
            return Task.FromResult(false);
        }

        // The orientation flag is copied onto the context's floor before conversion so the
        // converter follows the device's coordinate system.
        context.Floor.LeftOriented = context.Device.Position.IsCoordinateSystemLeftOriented;
        context.Device.Position.GeoCoordinate = GetGeoCoordinate(context, context.Floor);

        return Task.FromResult(true);
    }

    private static GpsCoordinate GetGeoCoordinate(DeviceProcessingContext context, FloorWithTransformation location)
    {
        return location.Converter.ToGeoLocation(context.Device.Position.TimedPosition.Point);
    }

    private static bool HasGeolocation(DeviceProcessingContext context)
    {
        // All four reference points, two geographic and two geometric, must be non-empty for the
        // conversion to be set up.
        return context.Floor is not null && !context.Floor.GeoLocationPoint1.IsEmpty &&
            !context.Floor.GeoLocationPoint2.IsEmpty && !context.Floor.GeometryPoint1.IsEmpty &&
            !context.Floor.GeometryPoint2.IsEmpty;
    }

    private static bool IsGeoCoordinateValid(GpsCoordinate gpsCoordinate)
    {
        // A null coordinate counts as invalid, as does NaN on either axis; e.g. latitude 52.1 with
        // a NaN longitude leads to conversion.
        return gpsCoordinate is not null && !double.IsNaN(gpsCoordinate.Latitude)
            && !double.IsNaN(gpsCoordinate.Longitude);
    }
}
