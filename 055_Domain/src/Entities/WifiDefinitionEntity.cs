/*
 * Stored identity of a Wi-Fi network, built from a WifiEntity by AsDefinition.
 */
using Domain.Abstractions;
using Domain.Enums;

namespace Domain.Entities;

public record WifiDefinitionEntity : BaseAuditableEntity
{
    /// <summary>
    /// Required members must still be set in each initializer, which overwrites these empty
    /// strings.
    /// </summary>
    public WifiDefinitionEntity()
    {
        Ssid = string.Empty;
        Bssid = string.Empty;
    }

    public required int Hash { get; set; }
    public required string Ssid { get; set; }
    public required string Bssid { get; set; }
    public required WifiFrequency Frequency { get; set; }
    public required bool IsMetered { get; set; }
}
