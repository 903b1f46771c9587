namespace Dratavo.MobiControl.Contracts.PublicApi.Geofences
{
    /// <summary>
    /// Represents a geofence that should be renamed
    /// </summary>
    public class GeofenceRename
    {
        /// <summary>
        /// The new name of the geofence
        /// </summary>
        public string Name { get; set; }
    }
}
