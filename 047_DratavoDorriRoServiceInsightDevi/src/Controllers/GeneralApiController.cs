namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Mvc;
    using Dratavo.DorriRo.Framework.RestApi.Security;
    using Dratavo.DorriRo.Framework.Security.Extensions;
    using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

    /// <summary>
    /// Handles api controller requests.
    /// </summary>
    [Route("general")]
    [Authorize]
    [LicenseAuthorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class GeneralApiController : ApiControllerBase
    {
        private readonly GeneralService generalService;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralApiController" /> class.
        /// </summary>
        /// <param name="generalService">The general service injected by Unity.</param>
        public GeneralApiController(GeneralService generalService)
        {
            this.generalService = generalService;
        }

        /// <summary>
        /// Gets the custom attributes for a given MobiControl instance.
        /// </summary>
        /// <param name="mcInstanceId">MobiControl Instance Id</param>
        /// <returns>string</returns>
        [HttpGet]
        [Route("customAttributes/{mcInstanceId}")]
        public IActionResult GetAttributeValues(int mcInstanceId)
        {
            // Responses from this controller are strings from the service, sent as content without
            // further shaping.
            var response = generalService.GetCustomAttributes(mcInstanceId);

            return Content(response);
        }

        /// <summary>
        /// Gets the system custom attribute fields for a given MobiControl instance.
        /// </summary>
        /// <param name="mcInstanceId">The MobiControl instance identifier.</param>
        /// <returns>JSON string of system custom attribute fields.</returns>
        [HttpGet]
        [Route("customAttributeFields/{mcInstanceId}")]
        public IActionResult GetCustomAttributeFields(int mcInstanceId)
        {
            var response = generalService.GetCustomAttributeFields(mcInstanceId);

            return Content(response);
        }

        /// <summary>
        /// Gets the values of a specific custom attribute for a given MobiControl instance.
        /// </summary>
        /// <param name="mcInstanceId">The MobiControl instance identifier.</param>
        /// <param name="attrName">The attribute name.</param>
        /// <param name="q">Optional search text.</param>
        /// <param name="take">Maximum number of values to return.</param>
        /// <returns>JSON string of distinct values.</returns>
        [HttpGet]
        [Route("customAttributeValues/{mcInstanceId}/{attrName}")]
        public IActionResult GetCustomAttributeValues(int mcInstanceId, string attrName, [FromQuery] string q = null, [FromQuery] int take = 50)
        {
            // take defaults to 50 and q to null when the query omits them; neither is
            // range-checked here.
            var response = generalService.GetCustomAttributeValues(mcInstanceId, attrName, q, take);

            return Content(response);
        }

        /// <summary>
        /// Get a nested collection of dynamic groups that descend from a given group.
        /// </summary>
        /// <param name="id">Profile id</param>
        /// <param name="parentId">Group id to search from</param>
        /// <returns>A collection of all dynmaic groups that are descendents of the given group.</returns>
        [HttpGet]
        [Route("dynamicGroups/{id}/{parentId}")]
        public IActionResult GetDynamicGroups(int id, string parentId)
        {
            // Group lookups pass the caller's public id so the service can limit results to what
            // that user may see.
            var userId = base.User.Identity.GetUserInfoPublicId();
            var response = generalService.GetRootGroups(id, userId, parentId);

            return Content(response);
        }

        /// <summary>
        /// This method helps to get parent group list
        /// </summary>
        /// <returns>Return GroupId</returns>
        [HttpPost]
        [Route("ascendant")]
        public IActionResult GetAscendant([FromBody] string groupIds)
        {
            // groupIds arrives as one JSON string from the body, not as a list; parsing is left to
            // the service.
            var userId = base.User.Identity.GetUserInfoPublicId();
            var response = generalService.GetParentList(groupIds, userId);

            return Content(response);
        }

        /// <summary>
        /// Gets the groups that the user has selected.
        /// </summary>
        /// <param name="mcInstanceId">The mc instance identifier.</param>
        /// <param name="searchText">The search text.</param>
        /// <returns>List of all groups.</returns>
        [Route("search/{mcInstanceId}/{searchText}")]
        [HttpGet]
        public IActionResult GetGroupSearch(int mcInstanceId, string searchText)
        {
            var userId = base.User.Identity.GetUserInfoPublicId();
            // searchText is a route segment, so it cannot hold '/' and must be URL-encoded by the
            // client.
            var response = generalService.GetGroupsSearch(mcInstanceId, searchText, userId);

            return Content(response);
        }
    }
}
