namespace Dratavo.MobiControl.Contracts.PublicApi.Geofences
{
    /// <summary>
    /// Represents a location
    /// </summary>
    public class LatLong
    {
        /// <summary>
        /// The latitude of the location
        /// </summary>
        public double Latitude { get; set; }

        /// <summary>
        /// The longitude of the location
        /// </summary>
        public double Longitude { get; set; }
    }
}
