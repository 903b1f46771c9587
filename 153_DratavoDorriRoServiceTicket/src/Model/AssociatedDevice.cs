/*
 * Mutable record holding a device's identifiers, name and SyncStatus; record equality compares all
 * six properties by value.
 */
namespace Dratavo.DorriRo.Service.Ticket.Model;

public record AssociatedDevice
{
    public int DeviceId { get; set; }

    public SyncStatus SyncStatus { get; set; }

    public string McDeviceId { get; set; } = null!;

    public byte? McConnectionId { get; set; }

    public string DeviceName { get; set; } = null!;

    public string DorriRoDeviceId { get; set; } = null!;
}
