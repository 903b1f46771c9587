using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Registered on byte array properties so binary data travels as a Base64 string. A JSON null is
/// read as an empty array, and text that is not Base64 throws FormatException.
/// </summary>
public class CustomStringByteArrayConverter : JsonConverter<byte[]>
{
    // Read method: from JSON string to byte[] (Base64 encoded string to byte array)
    public override byte[] Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Read the string value from JSON
        var base64String = reader.GetString() ?? string.Empty;

        // Convert Base64 string back to byte array
        return Convert.FromBase64String(base64String);
    }

    // Write method: from byte[] to JSON string (byte array to Base64 encoded string)
    public override void Write(Utf8JsonWriter writer, byte[] value, JsonSerializerOptions options)
    {
        // Convert byte array to Base64 string
        var base64String = Convert.ToBase64String(value);

        // Write the string value to JSON
        writer.WriteStringValue(base64String);
    }
}
