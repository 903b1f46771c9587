/*
 * Describes one node of a map hierarchy, with its children and ancestors held in RelationshipData;
 * every property is optional and settable.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

public record MapElement
{
    public string? Id { get; set; }

    public string? OutgoingId { get; set; }

    public string? Name { get; set; }

    public MapElementLevel Level { get; set; }

    public MapDetails? Details { get; set; }

    public MapRelationshipData? RelationshipData { get; set; }
}
