using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Framework.Core;

/// <summary>
/// Conversion tool for map details.
/// </summary>
public static class UnitConverterExtensions
{
    /// <summary>
    /// Converts <paramref name="details"/> dimensions and offsets using <see cref="MapDetails.Units"/> to
    /// <see cref="UnitConverter.InternalUom"/>.
    /// </summary>
    public static void ConvertToInternalUom(this MapDetails? details)
    {
        // Null details or unset units leave everything untouched.
        if (details?.Units is null)
        {
            return;
        }

        // Undefined units leave the numbers unchanged, since the short overload passes false.
        details.Width = UnitConverter.Convert(details.Width, details.Units.Value);
        details.Length = UnitConverter.Convert(details.Length, details.Units.Value);
        details.OffsetX = UnitConverter.Convert(details.OffsetX, details.Units.Value);
        details.OffsetY = UnitConverter.Convert(details.OffsetY, details.Units.Value);
        // Set last, because every line above reads the original unit; running the method again
        // then changes nothing, as the metre factor is 1.
        details.Units = UnitConverter.InternalUom;
    }
}
