using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

/// <summary>
/// Represents a 'record' of AccessPoint Conflict Resolution which is part of CRDTs
/// </summary>
/// <param name="BaseMacAddress"> 
/// Represent a unique Base Mac Address, part of the Access Point Info
/// </param>
/// <param name="BssId"> 
/// Represent an identifier for a Basic Service Set on a specific channel, part of the Access Point Info
/// </param>
/// <param name="Action"> 
/// Represent an action taken on the Ratio counter for the Access Point Info
/// </param>
public record AccessPointConflictResolution
{
    /// <summary>
    /// Base Mac Address of an access point, without ':' or '-' sign between a pairs
    /// Examples:
    /// 010012acb719
    /// 0a012ac9b709
    /// </summary>
    public byte[] BaseMacAddress { get; init; } = [];

    /// <summary>
    /// BssId of an access point, without ':' or '-' sign between a pairs
    /// Examples:
    /// 010012acb719
    /// 0a012ac9b709
    /// </summary>
    public byte[] BssId { get; init; } = [];

    /// <summary>
    /// Represent an action taken on the Ratio counter
    /// </summary>
    public AccessPointResolution Action { get; init; }
}
