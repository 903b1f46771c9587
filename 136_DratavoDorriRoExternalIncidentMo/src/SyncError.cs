/*
 * Reports a failed sync of one item type, with its HTTP status and an optional message.
 */
using System.Net;

namespace Dratavo.DorriRo.ExternalIncident.Model;

public record SyncError
{
    public required SyncedItemType ErroredType { get; init; }
    public required HttpStatusCode StatusCode { get; init; }
    public string ErrorMessage { get; init; }
}
