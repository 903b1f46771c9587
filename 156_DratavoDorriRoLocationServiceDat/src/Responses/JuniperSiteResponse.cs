/*
 * Holds a site as deserialized from JSON: GUID, name, address and owning organization. As an
 * IJuniperLocationResponse it reports the Building level and uses the site GUID as its Id.
 */
using System;
using System.Text.Json.Serialization;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

internal sealed class JuniperSiteResponse : IJuniperLocationResponse
{
    [JsonPropertyName("id")]
    public Guid SiteId
    {
        get;
        init;
    }

    [JsonPropertyName("name")]
    public string Name
    {
        get;
        init;
    } = string.Empty;

    [JsonPropertyName("address")]
    public string Address
    {
        get;
        init;
    } = string.Empty;

    [JsonPropertyName("org_id")]
    public Guid OrgId
    {
        get;
        init;
    }

    /// <summary>
    /// A site maps to a Building in the location hierarchy, which sits between Organization and the
    /// Floor level that maps report.
    /// </summary>
    [JsonIgnore]
    public MapElementLevel Level => MapElementLevel.Building;

    [JsonIgnore]
    public Guid Id => SiteId;

    /// <summary>
    /// Only the site GUID, level, name and relationship go into the element. Address and OrgId are
    /// not copied, so the element carries no OutgoingId.
    /// </summary>
    public MapElement ToMapElement(MapRelationshipData? relationship = null) =>
        new()
        {
            Id = SiteId.ToString(),
            Level = Level,
            Name = Name,
            RelationshipData = relationship
        };
}
