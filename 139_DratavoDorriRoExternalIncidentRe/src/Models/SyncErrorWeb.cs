using System.Net;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// Failure of one synced item type. ErroredType is a field, not a property, so serializers that
/// read only properties can leave it out unless fields are included.
/// </summary>
public record SyncErrorWeb
{
    /// <summary>
    /// The type that failed to sync
    /// </summary>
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
