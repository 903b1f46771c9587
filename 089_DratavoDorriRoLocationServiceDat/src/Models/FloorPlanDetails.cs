using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models
{
    /// <summary>
    /// Represents floor plan detailed position, as returned by Extreme.
    /// </summary>
    public readonly struct FloorPlanDetails
    {
        /// <summary>
        /// Gets metric width.
        /// </summary>
        [JsonPropertyName("metricWidth")]
        public float Width { get; init; }

        /// <summary>
        /// Gets metric height.
        /// </summary>
        [JsonPropertyName("metricHeight")]
        public float Length { get; init; }

        /// <summary>
        /// Gets device elevation.
        /// </summary>
        [JsonPropertyName("deviceElevation")]
        public float Elevation { get; init; }

        /// <summary>
        /// Gets scale.
        /// </summary>
        [JsonPropertyName("scale")]
        public float Scale { get; init; }
    }
}
