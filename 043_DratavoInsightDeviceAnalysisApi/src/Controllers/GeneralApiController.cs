/*
 * Thin read endpoints for custom attributes and device groups: attribute values by instance, child
 * groups under a parent, the ancestor list of given groups, and group search. Each group query
 * passes the caller's public user id to GeneralService along with the route or body values. The
 * service's string result is returned as text/plain.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.Insight.DeviceAnalysis.Lib.Services;
using Dratavo.DorriRo.Framework.Session;
using System.Net.Http.Formatting;
using Microsoft.AspNetCore.Authorization;


namespace Dratavo.Insight.DeviceAnalysis.Api.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Authorize]
    [LicenseAuthorize]
    [Route("general")]
    public class GeneralApiController : ApiControllerBase
    {
        private readonly GeneralService _generalService;
        public GeneralApiController(GeneralService generalService)
        {
            _generalService = generalService;
        }

        [HttpGet]
        [Route("customAttributes/{mcInstanceId}")]
        public IActionResult GetAttributeValues(int mcInstanceId)
        {
            var result = _generalService.GetCustomAttributes(mcInstanceId);
            return Content(result);
        }

        [HttpGet]
        [Route("dynamicGroups/{id}/{parentId}")]
        public IActionResult GetDynamicGroups(int id, string parentId)
        {
            var user = User.Identity.GetUserInfoPublicId();
            var result = _generalService.GetRootGroups(id, user, parentId);
            return Content(result);
        }

        [HttpPost]
        [Route("ascendant")]
        public IActionResult GetAscendant([FromBody] string groupIds)
        {
            var user = User.Identity.GetUserInfoPublicId();
            var result = _generalService.GetParentList(groupIds, user);
            return Content(result);
        }

        [HttpGet]
        [Route("search/{mcInstanceId}/{searchText}")]
        public IActionResult GetGroupSearch(int mcInstanceId, string searchText)
        {
            var user = User.Identity.GetUserInfoPublicId();
            var result = _generalService.GetGroupsSearch(mcInstanceId, searchText, user);
            return Content(result);
        }
    }
}
