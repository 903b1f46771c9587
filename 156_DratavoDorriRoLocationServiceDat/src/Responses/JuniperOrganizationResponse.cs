/*
 * Holds an organization as deserialized from JSON: its name, GUID and a site GUID. As an
 * IJuniperLocationResponse it reports the Organization level, with Id aliasing OrgId.
 */
using System;
using System.Text.Json.Serialization;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location.Responses;

internal class JuniperOrganizationResponse : IJuniperLocationResponse
{
    [JsonPropertyName("name")]
    public string Name
    {
        get;
        init;
    } = string.Empty;

    [JsonPropertyName("site_id")]
    public Guid SiteId
    {
        get;
        init;
    } = Guid.Empty;

    [JsonPropertyName("id")]
    public Guid OrgId
    {
        get;
        init;
    }

    [JsonIgnore]
    public Guid Id => OrgId;

    [JsonIgnore]
    public MapElementLevel Level => MapElementLevel.Organization;

    /// <summary>
    /// Only the GUID, level, name and relationship are copied. Unlike sites' and maps' elements,
    /// this one never gets Details or an OutgoingId.
    /// </summary>
    public MapElement ToMapElement(MapRelationshipData? relationship = null) =>
        new()
        {
            Id = OrgId.ToString(),
            Level = Level,
            Name = Name,
            RelationshipData = relationship,
        };
}
