namespace Dratavo.DorriRo.ExternalIncident.Model
{
    /// <summary>
    /// Represents a request to launch a workbench URL.
    /// </summary>
    public record WorkbenchLaunchUrlRequest
    {
        /// <summary>
        /// Gets or sets the external ticket reference.
        /// </summary>
        public CustomIncidentRef? ExternalTicket { get; set; }

        /// <summary>
        /// Gets or sets the reconciliation configuration.
        /// </summary>
        public ReconcileConfig? ReconcileConfig { get; set; }

        /// <summary>
        /// Gets or sets the launch action.
        /// </summary>
        public LaunchAction? LaunchAction { get; set; }

        /// <summary>
        /// Gets or sets the workbench identifier.
        /// </summary>
        public Guid? WorkbenchId { get; set; }

        /// <summary>
        /// Gets or sets the external tenant URL.
        /// </summary>
        public required string ExternalTenantUrl { get; set; }
    }
}
