using System.Text.Json;
using System.Text.Json.Serialization;

using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;

/// <summary>
/// Represents a response containing a map element.
/// </summary>
public record MapElementResponse
{
    /// <summary>
    /// Gets a value indicating whether the request was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Gets an instance of map associated with the response.
    /// </summary>
    public MapElement? Map { get; set; }
}
