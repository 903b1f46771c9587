namespace Dratavo.MobiControl.Contracts.PublicApi.Geofences
{
    /// <summary>
    /// Represents the summary of a given geofence
    /// </summary>
    public class GeofenceSummary
    {
        /// <summary>
        /// The name of the geofence
        /// </summary>
        public string Name { get; set; }
    }
}
