using System.Text.Json;
using System.Text.Json.Serialization;

using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Json;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base
{
    /// <summary>
    /// Represents a base device event from Extreme.
    /// </summary>
    public record BaseDeviceEvent : BaseExtremeEvent
    {
        /// <summary>
        /// Gets or sets the site ID.
        /// </summary>
        public string SiteId { get; set; }

        /// <summary>
        /// Gets or sets the loyalty.
        /// </summary>
        public string Loyalty { get; set; }

        /// <summary>
        /// Gets or sets the first seen timestamp (milliseconds since Unix epoch).
        /// </summary>
        [JsonConverter(typeof(StringToLongConverter))]
        public long FirstSeen { get; set; }
    }
}
