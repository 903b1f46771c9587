/*
 * Maps floor contracts to and from the location entity, and converts between NetTopologySuite
 * points and plain coordinate tuples. Missing coordinates are represented as NaN on the tuple side
 * and as an empty Point on the geometry side, so a missing value stays missing when it is
 * converted either way. The remaining helpers act on an IDbContext. They queue locations for
 * deletion and then move the default flag of each affected building to a surviving floor. They
 * also bulk-delete buildings that no location references any longer.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using NetTopologySuite.Geometries;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.Locations;

internal static class LocationExtensions
{
    /// <summary>
    /// When original is given, that tracked entity is updated in place rather than copied. A null
    /// Description or ModifiedBy on the floor keeps the entity's existing value.
    /// </summary>
    public static LocationDataModel ToDataModel(this Floor floor, LocationDataModel? original = null)
    {
        LocationDataModel dataModel = original ?? new LocationDataModel();

        dataModel.Id = floor.Id;
        dataModel.Name = floor.Name;
        dataModel.Description = floor.Description ?? dataModel.Description;
        dataModel.FloorLevel = floor.FloorLevel;
        dataModel.IsDefault = floor.IsDefault;
        dataModel.ModifiedBy = floor.ModifiedBy ?? dataModel.ModifiedBy;
        if (original is null)
        {
            // On a new entity CreatedBy falls back to ModifiedBy, and CreatedDate copies whatever
            // ModifiedDate the fresh entity holds. The floor's building is attached as is and
            // given the same audit values.
            dataModel.CreatedBy = floor.CreatedBy ?? dataModel.ModifiedBy;
            dataModel.CreatedDate = dataModel.ModifiedDate;
            dataModel.Building = floor.Building;
            dataModel.Building.CreatedBy = dataModel.CreatedBy;
            dataModel.Building.CreatedDate = dataModel.CreatedDate;
            dataModel.Building.ModifiedBy = dataModel.ModifiedBy;
        }
        else if (dataModel.Building.Name != floor.Building.Name ||
                 dataModel.Building.BuildingTypeId != floor.Building.BuildingTypeId)
        {
            // On update the tracked building is only touched when its name or type differs, so an
            // unchanged building keeps its ModifiedBy.
            dataModel.Building.Name = floor.Building.Name;
            dataModel.Building.BuildingTypeId = floor.Building.BuildingTypeId;
            dataModel.Building.ModifiedBy = dataModel.ModifiedBy;
        }

        dataModel.GeoLocationPoint1 = floor.GeoLocationPoint1;
        dataModel.GeoLocationPoint2 = floor.GeoLocationPoint2;
        dataModel.GeometryPoint1 = floor.GeometryPoint1;
        dataModel.GeometryPoint2 = floor.GeometryPoint2;

        if (floor.DataProviderId is null)
        {
            // Manual locations must have ids cleared in case the user changed provider
            dataModel.IncomingId = string.IsNullOrWhiteSpace(floor.FloorReference.IncomingId)
                ? null
                : floor.FloorReference.IncomingId;
            dataModel.OutgoingId = string.IsNullOrWhiteSpace(floor.FloorReference.OutgoingId)
                ? null
                : floor.FloorReference.OutgoingId;
        }
        else
        {
            // Provider-backed locations keep their references exactly as given, including empty
            // strings.
            dataModel.IncomingId = floor.FloorReference.IncomingId;
            dataModel.OutgoingId = floor.FloorReference.OutgoingId;
        }

        dataModel.LocationImageId = floor.LocationImageId;
        dataModel.DataProviderId = floor.DataProviderId;
        return dataModel;
    }

    /// <summary>
    /// Null references come back as empty strings, the reverse of the manual branch in ToDataModel.
    /// The explicit casts require each stored geometry to be a Point or null.
    /// </summary>
    [return: NotNullIfNotNull(nameof(dataModel))]
    public static Floor? ToFloor(this LocationDataModel? dataModel)
    {
        if (dataModel is null)
        {
            return null;
        }

        return new Floor
        {
            Id = dataModel.Id,
            Name = dataModel.Name,
            Description = dataModel.Description,
            LocationImageId = dataModel.LocationImageId,
            DataProviderId = dataModel.DataProviderId,
            Building = dataModel.Building,
            FloorLevel = dataModel.FloorLevel,
            IsDefault = dataModel.IsDefault,
            FloorReference = new FloorReference()
            {
                IncomingId = dataModel.IncomingId ?? string.Empty,
                OutgoingId = dataModel.OutgoingId ?? string.Empty,
            },
            GeometryPoint1 = (Point)dataModel.GeometryPoint1,
            GeometryPoint2 = (Point)dataModel.GeometryPoint2,
            GeoLocationPoint1 = (Point)dataModel.GeoLocationPoint1,
            GeoLocationPoint2 = (Point)dataModel.GeoLocationPoint2,
            CreatedBy = dataModel.CreatedBy,
            ModifiedBy = dataModel.ModifiedBy,
            CreatedDate = dataModel.CreatedDate,
            ValidFrom = dataModel.ValidFrom,
        };
    }

    /// <summary>
    /// Returns (NaN, NaN) for a geometry that is null, empty, not point-dimensional or not a Point.
    /// Otherwise X and Y are narrowed to float.
    /// </summary>
    internal static (float X, float Y) ToPointSingle(this Geometry? value)
    {
        if (value is not null && !value.IsEmpty && value.Dimension == Dimension.Point)
        {
            return value as Point is not null ? ((float)((Point)value).X, (float)((Point)value).Y) : (float.NaN, float.NaN);
        }

        return new ValueTuple<float, float>(float.NaN, float.NaN);
    }

    /// <summary>
    /// The tuple is ordered latitude first, so Y comes before X. For example, a point with X = 13.4
    /// and Y = 52.5 gives (52.5, 13.4).
    /// </summary>
    internal static (double Lat, double Long) ToPointDouble(this Geometry? value)
    {
        if (value is not null && !value.IsEmpty && value.Dimension == Dimension.Point)
        {
            return value as Point is { } point ? (point.Y, point.X) : (double.NaN, double.NaN);
        }

        return (double.NaN, double.NaN);
    }

    /// <summary>
    /// Coordinate takes (x, y), so longitude is passed first. A NaN or infinite part gives an empty
    /// point from the outdoor factory, which ToPointDouble turns back into (NaN, NaN).
    /// </summary>
    internal static Geometry ToGeography(this (double Lat, double Long) point)
    {
        GeometryFactory factory = LocationDataModel.OutdoorFactory;
        if (double.IsFinite(point.Lat) && double.IsFinite(point.Long))
        {
            return factory.CreatePoint(new Coordinate(point.Long, point.Lat));
        }

        return new Point(factory.CoordinateSequenceFactory.Create([]), factory);
    }

    /// <summary>
    /// This is the indoor counterpart of ToGeography. It uses the indoor factory and makes the same
    /// empty-point fallback for non-finite values.
    /// </summary>
    internal static Geometry ToGeometry(this (float X, float Y) point)
    {
        GeometryFactory factory = LocationDataModel.IndoorFactory;
        if (float.IsFinite(point.X) && float.IsFinite(point.Y))
        {
            return factory.CreatePoint(new Coordinate(point.X, point.Y));
        }

        return new Point(factory.CoordinateSequenceFactory.Create([]), factory);
    }

    internal static async Task MarkLocationsForDeletion(this IDbContext context, List<LocationDataModel> locations)
    {
        context.DeleteRange(locations);
        // ensure that each building that's being deleted has a remaining default location
        foreach (IGrouping<Guid, LocationDataModel> building in locations.GroupBy(l => l.Building.Id).Where(b => b.Any(location => location.IsDefault)))
        {
            // Passing every id in the group stops ChooseDefaultFloor from promoting a floor that
            // is being deleted in the same call.
            await ChooseDefaultFloor(context, building.Key, building.Select(l => l.Id).ToArray());
        }
    }

    /// <summary>
    /// The method only sets IsDefault on the loaded entity and does not save it. It returns false
    /// when no candidate remains. For example, if a building has floors at levels -1 (being
    /// deleted, default), 0 and 3, the floor at level 0 is chosen.
    /// </summary>
    internal static async Task<bool> ChooseDefaultFloor(this IDbContext context, Guid buildingId, params Guid[] locationIds)
    {
        // find the location with the lowest floor level that's not in the provided id list
        LocationDataModel? location = await context.LoadEntities<LocationDataModel, LocationDataModel?>(q =>
            q.Where(l => !l.IsDefault && l.Building.Id == buildingId && !locationIds.Contains(l.Id))
                .OrderBy(l => l.FloorLevel)
                .FirstOrDefaultAsync());

        if (location is not null)
        {
            location.IsDefault = true;
        }

        return location is not null;
    }

    /// <summary>
    /// ExecuteDeleteAsync runs as a single database statement straight away, outside the change
    /// tracker. Buildings whose locations are only marked for deletion and not yet saved are
    /// therefore still counted as referenced.
    /// </summary>
    internal static async Task CleanupBuildings(this IDbContext context, CancellationToken token)
    {
        await context.GetQuery<Building>()
            .Where(b => context.GetQuery<LocationDataModel>().Any(l => l.Building.Id == b.Id) == false)
            .ExecuteDeleteAsync(token);
    }
}
