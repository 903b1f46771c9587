/*
 * Manages web-app categories and the web-app list through WebAppService. Every action needs
 * "ManageWebAppMapping" access in addition to the class-level "AccessOI" requirement. Reads return
 * the service's string as text. Writes read the raw request body as a string, pass it to the
 * service unparsed, and map the service's reply to a status code.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    [Route("webapp")]
    [Authorize]
    [LicenseAuthorize]
    [HasAnyGeneralAccess("AccessOI")]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class WebAppController : ApiControllerBase
    {
        private readonly WebAppService m_service;


        public WebAppController(WebAppService service)
        {
            m_service = service;
        }

        [HttpGet]
        [HasAnyGeneralAccess("ManageWebAppMapping")]
        [Route("categories")]
        public IActionResult GetCategories()
        {
            var categories = m_service.GetCategories();
            return Content(categories);
        }

        [HttpPost]
        [HasAnyGeneralAccess("ManageWebAppMapping")]
        [Route("categories")]
        public async Task<IActionResult> SetCategories()
        {
            // The body is read whole as a string and handed to the service with no parsing or
            // validation here.
            string content = await Request.Content.ReadAsStringAsync();

            try
            {
                var result = m_service.SetCategories(content);

                // Success is signalled only by the exact, case-sensitive string "Success". Any
                // other reply, such as an error message, is sent back as the body of a 400.
                if (result == "Success")
                {
                    return Ok();
                }
                else
                {
                    return BadRequest(result);
                }
            }
            catch (Exception)
            {
                // An exception from the service yields a 400 with no body, so no exception details
                // reach the caller.
                return BadRequest();
            }
        }

        [HttpGet]
        [HasAnyGeneralAccess("ManageWebAppMapping")]
        [Route("info/{webAppId}")]
        public IActionResult GetWebAppInfo(int webAppId)
        {
            var info = m_service.GetWebAppInfo(webAppId);
            return Content(info);
        }

        [HttpGet]
        [HasAnyGeneralAccess("ManageWebAppMapping")]
        [Route("webapplist")]
        public IActionResult GetWebAppList()
        {
            var webAppList = m_service.GetWebAppList();
            return Content(webAppList);
        }

        [HttpPost]
        [HasAnyGeneralAccess("ManageWebAppMapping")]
        [Route("webapplist")]
        public async Task<IActionResult> SetWebAppList()
        {
            string content = await Request.Content.ReadAsStringAsync();

            try
            {
                // Uses the same reply convention as SetCategories. Exactly "Success" gives 200,
                // any other string gives a 400 carrying that string, and an exception gives an
                // empty 400.
                var result = m_service.SetWebAppList(content);

                if (result == "Success")
                {
                    return Ok();
                }
                else
                {
                    return BadRequest(result);
                }
            }
            catch (Exception)
            {
                return BadRequest();
            }
        }
    }
}
