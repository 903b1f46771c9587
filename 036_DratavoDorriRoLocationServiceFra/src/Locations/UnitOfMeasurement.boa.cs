namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Undefined is zero, so an unset value is not taken for a real unit.
/// </summary>
public enum UnitOfMeasurement
{
    Undefined,
    Feet,
    Metres
}
