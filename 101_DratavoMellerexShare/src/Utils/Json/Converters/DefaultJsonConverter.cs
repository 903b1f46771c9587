/*
 * Converts values of T by handing them straight back to JsonSerializer.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.Mellerex.Share.Utils.Json.Converters
{
    /// <summary>
    /// Fallback to Default Converter.
    /// </summary>
    public class DefaultJsonConverter<T> : JsonConverter<T>
    {
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The options are not passed on, so the nested calls use default serializer settings
            // and do not pick this converter again.
            return JsonSerializer.Deserialize<T>(ref reader);
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value);
        }
    }
}
