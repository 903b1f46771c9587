/*
 * Lets System.Text.Json read a nullable int from a JSON number, a numeric string or null, and
 * writes it back as a plain number or null.
 */
using CsvHelper.Configuration.Attributes;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public class NonStrictNumberConverter : JsonConverter<int?>
    {
        public override int? Read(
            ref Utf8JsonReader reader,
            System.Type typeToConvert,
            JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Null:
                    return null;

                case JsonTokenType.String:
                    var str = reader.GetString();
                    // Empty or whitespace-only text, such as "" or " ", becomes null rather than
                    // failing to parse.
                    if (string.IsNullOrWhiteSpace(str)) return null;
                    // "42" yields 42; non-numeric or out-of-range text makes int.Parse throw.
                    return int.Parse(str);

                case JsonTokenType.Number:
                    return reader.GetInt32();

                default:
                    // Booleans, arrays and objects are rejected.
                    throw new JsonException($"Unexpected token type: {reader.TokenType}");
            }
        }

        public override void Write(Utf8JsonWriter writer, int? value, JsonSerializerOptions options)
        {
            if (!value.HasValue)
            {
                writer.WriteNullValue();
                return;
            }
            // A value read from "42" is written back as 42, without quotes.
            writer.WriteNumberValue(value.Value);
        }
    }
}
