using System.Collections.Generic;

namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// The devices, by their MobiControl ids, to associate with a workbench.
/// </summary>
public record AssociateDeviceRequest
{
    public IReadOnlyCollection<string> McDeviceIds { get; init; }
}
