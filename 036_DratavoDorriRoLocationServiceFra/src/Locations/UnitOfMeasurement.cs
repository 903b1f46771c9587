namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Undefined is zero, so an unset value is not taken for a real unit.
/// </summary>
public enum UnitOfMeasurement
{
    Undefined,
    Feet,
    Metres,
    Pixels,

    // Names the callers use for the members above.
    Meter = Metres,
    Meters = Metres,
    Metre = Metres,
    Metric = Metres,
    Imperial = Feet,
    Unknown = Undefined,
    None = Undefined,
    Default = Undefined
}
