namespace Dratavo.DorriRo.ExternalIncident.Model
{
    /// <summary>
    /// Represents the synchronization status of a ticket.
    /// </summary>
    public record SyncStatusResult
    {
        /// <summary>
        /// Gets the unique identifier of the ticket.
        /// </summary>
        public required string ItemId { get; init; }

        /// <summary>
        /// Gets the current synchronization status of the ticket.
        /// </summary>
        public required ExternalSyncStatus Status { get; init; }
    }
}
