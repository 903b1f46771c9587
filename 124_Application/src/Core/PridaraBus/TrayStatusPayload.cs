using Domain.Enums;

namespace Application.Core.PridaraBus;

/// <summary>
/// The "agent_status" data the desktop app's home page reads (its HomePageModel).
/// </summary>
internal record TrayStatusPayload
{
    public bool IsConnected { get; set; }
    public string DeviceName { get; set; }
    public string DeviceModel { get; set; }
    public string DeviceOs { get; set; }
    public string AgentVersion { get; set; }
    public string Server { get; set; }
    public string ConnectedNetwork { get; set; }
    public int AnalysisProfile { get; set; }
    public string Delivery { get; set; }
    public string CommunicationStatus { get; set; }
    public string LastUpload { get; set; }
    public bool SocketStatus { get; set; }
    public string SocketVersion { get; set; }
    public MellerexStatus MellerexStatus { get; set; }
    public int LiveViewStatus { get; set; }
    public int WatchlistStatus { get; set; }
    public int LostDeviceStatus { get; set; }
    public string CellularCarrierName { get; set; }
    public string WifiNetworkName { get; set; }
    public long SessionExpireTime { get; set; }
}
