/*
 * Carries one access point with the building name, floor name and planar position where it sits,
 * as a single flat record for bulk transfer.
 */
using System.Text.Json.Serialization;

using NetTopologySuite.Geometries;

using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjectPlacement;
using Dratavo.DorriRo.LocationService.Framework.Contracts.SmartObjects;

namespace Dratavo.DorriRo.LocationService.Database.Access.AccessPoints;

public record AccessPointBulkDataModel
{
    public required string BuildingName { get; set; }

    public required string FloorName { get; set; }

    /// <summary>
    /// Serialized through a custom point converter; it stays an empty point when no position is
    /// given.
    /// </summary>
    [JsonConverter(typeof(EuclideanPointJsonConverter))]
    public Point Position { get; set; } = Point.Empty;

    public required AccessPointDataModel AccessPointData { get; set; }
}
