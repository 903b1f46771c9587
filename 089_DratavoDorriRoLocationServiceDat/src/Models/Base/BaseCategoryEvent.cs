using System.Text.Json;
using System.Text.Json.Serialization;

using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Json;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base
{
    /// <summary>
    /// Represents a base category event from Extreme.
    /// </summary>
    public record BaseCategoryEvent : BaseExtremeEvent
    {
        /// <summary>
        /// Gets or sets the category IDs.
        /// </summary>
        public string[] Categories { get; set; }

        /// <summary>
        /// Gets or sets the first seen timestamp (milliseconds since Unix epoch).
        /// </summary>
        [JsonConverter(typeof(StringToLongConverter))]
        public long FirstSeen { get; set; }

        /// <summary>
        /// Gets or sets the device type.
        /// </summary>
        public string DeviceType { get; set; }
    }
}
