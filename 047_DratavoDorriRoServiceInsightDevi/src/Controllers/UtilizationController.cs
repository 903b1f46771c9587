/*
 * Exposes the utilization endpoints under the "utilization" route, and each one passes its input
 * to UtilizationService and wraps the result in an HTTP response. Reads of stores, walls, custom
 * attributes and config return whatever the service yields. Writes accept either a CSV upload or a
 * config model. Only the CSV path does checks of its own: it rejects empty or non-CSV uploads
 * before the stream reaches the service, and it turns any failure during the insert into a 400
 * with a sanitized message.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Microsoft.AspNetCore.Mvc.Filters;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    [Route("utilization")]
    [Authorize]
    [LicenseAuthorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    [HasAnyGeneralAccess("AccessPSUtil")]
    public class UtilizationController : ApiControllerBase
    {
        private readonly IMessenger m_messenger;
        private readonly UtilizationService m_utilizationService;
        private readonly IXSightRoleService m_roleService;
        private readonly IAccessControlService m_accessControlService;

        public UtilizationController(UtilizationService utilizationService, IXSightRoleService roleService,
            IMessenger messenger, IAccessControlService accessControlService)
        {
            m_messenger = messenger;
            m_utilizationService = utilizationService;
            m_roleService = roleService;
            m_accessControlService = accessControlService;
        }

        [HttpGet]
        [Route("stores/{profileId}")]
        public IActionResult GetStores(int profileId)
        {
            // The caller's public user id from the identity goes to the service along with the
            // profile id. The service's string goes back unchanged through Content, which sends it
            // as text/plain.
            var userId = User.Identity.GetUserInfoPublicId();
            string storesList =  m_utilizationService.GetStores(profileId, userId);
            return Content(storesList);
        }

        [HttpPost]
        [Route("walls/csvUpload")]
        public async Task<IActionResult> CsvUpload(IFormFile uploadedFile)
        {
            // A missing form field and a zero-byte file are both rejected before any type check,
            // so the service never receives an empty stream.
            if (uploadedFile == null || uploadedFile.Length == 0)
            {
                return BadRequest("No file uploaded.");
            }

            // Any one of the three tests is enough. For example, "walls.csv" sent as
            // application/octet-stream passes on its extension, and "walls.txt" sent as text/csv
            // passes on its content type.
            var extension = Path.GetExtension(uploadedFile.FileName);
            if (!(uploadedFile.ContentType.Equals("text/csv", StringComparison.OrdinalIgnoreCase) ||
                  uploadedFile.ContentType.Equals("application/csv", StringComparison.OrdinalIgnoreCase) ||
                  string.Equals(extension, ".csv", StringComparison.OrdinalIgnoreCase)))
            {
                return BadRequest("Invalid file type. Only CSV files are allowed.");
            }

            try
            {
                // await using keeps the upload stream open until the insert task finishes, then
                // disposes it, including when the insert throws.
                await using var stream = uploadedFile.OpenReadStream();
                var response = await m_utilizationService.InsertCsvDataIntoTable(stream);
                return Content(response);
            }
            catch (Exception ex)
            {
                // Any exception from reading or inserting becomes a 400 whose body is the
                // sanitized text instead of the raw exception.
                return BadRequest(ErrorSanitizer.Sanitize(ex));
            }
        }


        [HttpGet]
        [Route("walls")]
        public async Task<IActionResult> GetWalls()
        {
            var resultDto =  m_utilizationService.GetWalls();
            return Ok(resultDto);
        }

        [HttpGet]
        [Route("customattributes")]
        public async Task<IActionResult> GetCustomAttributes()
        {
            var resultDto = m_utilizationService.GetCustomAttributes();
            return Ok(resultDto);
        }

        [HttpPost]
        [Route("config")]
        public async Task<IActionResult> UpdateUtilizationConfig([FromBody] UtilizationConfigModel? utilizationConfig)
        {
            // A null body gets a 400. Otherwise 200 is returned once the service call returns, and
            // exceptions from that call are not caught here.
            if (utilizationConfig == null)
            {
                return BadRequest("Request is null");
            }
            m_utilizationService.UpdateUtilizationConfig(utilizationConfig);
            return Ok();
        }

        [HttpGet]
        [Route("config")]
        public async Task<IActionResult> GetPsConfig()
        {
            string config =  m_utilizationService.GetPsConfig();
            return Ok(config);
        }
    }
}
