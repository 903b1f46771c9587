/*
 * Serves the "utilization" routes, open only to authenticated, licensed callers with the
 * "AccessPSUtil" general access, and hands each request to UtilizationService. Most actions pass
 * route values or a bound model straight to the service and return what it gives back. CsvUpload
 * is the exception: it parses the raw multipart body by hand, cuts out the first part's payload,
 * turns it into bytes and passes them to the service.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Framework.Security.UserAccessControl;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.Insight.DeviceAnalysis.Lib;
using Dratavo.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.Insight.DeviceAnalysis.Lib.Services;

namespace Dratavo.Insight.DeviceAnalysis.Api.Controllers
{
    [Route("utilization")]
    [Authorize]
    [LicenseAuthorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    [HasAnyGeneralAccess("AccessPSUtil")]
    public class UtilizationController : ApiControllerBase
    {
        private readonly IMessenger _messenger;
        private readonly UtilizationService _utilizationService;
        private readonly IXSightRoleService _roleService;
        private readonly IAccessControlService _accessControlService;

        public UtilizationController(UtilizationService utilizationService, IXSightRoleService roleService, IMessenger messenger, IAccessControlService accessControlService)
        {
            this._messenger = messenger;
            this._utilizationService = utilizationService;
            this._roleService = roleService;
            this._accessControlService = accessControlService;
        }

        [Route("stores/{profileId}")]
        [HttpGet]
        public IActionResult GetStores(int profileId)
        {
            // The caller's public user id goes to the service with the route's profile id, and the
            // string the service returns is sent back as text by Content.
            Guid userId = User.Identity.GetUserInfoPublicId();

            var result = _utilizationService.GetStores(profileId, userId);

            return Content(result);
        }

        [Route("walls/csvUpload")]
        [HttpPost]
        public async Task<IActionResult> CsvUpload()
        {
            try
            {
                // Reads the whole request body as one string, so the size of the upload is bounded
                // only by memory.
                var formData = await this.Request.Content.ReadAsStringAsync();
                // Finds the first blank line, which ends the first part's headers. Everything
                // after it is the payload.
                var boundaryPosition = formData.IndexOf("\r\n\r\n");
                // Splits the header block into lines. Element 0 is the boundary delimiter, for
                // example "--abc". If a pattern runs past the 2-second timeout, the exception
                // lands in the catch below.
                var boundaryContent = Regex.Split(formData.Substring(0, boundaryPosition + 4), "\r\n|\r|\n", RegexOptions.None, TimeSpan.FromSeconds(2)).ToList();
                // Example: the payload "row1\r\nrow2\r\n\r\n--abc--" loses its closing
                // "\r\n\r\n--abc--" and leaves "row1\r\nrow2".
                formData = Regex.Replace(formData.Substring(boundaryPosition + 4), "\r\n\r\n" + Regex.Escape(boundaryContent[0]) + "--", "", RegexOptions.None, TimeSpan.FromSeconds(2));
                // Handles a closing delimiter that the replace above missed, such as one preceded
                // by a single line break or a second part. The payload is cut at the last "--abc"
                // and trailing whitespace is trimmed.
                int extraBoundary = formData.LastIndexOf(boundaryContent[0], StringComparison.Ordinal);
                if (extraBoundary != -1) 
                {
                    formData = formData.Substring(0, extraBoundary).TrimEnd();
                }

                // Encoding.Default depends on the runtime, so the bytes the service receives
                // follow that code page.
                byte[] csvContent = Encoding.Default.GetBytes(formData);

                var result = this._utilizationService.InsertCsvDataIntoTable(csvContent);
                // An empty JSON array "[]" from the service means there is nothing to report, so
                // the response is an empty 200. Any other result is returned in the 200 body.
                if (result != "[]")
                {
                    return Ok(result);
                }
                else
                {
                    return Ok();
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a body with no blank line or no boundary, becomes a 400
                // carrying the sanitized error.
                return BadRequest(ErrorSanitizer.Sanitize(ex));
            }
        }

        [Route("walls")]
        [HttpGet]
        public async Task<IActionResult> GetWalls()
        {
            var result = this._utilizationService.GetWalls();

            return Ok(result);
        }

        [Route("customattributes")]
        [HttpGet]
        public async Task<IActionResult> GetCustomAttributes()
        {
            var result = this._utilizationService.GetCustomAttributes();

            return Ok(result);
        }

        [Route("config")]
        [HttpPost]
        public async Task<IActionResult> UpdateUtilizationConfig([FromBody] UtilizationConfigModel utilizationConfig)
        {
            // The model is null when the body is missing or cannot be bound, so the service is
            // never called with null.
            if (utilizationConfig == null)
            {
                return BadRequest("Request is null");
            }

            this._utilizationService.UpdateUtilizationConfig(utilizationConfig);
            return Ok();
        }

        [Route("config")]
        [HttpGet]
        public async Task<IActionResult> GetPsConfig()
        {
            var result = this._utilizationService.GetPsConfig();

            return Ok(result);
        }
    }
}
