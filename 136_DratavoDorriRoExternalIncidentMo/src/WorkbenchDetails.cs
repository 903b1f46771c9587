namespace Dratavo.DorriRo.ExternalIncident.Model
{
    /// <summary>
    /// Contains the details of a workbench
    /// </summary>
    public record WorkbenchDetails
    {
        /// <summary>
        /// Gets the subject of the workbench.
        /// </summary>
        public required string Subject { get; init; }

        /// <summary>
        /// Gets the external identifier of the workbench.
        /// </summary>
        public string? ExternalId { get; init; }

        /// <summary>
        /// Gets the type of the ticket integration.
        /// </summary>
        public required IntegrationType TicketType { get; init; }

        /// <summary>
        /// Gets the reference identifier associated with the workbench.
        /// </summary>
        public required Guid ReferenceId { get; init; }

        /// <summary>
        /// Gets the last synchronization time of the workbench.
        /// </summary>
        public DateTime? LastSyncTime { get; init; }

        /// <summary>
        /// Gets the ticket identifier associated with the workbench.
        /// </summary>
        public required int TicketId { get; init; }

        /// <summary>
        /// Gets the group identifier associated with the workbench.
        /// </summary>
        public required int GroupId { get; init; }
    }
}
