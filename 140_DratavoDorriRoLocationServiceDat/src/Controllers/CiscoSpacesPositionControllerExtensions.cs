/*
 * Rewrites each notification's X, Y and Z in place into the internal unit of measurement and then
 * tags the coordinate with that unit; the request overload just hands its Notifications to the
 * collection overload.
 */
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Models;
using Dratavo.DorriRo.LocationService.Framework.Core;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Controllers;

internal static class CiscoSpacesPositionControllerExtensions
{
    internal static void ToInternalUom(this CiscoSpacesPositionUpdateRequest request)
    {
        ToInternalUom(request.Notifications);
    }

    internal static void ToInternalUom(this IEnumerable<CiscoSpacesEvent> request)
    {
        foreach (var evt in request)
        {
            // Null events, missing coordinates, a null unit and the Default unit are all skipped,
            // so only coordinates tagged with another unit are rescaled.
            if (evt?.LocationCoordinate?.Unit is null or Framework.Contracts.Locations.UnitOfMeasurement.Default)
                continue;

            evt.LocationCoordinate.X = UnitConverter.Convert(evt.LocationCoordinate.X, evt.LocationCoordinate.Unit.Value);
            evt.LocationCoordinate.Y = UnitConverter.Convert(evt.LocationCoordinate.Y, evt.LocationCoordinate.Unit.Value);
            evt.LocationCoordinate.Z = UnitConverter.Convert(evt.LocationCoordinate.Z, evt.LocationCoordinate.Unit.Value);
            evt.LocationCoordinate.Unit = UnitConverter.InternalUom;
        }
    }
}
