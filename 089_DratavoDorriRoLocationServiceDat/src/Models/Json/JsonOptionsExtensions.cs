using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Json
{
    /// <summary>
    /// Represents extensions for deserialization.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class JsonOptionsExtensions
    {
        /// <summary>
        /// Configures default options.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>The configured options.</returns>
        public static JsonSerializerOptions ConfigureDefaultOptions(this JsonSerializerOptions options)
        {
            // Matching ignores case, so camelCase names from the feed bind to the PascalCase
            // properties without per-property name attributes.
            options.PropertyNameCaseInsensitive = true;

            // The same instance is mutated and returned so the call can be chained.
            return options;
        }
    }
}
