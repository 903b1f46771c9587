namespace Dratavo.DorriRo.ExternalIncident.RestApi.Models;

/// <summary>
/// Device details sent to the external system. Most text fields are required strings, so a missing
/// value must be given as a string rather than null. Dates such as LastCheckInTime, EnrollmentTime
/// and agent connect times are kept as preformatted strings, not DateTime, so their format is fixed
/// by whoever builds this object. Nullable bools and numbers (IsAgentOnline, ComplianceStatus,
/// IsActive, HasDorriroAgent, McConnectionId, TotalMemory, TotalStorage) separate an unknown value
/// from false or zero. SyncStatus is a plain int here, unlike the SyncStatus enum used on
/// activities, so its values must be mapped by hand. PlatformId and SyncStatus are required ints,
/// so zero cannot be told apart from an unset value once serialized.
/// </summary>
public sealed class ExternalDeviceModelWeb
{
    /// <summary>
    /// The name of the device.
    /// </summary>
    public required string DeviceName { get; set; }
    
    /// <summary>
    /// The unique identifier for the device.
    /// </summary>
    public required string DeviceId { get; set; }
    
    /// <summary>
    /// The URL for the device details.
    /// </summary>
    public required string DeviceDetailsUrl { get; set; }
    
    /// <summary>
    /// The type of device.
    /// </summary>
    public required string Kind { get; set; }
    
    /// <summary>
    /// The family of the device.
    /// </summary>
    public required string Family { get; set; }
    
    /// <summary>
    /// The version of the device's operating system.
    /// </summary>
    public required string OSVersion { get; set; }
    
    /// <summary>
    /// The host name of the device.
    /// </summary>
    public required string HostName { get; set; }
    
    /// <summary>
    /// Indicates whether the device agent is online.
    /// </summary>
    public bool? IsAgentOnline { get; set; }
    
    /// <summary>
    /// Indicates whether the device supports remote control.
    /// </summary>
    public required bool SupportsRC { get; set; }
    
    /// <summary>
    /// Indicates whether the device is in remote view only mode.
    /// </summary>
    public required bool IsRemoteViewOnly { get; set; }
    
    /// <summary>
    /// The MAC address of the device.
    /// </summary>
    public required string MacAddress { get; set; }
    
    /// <summary>
    /// The manufacturer of the device.
    /// </summary>
    public required string Manufacturer { get; set; }
    
    /// <summary>
    /// The model of the device.
    /// </summary>
    public required string Model { get; set; }
    
    /// <summary>
    /// The phone number associated with the device.
    /// </summary>
    public required string PhoneNumber { get; set; }
    
    /// <summary>
    /// The hardware serial number of the device.
    /// </summary>
    public required string HardwareSerialNumber { get; set; }
    
    /// <summary>
    /// The user name associated with the device.
    /// </summary>
    public required string UserName { get; set; }
    
    /// <summary>
    /// The user domain associated with the device.
    /// </summary>
    public required string UserDomain { get; set; }
    
    /// <summary>
    /// The user identifier associated with the device.
    /// </summary>
    public required string UserIdentifier { get; set; }
    
    /// <summary>
    /// The user phone number associated with the device.
    /// </summary>
    public required string UserPhoneNumber { get; set; }
    
    /// <summary>
    /// The IMEI number of the device.
    /// </summary>
    public required string Imei { get; set; }
    
    /// <summary>
    /// The management connection ID of the device.
    /// </summary>
    public int? McConnectionId { get; set; }
    
    /// <summary>
    /// The last check-in time of the device.
    /// </summary>
    public required string LastCheckInTime { get; set; }
    
    /// <summary>
    /// The management client version of the device.
    /// </summary>
    public required string McVersion { get; set; }
    
    /// <summary>
    /// The enrollment time of the device.
    /// </summary>
    public required string EnrollmentTime { get; set; }
    
    /// <summary>
    /// The mode of the device.
    /// </summary>
    public required string Mode { get; set; }
    
    /// <summary>
    /// The path of the device.
    /// </summary>
    public required string Path { get; set; }
    
    /// <summary>
    /// The deployment server name of the device.
    /// </summary>
    public required string DeploymentServerName { get; set; }
    
    /// <summary>
    /// The agent version of the device.
    /// </summary>
    public required string AgentVersion { get; set; }
    
    /// <summary>
    /// Indicates whether the device is agentless.
    /// </summary>
    public required bool IsAgentless { get; set; }
    
    /// <summary>
    /// The last agent connect time of the device.
    /// </summary>
    public required string LastAgentConnectTime { get; set; }
    
    /// <summary>
    /// The last agent disconnect time of the device.
    /// </summary>
    public required string LastAgentDisconnectTime { get; set; }
    
    /// <summary>
    /// The network connection type of the device.
    /// </summary>
    public required string NetworkConnectionType { get; set; }
    
    /// <summary>
    /// The network RSSI of the device.
    /// </summary>
    public required string NetworkRssi { get; set; }
    
    /// <summary>
    /// The network SSID of the device.
    /// </summary>
    public required string NetworkSsid { get; set; }
    
    /// <summary>
    /// Indicates whether the device is compliant.
    /// </summary>
    public bool? ComplianceStatus { get; set; }
    
    /// <summary>
    /// Indicates whether the device agent is compatible.
    /// </summary>
    public required bool IsAgentCompatible { get; set; }
    
    /// <summary>
    /// The WiFi MAC address of the device.
    /// </summary>
    public required string WifiMacAddress { get; set; }
    
    /// <summary>
    /// The total memory of the device.
    /// </summary>
    public long? TotalMemory { get; set; }
    
    /// <summary>
    /// The total storage of the device.
    /// </summary>
    public long? TotalStorage { get; set; }
    
    /// <summary>
    /// The cellular carrier of the device.
    /// </summary>
    public required string CellularCarrier { get; set; }
    
    /// <summary>
    /// The network BSSID of the device.
    /// </summary>
    public required string NetworkBssid { get; set; }
    
    /// <summary>
    /// The platform ID of the device.
    /// </summary>
    public required int PlatformId { get; set; }
    
    /// <summary>
    /// Indicates whether the device is active.
    /// </summary>
    public bool? IsActive { get; set; }
    
    /// <summary>
    /// Indicates whether the device has the DorriRo agent installed.
    /// </summary>
    public bool? HasDorriroAgent { get; set; }
    
    /// <summary>
    /// The sync status of the device.
    /// </summary>
    public required int SyncStatus { get; set; }
}
