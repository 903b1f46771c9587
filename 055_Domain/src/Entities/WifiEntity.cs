/*
 * Snapshot of the current Wi-Fi connection, with extensions that test for disconnection and reduce
 * it to a WifiDefinitionEntity.
 */
using Domain.Abstractions;
using Domain.Enums;
using Domain.ValueObjects;

namespace Domain.Entities;

public record WifiEntity : BaseAuditableEntity
{
    /// <summary>
    /// 2&lt;&lt;14 shifts 2 left by 14 bits, giving 32768.
    /// </summary>
    public const int MAX_NETWORK_HASH = 2<<14;

    public WifiEntity()
    {
        Ssid = string.Empty;
        Bssid = string.Empty;
        Dns = string.Empty;
        SubnetMask = string.Empty;
    }

    public required int SignalStrength { get; set; }
    public required string Ssid { get; set; }
    public required string Bssid { get; set; }
    public required int Frequency { get; set; }
    public required bool IsMetered { get; set; }
    public required string Dns { get; set; }
    public required string SubnetMask { get; set; }
    public required int Hash { get; set; }
}

public static class WifiEntityExtensions
{
    /// <summary>
    /// True only when Bssid equals the string form of the Bssid value object's Empty.
    /// </summary>
    public static bool IsDisconnected(this WifiEntity raw) => raw.Bssid == Bssid.Empty.ToString();

    /// <summary>
    /// Drops the signal, DNS and subnet fields, leaves Id and both timestamps at their defaults,
    /// and maps the int frequency through GetWifiFrequency.
    /// </summary>
    public static WifiDefinitionEntity AsDefinition(this WifiEntity raw) => new()
    {
        Hash = raw.Hash,
        Ssid = raw.Ssid,
        Bssid = raw.Bssid,
        Frequency = raw.Frequency.GetWifiFrequency(),
        IsMetered = raw.IsMetered
    };
}
