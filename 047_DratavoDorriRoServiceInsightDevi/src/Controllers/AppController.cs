/*
 * Exposes the app category and mapping endpoints, each a thin pass-through to AppService that
 * returns the service's JSON string unchanged. Every route needs an authenticated, licensed caller
 * with the class-level general access, and each action adds the mapping-management permission. The
 * POST actions read the raw request body as text and hand it on unparsed. Failures in the update
 * and reset paths come back as a bare 400 with no detail.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.RestApi.Security;
using System;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    [Route("apps")]
    [Authorize]
    [LicenseAuthorize]
    [HasAnyGeneralAccess(DorriRoGlobalUserPermissions.AccessOI)]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class AppController : ApiControllerBase
    {
        private readonly AppService _service;

        public AppController(AppService service)
        {
            _service = service;
        }

        [HttpGet]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageAppMapping)]
        [Route("categories")]
        public IActionResult GetCategories()
        {
            var result = _service.GetCategories();

            return Content(result);
        }
        
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageAppMapping)]
        [HttpGet]
        [Route("info/{appId}")]
        public IActionResult GetAppInfo(string appId)
        {
            var result = _service.GetAppInfo(appId);

            return Content(result);
        }

        [HttpPost]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageAppMapping)]
        [Route("categories")]
        public async Task<IActionResult> UpdateCategories()
        {
            // The body is read as a plain string rather than bound, so no model binding or
            // validation runs here and the text goes to the service as sent.
            var json = await Request.Content.ReadAsStringAsync();

            try
            {
                var result = _service.UpdateCategories(json);

                // An empty JSON array from the service is treated as a failed update and mapped to
                // 400, the same answer as a thrown exception.
                if (result == "[]")
                {
                    return BadRequest();
                }

                return Content(result);
            }
            catch (Exception)
            {
                return BadRequest();
            }
        }

        [HttpGet]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageAppMapping)]
        [Route("mappings")]
        public IActionResult GetMappings()
        {
            var result = _service.GetMappings();

            return Content(result);
        }

        [HttpPost]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageAppMapping)]
        [Route("mappings")]
        public async Task<IActionResult> UpdateMappings()
        {
            var json = await Request.Content.ReadAsStringAsync();

            try
            {
                // Unlike the category update, an empty array result here is passed through as a
                // success.
                var result = _service.UpdateMappings(json);

                return Content(result);
            }
            catch (Exception)
            {
                return BadRequest();
            }
        }

        /// <summary>
        /// Although this is a GET, the route calls ResetMappings. An empty array result or any
        /// exception gives 400; otherwise the returned mappings are sent back.
        /// </summary>
        [HttpGet]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageAppMapping)]
        [Route("mappings/default")]
        public IActionResult ResetMappings()
        {
            try
            {
                var result = _service.ResetMappings();

                if (result == "[]")
                {
                    return BadRequest();
                }

                return Content(result);
            }
            catch (Exception)
            {
                return BadRequest();
            }
        }
    }
}
