/*
 * An empty-route GET under the customattributes prefix returns CustomAttribute items; the
 * interface carries Authorize.
 */
using System.Collections.Generic;

using Dratavo.Api.Metadata;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    [RoutePrefix("customattributes")]
    [Authorize]
    public interface ICustomAttributesController
    {
        [HttpGet, Route("")]
        IEnumerable<CustomAttribute> GetCustomAttributes();
    }
}
