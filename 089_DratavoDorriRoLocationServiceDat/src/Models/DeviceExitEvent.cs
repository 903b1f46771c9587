using System.Text.Json.Serialization;

using Dratavo.Utilities.Extensions;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Json;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models
{
    /// <summary>
    /// Represents a device exit event from Extreme.
    /// </summary>
    public record DeviceExitEvent : BaseDeviceEvent
    {
        /// <summary>
        /// Gets or sets the best sensor MAC address.
        /// </summary>
        public string BestSensorMac { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the best RSSI.
        /// </summary>
        public float BestRssi { get; set; }

        /// <summary>
        /// Gets or sets the engagement.
        /// </summary>
        public string Engagement { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the visit type.
        /// </summary>
        public string VisitType { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the dwell.
        /// </summary>
        [JsonConverter(typeof(StringToLongConverter))]
        public long Dwell { get; set; }

        /// <summary>
        /// Gets the event time.
        /// </summary>
        public override long EventTime => Timestamp == 0 ? LastSeen : Timestamp;

        /// <summary>
        /// Adjusts this event with additional context.
        /// </summary>
        /// <param name="cache">The device position cache to use for adjustment.</param>
        /// <returns>The adjusted event.</returns>
        public virtual DeviceExitEvent Adjust(IDevicePositionCache? cache)
        {
            // Adjustment needs both a client MAC and a cache; with an empty or null MAC, or no
            // cache, the event comes back unchanged with its own floor.
            if (!ClientMac.IsNullOrEmpty() && cache != null)
            {
                var lastKnownPosition = cache.GetLastKnownVisiblePosition(ClientMac);

                // With no last known visible position for this MAC, FloorId keeps the value that
                // was deserialized.
                if (lastKnownPosition != null)
                {
                    // The exit takes its floor from the cached position, overwriting any floor
                    // already on the event.
                    FloorId = lastKnownPosition.InternalFloorId;
                }
            }

            // The same instance is returned, mutated in place, not a copy, so callers holding
            // either reference see the new floor.
            return this;
        }
    }
}
