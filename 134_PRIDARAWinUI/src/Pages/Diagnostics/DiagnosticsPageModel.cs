/*
 * Plain data records that hold a diagnostics snapshot: device facts, configuration and schedule
 * values, named string lists and keyed maps. Every property is required, so each object
 * initializer must set all of them or compilation fails, yet the setters are public and values can
 * change afterwards. Records give value equality, but for the List and Dictionary members that
 * equality compares references, not contents.
 */
namespace PRIDARA.WinUI.Pages.Diagnostics;
internal record DiagnosticsPageModel
{
    public required SystemData DeviceInfo { get; set; }
    public required ConfigurationData ConfigInfo { get; set; }
    public required List<string> ActiveCollectors { get; set; }
    public required List<string> ActiveCookers { get; set; }
    public required Dictionary<string, List<string>> ActiveWatchlists { get; set; }
    public required Dictionary<string, SmartBatteryDetails> SmartBatteryReport { get; set; }
    public required MellerexDetails MellerexDetails { get; set; }
    public required LogData LogDetails { get; set; }
}

internal record SystemData
{
    public required string DeviceId { get; set; }
    public required string DeviceName { get; set; }
    public required string DeviceModel { get; set; }
    public required string DeviceManufacturer { get; set; }
    public required int BatteryCapacity { get; set; }
    public required string DeviceOs { get; set; }
    public required string AgentVersion { get; set; }
    public required bool ConnectionStatus { get; set; }
    public required bool AuthenticationStatus { get; set; }
    public required int DatabaseSize { get; set; }
}

internal record ConfigurationData
{
    // Profile name
    public required string ProfileName { get; set; }

    // Server
    public required string Servers { get; set; }
    public required string ConnectedTo { get; set; }

    // Collection
    public required long CollectorPeriod { get; set; }
    /// <summary>
    /// These times are kept as strings, so any formatting or parsing happens outside these records.
    /// </summary>
    public required string LastCollectionTime { get; set; }
    public required string NextCollectionTime { get; set; }

    // Cooker
    public required long CookerPeriod { get; set; }
    public required string CookFrom { get; set; }
    public required string Delivery { get; set; }

    // Upload
    public required string LastUpload { get; set; }
    public required string NextUpload { get; set; }
    /// <summary>
    /// Unlike the string upload times, the delivery start and window are stored as long numbers.
    /// </summary>
    public required long DeliveryStartTime { get; set; }
    public required long DeliveryWindowSize { get; set; }

    // Storage
    public required int AppStorageThreshold { get; set; }

    // Latest
    public required string LastCookStatus { get; set; }
}
