namespace Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

/// <summary>
/// Represents a list of recognized access point manufacturers and a fallback value for unrecognized ones.
/// </summary>
/// <remarks>Use this class to represent access point manufacturers in validation processes or UI components
/// where a fixed set of manufacturer names is required. The Unknown value should be used when the manufacturer cannot
/// be determined or is not listed among the supported vendors.</remarks>
// ReSharper disable once InconsistentNaming
public record AccessPointManufacturers
{
    /// <summary>
    /// nameof makes each value equal to its constant's name, so renaming a constant also changes
    /// the stored vendor string that existing data and comparisons rely on.
    /// </summary>
    public const string Cisco = nameof(Cisco);
    public const string Aruba = nameof(Aruba);
    public const string Extreme = nameof(Extreme);
    public const string Juniper = nameof(Juniper);
    /// <summary>
    /// Fallback for a vendor that is not recognized; it is a plain string like the others, so
    /// nothing here forces callers to use it.
    /// </summary>
    public const string Unknown = nameof(Unknown);
}
