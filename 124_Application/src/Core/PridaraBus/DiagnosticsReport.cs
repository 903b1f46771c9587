namespace Application.Core.PridaraBus;

/// <summary>
/// The "diagnostics_report" sent to the desktop app: device, configuration, active collectors,
/// cookers and watchlists, smart batteries, Mellerex and log details.
/// </summary>
internal record DiagnosticsReport
{
    public required DeviceReport DeviceInfo { get; set; }
    public required ConfigInformation ConfigInfo { get; set; }
    public required List<string> ActiveCollectors { get; set; }
    public required string[] ActiveCookers { get; set; }
    public required Dictionary<string, List<string>> ActiveWatchlists { get; set; }
    public required Dictionary<string, SmartBattery> SmartBatteryReport { get; set; }
    public required MellerexDetails MellerexDetails { get; set; }
    public required LogDetails LogDetails { get; set; }
}

internal record DeviceReport
{
    public string DeviceId { get; set; }
    public string DeviceName { get; set; }
    public string DeviceModel { get; set; }
    public string DeviceManufacturer { get; set; }
    public int BatteryCapacity { get; set; }
    public string DeviceOs { get; set; }
    public string AgentVersion { get; set; }
    public bool ConnectionStatus { get; set; }
    public bool AuthenticationStatus { get; set; }
    public int DatabaseSize { get; set; }
}

internal record ConfigInformation
{
    public string ProfileName { get; set; }
    public string Servers { get; set; }
    public string ConnectedTo { get; set; }
    public int CollectorPeriod { get; set; }
    public string LastCollectionTime { get; set; }
    public string NextCollectionTime { get; set; }
    public int CookerPeriod { get; set; }
    public string CookFrom { get; set; }
    public string Delivery { get; set; }
    public string LastUpload { get; set; }
    public string NextUpload { get; set; }
    public long DeliveryStartTime { get; set; }
    public long DeliveryWindowSize { get; set; }
    public int AppStorageThreshold { get; set; }
    public string LastCookStatus { get; set; }
}

internal record SmartBattery
{
    public string BatteryId { get; set; }
    public string Manufacturer { get; set; }
    public string ManufacturerDate { get; set; }
    public string FirstUseDate { get; set; }
    public int RatedCapacity { get; set; }
    public string PartNumber { get; set; }
}
