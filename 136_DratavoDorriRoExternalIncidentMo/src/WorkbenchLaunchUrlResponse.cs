namespace Dratavo.DorriRo.ExternalIncident.Model
{
    /// <summary>
    /// Represents the response for a workbench launch URL request.
    /// </summary>
    public record WorkbenchLaunchUrlResponse
    {
        /// <summary>
        /// Gets or sets the date and time when the launch URL expires.
        /// </summary>
        public DateTime? ExpiresAt { get; set; }

        /// <summary>
        /// Gets or sets the workbench identifier.
        /// </summary>
        public Guid? WorkbenchId { get; set; }

        /// <summary>
        /// Gets or sets the URL to launch the workbench.
        /// </summary>
        public required string LaunchUrl { get; set; }

        /// <summary>
        /// Gets or sets the result of the device reconciliation process.
        /// </summary>
        public DeviceReconcileResult? DeviceReconcileResult { get; set; }
    }
}
