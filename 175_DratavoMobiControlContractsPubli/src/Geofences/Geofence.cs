using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.Geofences
{
    /// <summary>
    /// Represents a geofence
    /// </summary>
    public class Geofence
    {
        /// <summary>
        /// The name of the geofence
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The corners of the geofence
        /// </summary>
        public IEnumerable<LatLong> Vertices { get; set; }
    }
}
