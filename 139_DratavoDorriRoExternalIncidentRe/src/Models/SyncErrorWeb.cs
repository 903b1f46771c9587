using System.Net;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// Failure of one synced item type. ErroredType is a field, not a property; JsonInclude makes
/// System.Text.Json write it as well.
/// </summary>
public record SyncErrorWeb
{
    /// <summary>
    /// The type that failed to sync
    /// </summary>
    [JsonInclude]
    public required SyncedItemTypeWeb ErroredType;
    
    /// <summary>
    /// The HTTP status code indication the issue with the sync
    /// </summary>
    public required HttpStatusCode StatusCode { get; init; }
    
    /// <summary>
    /// The error message that explains the issues with the sync
    /// </summary>
    public string? ErrorMessage { get; init; }
}
