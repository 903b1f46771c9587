namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Json
{
    /// <summary>
    /// Represents a converter to convert a string to float.
    /// </summary>
    public class StringToFloatConverter : System.Text.Json.Serialization.JsonConverter<float>
    {
        /// <summary>
        /// Reads the specified JSON payload.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="typeToConvert">The type to convert.</param>
        /// <param name="options">The options.</param>
        /// <returns>Operation result.</returns>
        public override float Read(
            ref System.Text.Json.Utf8JsonReader reader,
            Type typeToConvert,
            System.Text.Json.JsonSerializerOptions options)
        {
            // A numeric token that cannot be read as a float falls through to the final zero
            // rather than throwing.
            if (reader.TokenType == System.Text.Json.JsonTokenType.Number && reader.TryGetSingle(out float value))
            {
                return value;
            }

            // Quoted numbers are parsed with the invariant culture, so "1.5" means one and a half
            // whatever the server locale is.
            if (reader.TokenType == System.Text.Json.JsonTokenType.String &&
                float.TryParse(reader.GetString(), System.Globalization.CultureInfo.InvariantCulture, out float parsed))
            {
                return parsed;
            }

            // Null, booleans, unparsable strings and any other token all read as 0, so a missing
            // value cannot be told apart from a real zero.
            return 0f;
        }

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="options">The options.</param>
        public override void Write(
            System.Text.Json.Utf8JsonWriter writer,
            float value,
            System.Text.Json.JsonSerializerOptions options) => writer.WriteNumberValue(value);
    }
}
