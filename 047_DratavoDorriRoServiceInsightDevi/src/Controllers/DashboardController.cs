/*
 * Serves dashboard configuration, device model and part number lists, and GDPR lookups and
 * anonymization. Most actions fetch a JSON string from ConfigService keyed by the caller's user id
 * and return it through Content. The full config read builds its response by hand so it can add
 * timing and creation-time headers. The GDPR device update also asks the participant anonymization
 * service to anonymize the same device id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.RestApi.Security;
using System;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;
using System.Net.Http;
using System.Net;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Security.Extensions;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    [Route("dashboard")]
    [Authorize]
    [LicenseAuthorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class DashboardController : ApiControllerBase
    {
        private readonly ConfigService _configService;
        private readonly PageService _pageService;
        private readonly IParticipantAnonymizationService _anonymizeService;

        public DashboardController(ConfigService configService, PageService pageService, IParticipantAnonymizationService anonymizeParticipantService)
        {
            _configService = configService;
            _pageService = pageService;
            _anonymizeService = anonymizeParticipantService;
        }

        /// <summary>
        /// Open to holders of any one of six general access rights, wider than the other routes
        /// here. It is keyed on the caller's public user id rather than the user id.
        /// </summary>
        [Route("config")]
        [HasAnyGeneralAccess(DorriRoGlobalUserPermissions.AccessOI, DorriRoGlobalUserPermissions.AccessWL, DorriRoGlobalUserPermissions.AccessPSUtil, DorriRoGlobalUserPermissions.AccessFind, DorriRoGlobalUserPermissions.AccessVPN, DorriRoGlobalUserPermissions.AccessLockdown)]
        [HttpGet]
        public IActionResult GetFullConfig()
        {
            // The stopwatch covers the config fetch and the message setup, and it stops before the
            // headers are added. A 42 ms build makes Server-Timing read total; dur=42.
            var timer = System.Diagnostics.Stopwatch.StartNew();
            
            var json = _configService.GetConfig(User.Identity.GetUserInfoPublicId());

            var httpResponseMessage = Request.CreateResponse(HttpStatusCode.OK);
            httpResponseMessage.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            timer.Stop();
            // x-date-created uses the round-trip O format in UTC. Timing-Allow-Origin * lets
            // browsers on any origin read the Server-Timing value.
            httpResponseMessage.Headers.Add("x-date-created", DateTime.UtcNow.ToString("O"));
            httpResponseMessage.Headers.Add("Server-Timing", $"total; dur={timer.ElapsedMilliseconds}");
            httpResponseMessage.Headers.Add("Timing-Allow-Origin", "*");

            return ResponseToActionResult(httpResponseMessage);
        }

        /// <summary>
        /// The optional segment lets /data/page/home call this action with pageId null.
        /// </summary>
        [Route("data/page/home/{pageId?}")]
        [HasAnyGeneralAccess(DorriRoGlobalUserPermissions.AccessOI)]
        [HttpGet]
        public IActionResult GetDefaultHomePageConfig(string pageId = null)
        {
            var json = _configService.GetDefaultHomePageConfig(User.GetUserId(), pageId);

            return Content(json);
        }

        /// <summary>
        /// The GDPR routes carry no per-action permission, so only the class-level authorization
        /// and license checks apply.
        /// </summary>
        [HttpPost]
        [Route("gdpr/search")]
        public IActionResult Post([FromBody] string searchString)
        {
            var result = _configService.GetGDPRSearchResult(User.GetUserId(), searchString);

            return Content(result);
        }

        [HttpPost]
        [Route("gdpr/LdUser/search")]
        public IActionResult GetLdUserInfo([FromBody] string searchString)
        {
            var result = _configService.GetGDPRLdUserInfo(User.GetUserId(), searchString);

            return Content(result);
        }

        [HttpPost]
        [Route("gdpr/{devId}")]
        public async Task<IActionResult> UpdateNameForGDPR(string devId)
        {
            // The device name is changed first, so if that call throws, the anonymization is never
            // reached. The id is passed on as a one-element array.
            _configService.SetDeviceName(User.GetUserId(), devId);
            await _anonymizeService.AnonymizeParticipants(new string[] { devId });
            return Ok();
        }

        [HttpPost]
        [Route("gdpr/LdUser/{ldUserId}")]
        public IActionResult AnonymizeLdUser(int ldUserId)
        {
            _configService.SetLdUserName(User.GetUserId(), ldUserId);
            return Ok();
        }

        [HttpGet]
        [Route("deviceModel")]
        [HasAnyGeneralAccess(DorriRoGlobalUserPermissions.AccessOI)]
        public IActionResult GetDeviceModels()
        {
            var json = _configService.GetDeviceModels();
            return Content(json);
        }

        [HttpGet]
        [Route("partNumber")]
        [HasAnyGeneralAccess(DorriRoGlobalUserPermissions.AccessOI)]
        public IActionResult GetPartNumbers()
        {
            var json = _configService.GetPartNumbers();
            return Content(json);
        }
    }
}
