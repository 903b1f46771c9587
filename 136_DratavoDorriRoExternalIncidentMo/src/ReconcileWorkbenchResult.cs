namespace Dratavo.DorriRo.ExternalIncident.Model;

/// <summary>
/// Represents the result of a reconcile operation.
/// </summary>
/// <param name="ReconcileResult">The result of the device reconcile operation.</param>
/// <param name="WorkbenchId">The ID of the reconciled workbench.</param>
public record ReconcileWorkbenchResult
{
    /// <summary>
    /// Both members are required, so a result always names the workbench it belongs to.
    /// </summary>
    public required DeviceReconcileResult ReconcileResult { get; init; }
    public required Guid WorkbenchId { get; init; }
}
