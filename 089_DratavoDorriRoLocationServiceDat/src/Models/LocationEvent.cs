using System.Text.Json.Serialization;

using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Json;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models
{
    /// <summary>
    /// Represents an location event from Extreme.
    /// </summary>
    public record LocationEvent : BaseLocationEvent
    {
        /// <summary>
        /// Gets or sets a value indicating whether SQ changed.
        /// </summary>
        public bool SqChange { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether location is present.
        /// </summary>
        public bool LocPresent { get; set; }

        /// <summary>
        /// Gets or sets the hashed name.
        /// </summary>
        public string HName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        public string IP { get; set; } = string.Empty;

        /// <summary>
        /// These properties have no converter, so they must arrive as their JSON types; a quoted
        /// number in OrganizationId fails deserialization.
        /// </summary>
        public string TenantId { get; set; } = string.Empty;

        public int OrganizationId { get; set; }

        public string DeviceType { get; set; } = string.Empty;

        /// <summary>
        /// Obs defaults to an empty list, so a payload without observations gives an empty list
        /// rather than null.
        /// </summary>
        public List<Mac> Obs { get; set; } = [];
    }

    /// <summary>
    /// Represents a MAC entry with RSSI.
    /// </summary>
    public class Mac
    {
        /// <summary>
        /// Gets or sets the RSSI value.
        /// </summary>
        public float Rssi { get; set; }

        /// <summary>
        /// Gets or sets the sensor MAC address.
        /// </summary>
        public string SMac { get; set; } = string.Empty;
    }
}
