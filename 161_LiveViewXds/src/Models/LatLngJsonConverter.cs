/*
 * Writes a LatLng as an object with a single latLng string property, and refuses to read one back.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LiveView.Xds.Models;

internal sealed class LatLngJsonConverter : JsonConverter<LatLng>
{
    public override LatLng Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Deserialization is not supported, so any attempt to read a LatLng throws.
        throw new NotSupportedException();
    }

    public override void Write(Utf8JsonWriter writer, LatLng value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WritePropertyName("latLng");
        // Invariant culture keeps the decimal point, so 43.65 and -79.38 become the string
        // 43.65,-79.38. The raw text is still validated as JSON.
        writer.WriteRawValue(string.Create(CultureInfo.InvariantCulture, $"\"{value.Latitude},{value.Longitude}\""), false);
        writer.WriteEndObject();
    }
}
