/*
 * Groups the device, agent, server, network, feature-status and session values that the home page
 * shows. All twenty properties are required, so building one with new needs an initializer that
 * sets each of them. They stay settable afterwards, and as a record it compares by value.
 */
namespace PRIDARA.WinUI.Pages.Home;

internal record HomePageModel
{
    public required bool IsConnected { get; set; }

    public required string DeviceName { get; set; }

    public required string DeviceModel { get; set; }

    public required string DeviceOs { get; set; }

    public required string AgentVersion { get; set; }

    public required string Server { get; set; }

    public required string ConnectedNetwork { get; set; }

    /// <summary>
    /// AnalysisProfile and the Live View, Watchlist and Lost Device statuses are plain ints, and no
    /// range is checked here.
    /// </summary>
    public required int AnalysisProfile { get; set; }

    public required string Delivery { get; set; }

    public required string CommunicationStatus { get; set; }

    public required string LastUpload { get; set; }

    public required bool SocketStatus { get; set; }

    public required string SocketVersion { get; set; }

    public required MellerexStatus MellerexStatus { get; set; }

    public required int LiveViewStatus { get; set; }

    public required int WatchlistStatus { get; set; }

    public required int LostDeviceStatus { get; set; }

    public required string CellularCarrierName { get; set; }

    public required string WifiNetworkName { get; set; }

    public required long SessionExpireTime { get; set; }
}
