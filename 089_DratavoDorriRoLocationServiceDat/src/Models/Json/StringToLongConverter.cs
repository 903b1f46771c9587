namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Json
{
    /// <summary>
    /// Represents a converter to convert a string to long.
    /// </summary>
    public class StringToLongConverter : System.Text.Json.Serialization.JsonConverter<long>
    {
        /// <summary>
        /// Reads the specified JSON payload.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="typeToConvert">The type to convert.</param>
        /// <param name="options">The options.</param>
        /// <returns>Operation result.</returns>
        public override long Read(
            ref System.Text.Json.Utf8JsonReader reader,
            Type typeToConvert,
            System.Text.Json.JsonSerializerOptions options)
        {
            // Unlike the float converter, this path throws when the number has a fraction or lies
            // outside the long range, e.g. 1.5.
            if (reader.TokenType == System.Text.Json.JsonTokenType.Number)
            {
                return reader.GetInt64();
            }

            // A string such as "1234" parses with the invariant culture; "12.5" or an empty string
            // fails and falls through.
            if (reader.TokenType == System.Text.Json.JsonTokenType.String &&
                long.TryParse(reader.GetString(), System.Globalization.CultureInfo.InvariantCulture, out long parsed))
            {
                return parsed;
            }

            // Null, unparsable strings and other tokens all yield 0, which callers cannot tell
            // apart from a sent zero.
            return 0L;
        }

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="options">The options.</param>
        public override void Write(
            System.Text.Json.Utf8JsonWriter writer,
            long value,
            System.Text.Json.JsonSerializerOptions options) => writer.WriteNumberValue(value);
    }
}
