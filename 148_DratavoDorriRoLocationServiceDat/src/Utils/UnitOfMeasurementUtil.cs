using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Utils;
/// <summary>
/// Util class provide unit of measurement.
/// </summary>
public static class UnitOfMeasurementUtil
{
    /// <summary>
    /// Fallback lookup, ignoring case, for names that Enum.TryParse does not accept.
    /// </summary>
    private static readonly Dictionary<string, UnitOfMeasurement> UnitSynonyms = new(StringComparer.OrdinalIgnoreCase)
    {
        { "Meters", UnitOfMeasurement.Meters }
    };

    /// <summary>
    /// Gets a unit of measurement by parsing a string representation.
    /// Supports both enum names and their synonyms (e.g. "Meters")
    /// </summary>
    /// <param name="value">The string value to parse.</param>
    /// <returns>A UnitOfMeasurement enum if valid; otherwise, Unknown.</returns>
    public static UnitOfMeasurement GetUnitOfMeasurement(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return UnitOfMeasurement.Unknown;

        // Trimmed so padded input such as " meters " still matches an enum name or synonym.
        value = value.Trim();

        // Enum.TryParse also accepts numeric strings, so "5" parses to that underlying value even
        // when no member has it.
        if (Enum.TryParse(value, ignoreCase: true, out UnitOfMeasurement result))
            return result;

        return UnitSynonyms.TryGetValue(value, out var mapped) ? mapped : UnitOfMeasurement.Unknown;
    }
}
