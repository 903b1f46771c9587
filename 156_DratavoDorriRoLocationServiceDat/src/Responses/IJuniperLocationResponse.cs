/*
 * Describes a Juniper location item by its level, ids, owning organization and site, and name, and
 * converts it into a map element with an optional relationship.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

internal interface IJuniperLocationResponse
{
    MapElementLevel Level { get; }

    Guid Id { get; }

    Guid OrgId { get; }

    Guid SiteId { get; }

    string Name { get; }

    MapElement ToMapElement(MapRelationshipData? relationship = null);
}
