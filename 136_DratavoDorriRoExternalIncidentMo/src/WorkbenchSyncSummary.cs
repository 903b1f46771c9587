/*
 * Per-workbench sync status; LastSyncTime is nullable and optional, while WorkbenchId and
 * SyncStatus are required.
 */
namespace Dratavo.DorriRo.ExternalIncident.Model;

public record WorkbenchSyncSummary
{
    public required Guid WorkbenchId { get; init; }

    public DateTime? LastSyncTime { get; init; }

    public required WorkbenchSyncStatus SyncStatus { get; init; }
}
