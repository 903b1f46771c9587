namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Dimensions that define a feature's geometries when no shape files are provided.
/// </summary>
public record Dimensions
{
    /// <summary>
    /// The feature's height.
    /// </summary>
    public double Height { get; set; }

    /// <summary>
    /// The feature's width.
    /// </summary>
    public double Width { get; set; }
}
