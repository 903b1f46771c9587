/*
 * Reads and writes DateTimeOffset JSON values as strings in one fixed pattern with milliseconds
 * and a numeric offset, using invariant culture.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position;

/// <summary>
/// Converts date/time values in the fixed format used by Cisco Spaces.
/// </summary>
/// <seealso cref="JsonConverter{DateTimeOffset}" />
public class CiscoSpacesDateTimeConverter : JsonConverter<DateTimeOffset>
{
    private const string Format = "yyyy-MM-dd HH:mm:ss.fffzzz";

    /// <inheritdoc />
    public override DateTimeOffset Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // A JSON null becomes an empty string, which ParseExact rejects with a FormatException, as
        // it does any text not matching Format exactly.
        return DateTimeOffset.ParseExact(reader.GetString() ?? string.Empty, Format, CultureInfo.InvariantCulture);
    }

    /// <inheritdoc />
    public override void Write(
        Utf8JsonWriter writer,
        DateTimeOffset value,
        JsonSerializerOptions options)
    {
        // Converting to UTC first means the written offset is always +00:00, whatever offset the
        // value carried.
        writer.WriteStringValue(value.ToUniversalTime().ToString(Format, CultureInfo.InvariantCulture));
    }
}
