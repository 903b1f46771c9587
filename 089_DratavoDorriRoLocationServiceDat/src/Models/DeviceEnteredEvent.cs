using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models
{
    /// <summary>
    /// Represents a device entered event from Extreme.
    /// </summary>
    public record DeviceEnteredEvent : BaseDeviceEvent
    {
        /// <summary>
        /// Gets or sets the RSSI value.
        /// </summary>
        public float RssiValue { get; set; }
    }
}
