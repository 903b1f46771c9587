using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Dratavo.DorriRo.ExternalIncident;

/// <summary>
/// A device of a workbench with its sync state toward the external system.
/// </summary>
public record ExternalDeviceModel
{
    public required DeviceModel Device { get; init; }

    public SyncStatus SyncStatus { get; init; }
}
