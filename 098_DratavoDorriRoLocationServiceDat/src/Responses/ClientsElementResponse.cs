using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;

/// <summary>
/// Represents a response containing a collection of clients.
/// </summary>
public record ClientsElementResponse
{
    /// <summary>
    /// Gets a value indicating whether the request was successful.
    /// </summary>
    public bool Success { get; init; }

    /// <summary>
    /// Gets a collection of clients obtained from the response.
    /// </summary>
    public List<Client> Results { get; init; } = [];

    /// <summary>
    /// Gets a flag indicating whether more pages are available.
    /// </summary>
    public bool MorePage { get; init; }
}
