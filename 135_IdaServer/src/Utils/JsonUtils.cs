using System;
using Ida.Server.Errors;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ida.Server.Utils;

/// <summary>
/// Provides utility methods for deserializing and parsing JSON data with error handling and logging.
/// </summary>
/// <remarks>This class simplifies JSON operations by wrapping Newtonsoft.Json functionality and integrating
/// logging for error tracking.</remarks>
internal static class JsonUtils
{
    /// <summary>
    /// Deserializes the specified JSON string into an object of type  <typeparamref name="T"/> using the provided
    /// logger for error reporting.
    /// </summary>
    /// <remarks>If deserialization fails, the method logs the error and throws an exception of type <see
    /// cref="InvalidBodyContentError"/>. This method expects the JSON string to be a valid JSON object or array.</remarks>
    /// <typeparam name="T">The type of the object to deserialize the JSON string into.</typeparam>
    /// <param name="json">The JSON string to deserialize. Must not be null or empty.</param>
    /// <param name="logger">The logger used to log errors encountered during deserialization.</param>
    /// <returns>An instance of type <typeparamref name="T"/> representing the deserialized JSON object.</returns>
    /// <exception cref="InvalidBodyContentError">Thrown when the JSON string cannot be deserialized into the specified type.</exception>
    public static T DeserializeObject<T>(string json, ILogger logger)
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings
            {
                DateParseHandling = DateParseHandling.None
            });
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Unable to deserialize object. Body: {Body}", json);
            throw new InvalidBodyContentError("Expected JSON Object or Array", ex);
        }
    }

    /// <summary>
    /// Parses a JSON string into a <see cref="JObject"/> instance.
    /// </summary>
    /// <remarks>This method uses the specified logger to record any errors encountered during parsing. It is
    /// expected that the JSON string represents a valid JSON object.</remarks>
    /// <param name="json">The JSON string to parse. Must represent a valid JSON object.</param>
    /// <param name="logger">The logger used to record errors that occur during parsing.</param>
    /// <returns>A <see cref="JObject"/> representing the parsed JSON object.</returns>
    /// <exception cref="InvalidBodyContentError">Thrown when the provided JSON string is not a valid JSON object or cannot be parsed.</exception>
    public static JObject Parse(string json, ILogger logger)
    {
        try
        {
            return JObject.Parse(json);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Unable to parse object. Body: {Body}", json);
            throw new InvalidBodyContentError("Expected JSON Object or Array", ex);
        }
    }
}
