namespace Dratavo.DorriRo.ExternalIncident.Model
{
    /// <summary>
    /// Represents the result of a ticket synchronization operation.
    /// </summary>
    public record SyncResult
    {
        /// <summary>
        /// Gets the unique identifier of the ticket that was synchronized.
        /// </summary>
        public required string ItemId { get; init; }

        /// <summary>
        /// Gets a value indicating whether the synchronization was successful.
        /// </summary>
        public required bool Success { get; init; }

        /// <summary>
        /// Gets the error that occurred during synchronization if it was not successful.
        /// </summary>
        public SyncError? Error { get; init; }
    }
}
