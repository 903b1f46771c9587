/*
 * Pairs a smart object placement with an optional, settable geographic point.
 */
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Models;

public record LocationSmartObjectPlacementModel(SmartObjectPlacementModel Placement)
{
    public Point? GeoLocation { get; set; }
}
