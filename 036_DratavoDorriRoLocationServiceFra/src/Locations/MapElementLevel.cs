using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Represents levels available for the map element.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum MapElementLevel
{
    /// <summary>
    /// Unknown.
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Floor.
    /// </summary>
    Floor = 1,

    /// <summary>
    /// Building.
    /// </summary>
    Building = 2,

    /// <summary>
    /// Campus.
    /// </summary>
    Campus = 3,

    /// <summary>
    /// Campus Group.
    /// </summary>
    CampusGroup = 4,

    /// <summary>
    /// Organization.
    /// </summary>
    Organization = 5,

    /// <summary>
    /// Folder.
    /// </summary>
    Folder = 6,

    /// <summary>
    /// Location.
    /// </summary>
    Location = 7,

    /// <summary>
    /// Region.
    /// </summary>
    Region = 8,

    /// <summary>
    /// Site.
    /// </summary>
    Site = 9,

    /// <summary>
    /// Site Group.
    /// </summary>
    SiteGroup = 10,

    /// <summary>
    /// None.
    /// </summary>
    None = 11,
}
