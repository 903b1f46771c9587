using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.Service.LocationManager.Api.Models;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Cameras
{
    /// <summary>
    /// Checks the rows of a bulk camera import before they are created.
    /// </summary>
    public interface ICameraBulkProcessor
    {
        /// <summary>
        /// For each row: the video agent (XVA) whose FQDN the row names, and whether the camera name is still free on it.
        /// </summary>
        Task<List<CameraBulkLookUpResponseModel>> LookUpXvaAndValidateCameraName(List<CameraBulkLookUpModel> request, CancellationToken cancellationToken);
    }
}
