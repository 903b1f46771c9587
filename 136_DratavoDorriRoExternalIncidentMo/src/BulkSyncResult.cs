namespace Dratavo.DorriRo.ExternalIncident.Model;

/// <summary>
/// The outcome of pushing a batch of items to the external system: one result per item, and the
/// reason when the batch as a whole did not succeed.
/// </summary>
public record BulkSyncResult
{
    public required bool Success { get; set; }

    public SyncFailReason? Error { get; set; }

    public required IReadOnlyCollection<SyncResult> SyncResults { get; set; }
}
