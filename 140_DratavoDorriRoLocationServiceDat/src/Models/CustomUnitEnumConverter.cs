/*
 * Maps units of measurement to and from JSON strings, accepting several spellings on read and
 * writing one fixed spelling per unit.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Models;

/// <summary>
/// Converts units of measurement to and from their JSON string names.
/// </summary>
/// <seealso cref="JsonConverter{UnitOfMeasurement}" />
public class CustomUnitEnumConverter : JsonConverter<UnitOfMeasurement>
{
    /// <inheritdoc />
    public override UnitOfMeasurement Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        var stringValue = reader.GetString() ?? string.Empty;
        // Lowercasing makes matching case-insensitive, so "Meters" or "FEET" map to a unit;
        // unrecognized text, including a null read as empty, gives Undefined instead of throwing.
        return stringValue.ToLower() switch
        {
            "feet" or "foot" => UnitOfMeasurement.Feet,
            "metre" or "metres" or "meter" or "meters" => UnitOfMeasurement.Metre,
            _ => UnitOfMeasurement.Undefined
        };
    }

    /// <inheritdoc />
    public override void Write(
        Utf8JsonWriter writer,
        UnitOfMeasurement value,
        JsonSerializerOptions options)
    {
        // Singular names are written, so a value read from "feet" goes out as "foot"; any other
        // value becomes "undefined", which Read maps back to Undefined.
        var stringValue = value switch
        {
            UnitOfMeasurement.Feet => "foot",
            UnitOfMeasurement.Metre => "meter",
            _ => "undefined"
        };
        writer.WriteStringValue(stringValue);
    }
}
