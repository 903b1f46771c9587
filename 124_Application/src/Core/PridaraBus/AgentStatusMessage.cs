/*
 * Holds one snapshot of agent and device status. All twenty properties are required, so every
 * object initializer must set each of them.
 */
using System.Diagnostics.CodeAnalysis;
using Domain.Enums;

namespace Application.Core.PridaraBus;

internal record AgentStatusMessage
{
    public required bool IsConnected { get; init; }
    public required string DeviceName { get; init; }
    public required string DeviceModel { get; init; }
    public required string DeviceOs { get; init; }
    public required string AgentVersion { get; init; }
    public required string Server { get; init; }
    public required string ConnectedNetwork { get; init; }
    public required int AnalysisProfile { get; init; }
    public required string Delivery { get; init; }
    public required string CommunicationStatus { get; init; }
    public required string LastUpload { get; init; }
    public required bool SocketStatus { get; init; }
    public required string SocketVersion { get; init; }
    public required MellerexStatus MellerexStatus { get; init; }
    public required int LiveViewStatus { get; init; }
    public required int WatchlistStatus { get; init; }
    public required int LostDeviceStatus { get; init; }
    public required string CellularCarrierName { get; init; }
    public required string WifiNetworkName { get; init; }
    /// <summary>
    /// This is the only property with a public setter, so it can be reassigned on an existing
    /// instance after creation; the others are fixed once initialized.
    /// </summary>
    public required long SessionExpireTime { get; set; }
}
