/*
 * Serves the "webapp" routes for licensed callers with "AccessOI" access. Every action also
 * requires "ManageWebAppMapping". The GET actions return the service's category, info and list
 * strings as text. The two POST actions pass the raw request body to the service and turn its
 * status string into a response.
 */
using System;
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.Insight.DeviceAnalysis.Lib;
using Dratavo.Insight.DeviceAnalysis.Lib.Services;

namespace Dratavo.Insight.DeviceAnalysis.Api.Controllers
{
    [Route("webapp")]
    [Authorize]
    [LicenseAuthorize]
    [HasAnyGeneralAccess("AccessOI")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class WebAppController : ApiControllerBase
    {
        readonly WebAppService _service;

        public WebAppController(WebAppService service)
        {
            this._service = service;
        }

        [Route("categories")]
        [HttpGet]
        [HasAnyGeneralAccess("ManageWebAppMapping")]
        public IActionResult GetCategories()
        {
            string categories = this._service.GetCategories();
            return Content(categories);
        }

        [Route("categories")]
        [HttpPost]
        [HasAnyGeneralAccess("ManageWebAppMapping")]
        public async System.Threading.Tasks.Task<IActionResult> SetCategories()
        {
            // The body is read before the try block, so a failure while reading is not turned into
            // a 400.
            string webAppCategoryList = await this.Request.Content.ReadAsStringAsync();
            try
            {
                string status = this._service.SetCategories(webAppCategoryList);

                // Only the exact, case-sensitive status "Success" gives a 200. Any other status is
                // returned as the 400 body.
                if (status == "Success")
                {
                    return Ok();
                }
                else
                {
                    return BadRequest(status);
                }

            }
            catch (Exception)
            {
                // The exception detail is dropped, and the caller gets an empty 400.
                return BadRequest();
            }
        }

        [Route("info/{webAppId}")]
        [HttpGet]
        [HasAnyGeneralAccess("ManageWebAppMapping")]
        public IActionResult GetWebAppInfo(int webAppId)
        {
            string categories = _service.GetWebAppInfo(webAppId);
            return Content(categories);
        }

        [Route("webapplist")]
        [HttpGet]
        [HasAnyGeneralAccess("ManageWebAppMapping")]
        public IActionResult GetWebAppList()
        {
            string webAppList = _service.GetWebAppList();
            return Content(webAppList);
        }

        [Route("webapplist")]
        [HttpPost]
        [HasAnyGeneralAccess("ManageWebAppMapping")]
        public async System.Threading.Tasks.Task<IActionResult> SetWebAppList()
        {
            string webAppList = await this.Request.Content.ReadAsStringAsync();
            try
            {
                string status = _service.SetWebAppList(webAppList);

                if (status == "Success")
                {
                    return Ok();
                }
                else
                {
                    return BadRequest(status);
                }

            }
            catch (Exception)
            {
                return BadRequest();
            }
        }
    }
}
