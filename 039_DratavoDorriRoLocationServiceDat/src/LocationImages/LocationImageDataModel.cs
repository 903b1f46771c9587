using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.LocationImages;

/// <summary>
/// An image paired with the name of one location that uses it; Name is null for an image that no
/// location uses.
/// </summary>
internal record LocationImageDataModel
{
    public LocationImageSource Source { get; init; } = null!;

    public string? Name { get; init; }
}
