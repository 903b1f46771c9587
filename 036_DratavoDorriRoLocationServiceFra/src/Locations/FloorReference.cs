namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Specifies the IDs of the <see cref="Spaces.Feature"/> to be used as a reference for each coordinate point.
/// </summary>
public sealed record FloorReference
{
    /// <summary>
    /// The non-nullable strings have no initializer, so they stay null unless they are set at
    /// creation.
    /// </summary>
    public string IncomingId { get; init; }
    public string OutgoingId { get; init; }
}
