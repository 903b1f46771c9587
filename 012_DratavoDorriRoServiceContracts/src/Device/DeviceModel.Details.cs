namespace Dratavo.DorriRo.Service.Contracts.Device;

/// <summary>
/// The details the device service adds from the device server's record of the device.
/// </summary>
public partial class DeviceModel
{
    public string HostName { get; set; }

    public string DeviceDetailsUrl { get; set; }

    public bool? IsAgentOnline { get; set; }

    public bool SupportsRC { get; set; }

    public bool IsRemoteViewOnly { get; set; }

    public string PhoneNumber { get; set; }

    public string LastCheckInTime { get; set; }

    public string UserName { get; set; }

    public string UserDomain { get; set; }

    public string UserIdentifier { get; set; }

    public string UserPhoneNumber { get; set; }

    public string EnrollmentTime { get; set; }

    public string Mode { get; set; }

    public string DeploymentServerName { get; set; }

    public string AgentVersion { get; set; }

    public bool IsAgentless { get; set; }

    public string LastAgentConnectTime { get; set; }

    public string LastAgentDisconnectTime { get; set; }

    public string NetworkConnectionType { get; set; }

    public string NetworkRssi { get; set; }

    public string NetworkSsid { get; set; }

    public string NetworkBssid { get; set; }

    public bool ComplianceStatus { get; set; }

    public bool IsAgentCompatible { get; set; }

    public string WifiMacAddress { get; set; }

    public long? TotalStorage { get; set; }

    public bool? IsActive { get; set; }

    public bool? HasDorriroAgent { get; set; }

    /// <summary>The model's hardware specifications as JSON.</summary>
    public string Specs { get; set; }

    /// <summary>A shallow copy of the device.</summary>
    public DeviceModel Clone() => (DeviceModel)MemberwiseClone();
}
