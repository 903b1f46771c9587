namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location;

/// <summary>
/// Fixed model data the Aruba adapter writes onto imported records.
/// </summary>
internal static class ModelData
{
    /// <summary>
    /// Manufacturer stored on access points read from Aruba.
    /// </summary>
    public const string ArubaManufacturerName = "Aruba";
}
