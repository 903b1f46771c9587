namespace Dratavo.DorriRo.ExternalIncident.Model
{
    /// <summary>
    /// Represents the result of a workbench launch URL request.
    /// </summary>
    public record WorkbenchLaunchUrlResult
    {
        /// <summary>
        /// Gets the unique identifier of the workbench.
        /// </summary>
        public required Guid WorkbenchId { get; init; }

        /// <summary>
        /// Gets the unique identifier of the launch operation.
        /// </summary>
        public required Guid LaunchId { get; init; }

        /// <summary>
        /// Gets the expiration date and time of the launch URL.
        /// </summary>
        public required DateTime ExpiresAt { get; init; }

        /// <summary>
        /// Gets the result of the device reconciliation process.
        /// </summary>
        public required DeviceReconcileResult DeviceReconcileResult { get; init; }
    }
}
