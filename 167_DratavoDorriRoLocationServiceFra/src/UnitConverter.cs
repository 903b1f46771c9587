using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.Framework.Core;

/// <summary>
/// Conversion tool between different units of measure.
/// </summary>
public static class UnitConverter
{
    /// <summary>
    /// Metres per unit; converting multiplies by the source factor and divides by the target one.
    /// </summary>
    private static readonly IReadOnlyDictionary<UnitOfMeasurement, float> Factors =
        new Dictionary<UnitOfMeasurement, float>
        {
            [UnitOfMeasurement.Undefined] = float.NaN, // Cannot convert or measure this type
            [UnitOfMeasurement.Feet] = 0.3048f,
            [UnitOfMeasurement.Meter] = 1f
        };

    /// <summary>
    /// Current UOM that is default for the service.
    /// </summary>
    public static UnitOfMeasurement InternalUom => UnitOfMeasurement.Meter;

    /// <summary>
    /// Conversion to the internal UOM <see cref="InternalUom"/>.
    /// </summary>
    public static float Convert(this float value, UnitOfMeasurement from) => Convert(value, from, InternalUom, false);

    /// <summary>
    /// Convert <paramref name="value"/> from <paramref name="from"/> to <paramref name="to"/> unit of measurement.
    /// </summary>
    /// <param name="value">Value to convert.</param>
    /// <param name="from">Original UOM</param>
    /// <param name="to">Target UOM</param>
    /// <param name="returnUndefinedIfConversionFails">Attempt to convert from/to Undefined UOM</param>
    /// <returns>Converted value or <see cref="float.NaN"/> when failing to convert to/from Undefined</returns>
    public static float Convert(float value, UnitOfMeasurement from, UnitOfMeasurement to,
        bool returnUndefinedIfConversionFails)
    {
        // Enum values absent from the table throw instead of producing NaN.
        if (!Factors.TryGetValue(from, out var factorFrom))
        {
            throw new ArgumentException($"Conversion from unit {from} is not supported", nameof(from));
        }

        if (!Factors.TryGetValue(to, out var factorTo))
        {
            throw new ArgumentException($"Conversion to unit {to} is not supported", nameof(to));
        }

        // When the flag is false, Undefined on either side returns the value unchanged; when it is
        // true, the NaN factor makes the result NaN.
        if (!returnUndefinedIfConversionFails &&
            (from == UnitOfMeasurement.Undefined || to == UnitOfMeasurement.Undefined))
        {
            return value;
        }

        // E.g. 10 feet to metres: 10 * 0.3048 / 1 = 3.048; metres to feet divides by 0.3048.
        return value * factorFrom / factorTo;
    }
}
