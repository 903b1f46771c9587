/*
 * Serves dashboard configuration and home-page layouts, device-model and manufacturer lookups, and
 * GDPR search and anonymization of devices and LdUser records, all through ConfigService and
 * mostly with the caller's id. The full-config action builds its HTTP response by hand so it can
 * attach creation-time and Server-Timing headers. Device anonymization touches two services in
 * order: ConfigService renames the device, then the participant anonymization service is called
 * with the same id. The catch blocks only rethrow, so errors reach the framework with their
 * original exception type.
 */
using System.Diagnostics;
using System.Globalization;
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.Insight.DeviceAnalysis.Lib.Services;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Dratavo.HelpDesk.Framework.Security.Extensions;


namespace Dratavo.Insight.DeviceAnalysis.Api.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Authorize]
    [LicenseAuthorize]
    [Route("dashboard")]
    public class DashboardController : ApiControllerBase
    {
        private readonly ConfigService _configService;
        private readonly PageService _pageService;
        private readonly IParticipantAnonymizationService _anonymizeParticipantService;
        public DashboardController(ConfigService configService,
                                    PageService pageService,
                                    IParticipantAnonymizationService anonymizeParticipantService)
        {
            _configService = configService;
            _pageService = pageService;
            _anonymizeParticipantService = anonymizeParticipantService;
        }

        [Route("config")]
        [HasAnyGeneralAccess("AccessOI", "AccessWL", "AccessPSUtil", "AccessFind", "AccessVPN", "AccessLockdown")]
        [HttpGet]
        public IActionResult GetFullConfig()
        {
            // Started before the config is built, so the Server-Timing duration covers config
            // generation and response creation, in whole milliseconds.
            var sw = Stopwatch.StartNew();

            try
            {
                var user = User.Identity.GetUserInfoPublicId();
                var result = _configService.GetConfig(user);
                var response = Request.CreateResponse(HttpStatusCode.OK);

                response.Content = new StringContent(result, Encoding.UTF8, "application/json");
                sw.Stop();
                // The "O" round-trip format writes the UTC time as ISO 8601 text ending in Z.
                response.Headers.Add("x-date-created", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
                response.Headers.Add("Server-Timing", $"total; dur={sw.ElapsedMilliseconds}");
                // Timing-Allow-Origin set to * lets scripts from any origin read the Server-Timing
                // value through the browser's timing APIs.
                response.Headers.Add("Timing-Allow-Origin", "*");

                // The hand-built HttpResponseMessage is passed to the base-class helper, which
                // turns it into the action result.
                return ResponseToActionResult(response);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        [Route("data/page/home/{pageId?}")]
        [HasAnyGeneralAccess("AccessOI")]
        [HttpGet]
        public IActionResult GetDefaultHomePageConfig(string pageId = null)
        {
            try
            {
                var result = _configService.GetDefaultHomePageConfig(User.GetUserId(), pageId);

                return Content(result);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The literal segment in gdpr/search takes precedence over gdpr/{devId} in ASP.NET Core
        /// routing, so a device id of "search" never reaches UpdateNameForGDPR through this path.
        /// </summary>
        [HttpPost]
        [Route("gdpr/search")]
        public IActionResult Post([FromBody] string searchString)
        {
            try
            {
                var result = _configService.GetGDPRSearchResult(User.GetUserId(), searchString);
                return Content(result);
            }
            catch (Exception)
            {
                throw;
            }
        }

        [HttpPost]
        [Route("gdpr/LdUser/search")]
        public IActionResult GetLdUserInfo([FromBody] string searchString)
        {
            try
            {
                var result = _configService.GetGDPRLdUserInfo(User.GetUserId(), searchString);
                return Content(result);
            }
            catch (Exception)
            {
                throw;
            }
        }

        [HttpPost]
        [Route("gdpr/{devId}")]
        public async Task<IActionResult> UpdateNameForGDPR(string devId)
        {
            try
            {
                // The rename runs first. If it throws, participant anonymization is not attempted;
                // if anonymization fails, the rename is left in place.
                _configService.SetDeviceName(User.GetUserId(), devId);
                await _anonymizeParticipantService.AnonymizeParticipants(new string[] { devId });
                return Ok();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// ldUserId must parse as an int, so gdpr/LdUser/search still matches GetLdUserInfo above.
        /// </summary>
        [HttpPost]
        [Route("gdpr/LdUser/{ldUserId}")]
        public IActionResult AnonymizeLdUser(int ldUserId)
        {
            try
            {
                _configService.SetLdUserName(User.GetUserId(), ldUserId);
                return Ok();
            }
            catch (Exception)
            {
                throw;
            }
        }

        [HttpGet]
        [Route("deviceModel/search")]
        [HasAnyGeneralAccess("AccessOI")]
        public IActionResult GetDeviceModels(string searchString, string manufacturer)
        {
            try
            {
                var result = _configService.GetDeviceModels(searchString, manufacturer);
                return Content(result);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        [HttpGet]
        [HasAnyGeneralAccess("AccessOI")]
        [Route("manufacturers/search")]
        public IActionResult GetManufacturers(string searchString)

        {
            try
            {
                var result = _configService.GetManufacturers(searchString);
                return Content(result);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
