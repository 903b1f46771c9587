using System.Collections.Generic;

using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.Geofences;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// A controller that handles Geofence-related REST API requests.
    /// </summary>
    [Authorize]
    [RoutePrefix("geofences")]
    public interface IGeofencesController
    {
        /// <summary>
        /// Creates a new geofence.
        /// </summary>
        /// <param name="geofenceAddRequest">Information of the geofence which is to be created.</param>
        [HttpPost]
        [Route("")]
        Geofence AddGeofence([FromBody] GeofenceAdd geofenceAddRequest);

        /// <summary>
        /// Deletes an existing geofence.
        /// </summary>
        /// <param name="name">Name of the geofence to be deleted.</param>
        [HttpDelete]
        [Route("{name}")]
        void DeleteGeofence([FromUri] string name);

        /// <summary>
        /// Gets an enumerable list of all geofences.
        /// </summary>
        [HttpGet]
        [Route("summary")]
        IEnumerable<GeofenceSummary> GetSummaries();

        /// <summary>
        /// Gets information of a single geofence.
        /// </summary>
        /// <param name="name">Name of the geofence to be returned.</param>
        [HttpGet]
        [Route("{name}")]
        Geofence GetGeofence(string name);

        /// <summary>
        /// Renames an existing geofence.
        /// </summary>
        /// <param name="name">Current name of the geofence to be renamed.</param>
        /// <param name="geofenceName">New name of the geofence.</param>
        [HttpPut]
        [Route("{name}")]
        void RenameGeofence([FromUri] string name, [FromBody] GeofenceRename geofenceName);
    }
}
