/*
 * Write-only JSON converter for a value that is a string, int, long or float. Numbers go out as
 * JSON numbers, while strings are first parsed as JSON and embedded as that JSON, falling back to
 * an escaped string when parsing fails.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using OneOf;

namespace Application.Converters;

internal sealed class OneOfPrimitiveConverter : JsonConverter<OneOf<string, int, long, float>>
{
    public override OneOf<string, int, long, float> Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // Reading is not supported, so deserializing this type through the converter always
        // throws.
        throw new NotSupportedException();
    }
    
    public override void Write(
        Utf8JsonWriter writer,
        OneOf<string, int, long, float> value,
        JsonSerializerOptions options)
    {
        Action<string, Utf8JsonWriter> writeParsedOrRaw = WriteParsedOrRaw;

        value.Switch(
            s => writeParsedOrRaw(s, writer),
            writer.WriteNumberValue, 
            writer.WriteNumberValue, 
            writer.WriteNumberValue);
    }
    
    private static void WriteParsedOrRaw(string data, Utf8JsonWriter writer)
    {
        // Special handling for string types that may in fact contain JSON values.
        // When it fails, the string value is escaped and writes verbatim.
        try
        {
            // For example, the string 42 is written as the number 42 and an object literal is
            // written as an object, while hello fails parsing and is written as "hello".
            using var root = JsonDocument.Parse(data);
            JsonSerializer.Serialize(writer, root);
        }
        catch (JsonException)
        {
            writer.WriteStringValue(data);
        }
    }
}
