using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;

/// <summary>
/// Represents an error response from the ServiceNow API.
/// </summary>
internal record ErrorResponse
{
    /// <summary>
    /// Gets the error details.
    /// </summary>
    [JsonProperty("error", Required = Required.AllowNull)]
    public ErrorDetails Error { get; set; }

    /// <summary>
    /// Gets the status of the response.
    /// </summary>
    [JsonProperty("status", Required = Required.AllowNull)]
    public string Status { get; set; }
}
