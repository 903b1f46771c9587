/*
 * Pairs a device ID with optional free-text details, both starting null.
 */
namespace Dratavo.HelpDesk.Framework.Client.Mellerex.Models;

public class DeviceMissingContract
{
    public string DeviceId { get; set; } = null!;
    public string? Details { get; set; } = null!;
}
