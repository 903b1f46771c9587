/*
 * Pairs a device id with free-text details for a missing-device report.
 */
namespace Dratavo.DorriRo.Framework.Client.LiveSupport.Models;

public class DeviceMissingContract
{
    public string? DeviceId { get; set; }

    public string? Details { get; set; }
}
