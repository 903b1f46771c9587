using System;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Models
{
    /// <summary>
    /// An access point plus the floor-plan image it is placed on; null means no image is given.
    /// </summary>
    public record AccessPointRequest : AccessPoint
    {
        /// <summary>
        /// Gets the Id of the Location Image that the Access Point lies on
        /// </summary>
        public Guid? LocationImageId { get; set; }
    }
}
