/*
 * An empty-route GET under the customdata prefix returns CustomData items; the interface carries
 * Authorize.
 */
using System.Collections.Generic;

using Dratavo.Api.Metadata;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    [Authorize]
    [RoutePrefix("customdata")]
    public interface ICustomDataController
    {
        [HttpGet, Route("")]
        IEnumerable<CustomData> GetCustomData();
    }
}
