namespace Dratavo.DorriRo.ExternalIncident.Model;

/// <summary>
/// The MobiControl device ids a reconcile of a workbench's devices added, deleted or failed on.
/// </summary>
public record DeviceReconcileResult
{
    public IReadOnlyCollection<string> Added { get; init; } = [];

    public IReadOnlyCollection<string> Deleted { get; init; } = [];

    public IReadOnlyCollection<string> Failed { get; init; } = [];
}
