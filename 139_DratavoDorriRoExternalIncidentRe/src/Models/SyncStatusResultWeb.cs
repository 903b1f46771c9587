using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// Synchronization status of a single item.
/// </summary>
public record SyncStatusResultWeb
{
    /// <summary>
    /// Unique identifier for the sync item.
    /// </summary>
    public required string ItemId { get; init; }

    /// <summary>
    /// Sync status of the item.
    /// </summary>
    public required ExternalSyncStatusWeb Status { get; init; }
}
