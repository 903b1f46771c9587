namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

/// <summary>
/// Result of checking one requested BSSID for uniqueness; unique exactly when no conflicting AP is
/// recorded.
/// </summary>
public record BssIdUniqueInfo
{
    /// <summary>
    /// Derived only from Conflict, so setting Conflict is the sole way to mark a collision.
    /// </summary>
    public bool IsUnique => Conflict is null;

    /// <summary>
    /// The raw BSSID as indicated in the CSV, or the original, if unchanged.
    /// </summary>
    public string RequestedBssId { get; init; } = string.Empty;

    /// <summary>
    /// The name assigned to the unique or colliding AP. 
    /// </summary>
    public string AccessPointName { get; init; } = string.Empty;

    /// <summary>
    /// The corresponding image if possible.
    /// </summary>
    public string LocationImageName { get; init; } = string.Empty;

    /// <summary>
    /// Details of the AP with which the specified Radio Parameters collide.
    /// </summary>
    public BssIdInfo? Conflict { get; init; }
}
