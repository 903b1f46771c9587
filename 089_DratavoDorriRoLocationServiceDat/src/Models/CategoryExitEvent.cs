using System.Text.Json.Serialization;

using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Json;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models
{
    /// <summary>
    /// Represents a category exit event from Extreme.
    /// </summary>
    public record CategoryExitEvent : BaseCategoryEvent
    {
        /// <summary>
        /// Gets or sets the dwell.
        /// </summary>
        [JsonConverter(typeof(StringToLongConverter))]
        public long Dwell { get; set; }

        /// <summary>
        /// Gets or sets the engagement.
        /// </summary>
        public string Engagement { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the hashed name.
        /// </summary>
        public string HName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        public string IP { get; set; } = string.Empty;
    }
}
