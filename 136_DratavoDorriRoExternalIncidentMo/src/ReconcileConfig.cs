/*
 * Lists the device ids to reconcile, with an optional Mode string.
 */
namespace Dratavo.DorriRo.ExternalIncident.Model;

public record ReconcileConfig
{
    public required IReadOnlyCollection<string> McDeviceIds { get; set; }
    public string Mode { get; set; }
}
