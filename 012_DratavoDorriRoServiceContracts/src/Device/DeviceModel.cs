namespace Dratavo.DorriRo.Service.Contracts.Device;

/// <summary>
/// A device as the device service describes it.
/// </summary>
public partial class DeviceModel
{
    public string DeviceId { get; set; }

    public string DeviceName { get; set; }

    public string Family { get; set; }

    public string Kind { get; set; }

    public string McDeviceId { get; set; }

    public int? McConnectionId { get; set; }

    public string McVersion { get; set; }

    public string Path { get; set; }

    public string Imei { get; set; }

    public string MacAddress { get; set; }

    public string HardwareSerialNumber { get; set; }

    public string Manufacturer { get; set; }

    public string Model { get; set; }

    public string OSVersion { get; set; }

    public string CellularCarrier { get; set; }

    public long? TotalMemory { get; set; }

    public int PlatformId { get; set; }
}
