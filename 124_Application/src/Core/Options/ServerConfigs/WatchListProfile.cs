/*
 * Watch list profile read from JSON whose short key names are mapped by JsonPropertyName. A
 * profile holds Topic entries, each with its own Config, and CompositeTopics that refer to topics
 * by integer id. FlexibleStringConverter lets opVal arrive as a string or a number and always
 * keeps it as text.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Application.Core.Options.ServerConfigs
{
    public record WatchListProfile
    {
        [JsonPropertyName("wId")] public int WatchListId { get; set; } = 0;
        [JsonPropertyName("Name")] public string Name { get; set; } = "";
        /// <summary>
        /// wVer and osId fall back to -1 when the JSON omits them, while the other integers fall
        /// back to 0 and efr falls back to 15.
        /// </summary>
        [JsonPropertyName("wVer")] public int Version { get; set; } = -1;
        [JsonPropertyName("efr")] public int WatchlistPeriod { get; set; } = 15;
        [JsonPropertyName("osId")] public int OsId { get; set; } = -1;
        [JsonPropertyName("tLst")] public Topic[] Topics { get; set; } = Array.Empty<Topic>();
        [JsonPropertyName("comp")] public CompositeTopics[] Composites { get; set; } = Array.Empty<CompositeTopics>();

        public record Topic
        {
            [JsonPropertyName("tId")] public int TopicId { get; set; }
            [JsonPropertyName("notify")] public bool Notify { get; set; } = false;
            [JsonPropertyName("cfg")] public Config Configs { get; set; } = new Config();

            public record Config
            {
                [JsonPropertyName("values")] public int[] Values { get; set; } = Array.Empty<int>();
                [JsonPropertyName("op")] public int Opr { get; set; } = 0;
                /// <summary>
                /// Without this converter, a numeric opVal would make deserialization fail. With
                /// it, opVal 2.5 becomes "2.5".
                /// </summary>
                [JsonPropertyName("opVal"), JsonConverter(typeof(FlexibleStringConverter))] public string OperatorValue { get; set; } = "";
                /// <summary>
                /// These two have no initializer, so missing keys leave them at 0.
                /// </summary>
                [JsonPropertyName("occur")] public int Occur { get; set; }
                [JsonPropertyName("occurVal")] public int OccurValue { get; set; }
                [JsonPropertyName("hrs")] public int Hours { get; set; } = 0;
                [JsonPropertyName("hrDropdown")] public int HrDropdown { get; set; } = 0;
            }
        }

        public record CompositeTopics
        {
            [JsonPropertyName("tId")] public int TopicId { get; set; }
            /// <summary>
            /// Unlike the outer tLst, this tLst holds plain topic ids, not Topic records.
            /// </summary>
            [JsonPropertyName("tLst")] public int[] Topics { get; set; } = Array.Empty<int>();
        }
    }

    /// <summary>
    /// String converter that accepts JSON strings or numbers. It is attached by attribute to
    /// OperatorValue only.
    /// </summary>
    public class FlexibleStringConverter : JsonConverter<string>
    {
        public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Numbers are read as decimal and turned into text, so both "5" and 5 give "5". Any
            // other token, including null, gives "". The text is formatted with the invariant
            // culture.
            return reader.TokenType switch
            {
                JsonTokenType.String => reader.GetString() ?? "",
                JsonTokenType.Number => reader.GetDecimal().ToString(System.Globalization.CultureInfo.InvariantCulture),
                _ => ""
            };
        }

        public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
        {
            // This always writes a JSON string, so an opVal that was read as the number 5 is
            // written back as "5".
            writer.WriteStringValue(value);
        }
    }
}
