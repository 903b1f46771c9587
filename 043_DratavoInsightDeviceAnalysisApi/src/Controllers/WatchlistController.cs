/*
 * Serves the "watchlist" routes for authenticated, licensed callers. It covers watchlist configs,
 * deleted-topic messages, current and departed conditions, shared topics and device snoozing. Each
 * action passes route, query or body values to WatchlistService and returns the string the service
 * produces. The snoozed-list action first builds InsightPageParameters, turning each chart's loose
 * parameter dictionary into a JSON string with ParseFilters. The data action also reports its own
 * timing in response headers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Security.Extensions;
using Dratavo.HelpDesk.Framework.Security.UserAccessControl;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.Insight.DeviceAnalysis.Core.Dtos;
using Dratavo.Insight.DeviceAnalysis.Lib;
using Dratavo.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.Insight.DeviceAnalysis.Lib.Services;

namespace Dratavo.Insight.DeviceAnalysis.Api.Controllers
{
    [Route("watchlist")]
    [Authorize]
    [LicenseAuthorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class WatchlistController : ApiControllerBase
    {
        readonly IMessenger _messenger;
        readonly WatchlistService _watchService;
        readonly IXSightRoleService _roleService;
        readonly IAccessControlService _accessControlService;

        public WatchlistController(WatchlistService watchService, IXSightRoleService roleService, IMessenger messenger, IAccessControlService accessControlService)
        {
            this._messenger = messenger;
            this._watchService = watchService;
            this._roleService = roleService;
            this._accessControlService = accessControlService;
        }

        [Route("config")]
        [HttpGet]
        public IActionResult GetWatchConfigs()
        {
            // Counts as system admin only when a "SystemAdmin" claim carries exactly the value
            // "true". The flag is passed with the user's public id.
            bool hasSystemAdmin = ((ClaimsIdentity)User.Identity).HasClaim("SystemAdmin", "true");
            var result = this._watchService.GetWatchlistConfigs(User.Identity.GetUserInfoPublicId(), hasSystemAdmin);
            return Content(result);
        }

        [Route("config/{id}/deletedTopics")]
        [HttpGet]
        public IActionResult GetWatchConfigDeletedTopics(int id)
        {
            string messages = this._watchService.GetWatchlistConfigDeletedTopics(id);
            return Content(messages);
        }

        [Route("config/{id}/clearDeletedTopicMessages")]
        [HttpDelete]
        public IActionResult ClearProfileDeletedTopicMessages(int id)
        {
            this._watchService.ClearProfileDeletedTopicMessages(id);
            return Ok();
        }

        [Route("current/{DeviceId}/{watchlistId}")]
        [HttpGet]
        public IActionResult GetCurrentWLConditions(string DeviceId,int watchlistId)
        {
            var conditions = _watchService.GetCurrentConditions(DeviceId, watchlistId);
            return Content(conditions);
        }

        [Route("departed")]
        [HttpPost]
        public IActionResult GetDepartedWLConditions([FromBody] WatchlistDepartedDto Device)
        {
            var conditions = _watchService.GetDepartedConditions(Device);
            return Content(conditions);
        }

        [Route("topics/shared/list")]
        [HttpPost]
        public IActionResult getSharedTopics([FromBody] WatchlistTopicFilterDto filter)
        {
            // The user id comes from the "UserId" claim via GetUserId, not from the public-id
            // extension used in GetWatchConfigs.
            var userId = this.GetUserId();
            var topics = _watchService.GetShared(filter, userId);
            return Content(topics);
        }

        [Route("snooze")]
        [HttpPost]
        public IActionResult PostSnooze([FromBody] List<WatchlistSnoozePostDto> devices)
        {
            this._watchService.SaveWatchlistSnooze(devices);
            return this.Ok();
        }

        [Route("snoozedlist")]
        [HttpPost]
        public IActionResult GetSnoozedList([FromBody] DataRequestPostDto body)
        {
            // A null body throws here. It surfaces as an unhandled exception, not as a 400
            // response.
            if (body == null)
            {
                throw new ArgumentNullException(nameof(body));
            }

            var parameters = new InsightPageParameters(body.ProfileId);
            // Charts are keyed by Id. Two charts with the same Id make ToDictionary throw, and a
            // null Charts list throws as well.
            parameters.Charts = body.Charts.ToDictionary(
                chart => chart.Id, 
                chart => ParseFilters(chart.Params));
            parameters.FilterBar = body.FilterBar;
            string data = this._watchService.GetWLSnoozedList(parameters);
            
            var resp = this.Request.CreateResponse(HttpStatusCode.OK);
            resp.Content = new StringContent(data, Encoding.UTF8, "application/json");

            // The service's data string is returned as text content.
            return Content(data);
        }

        [Route("unsnooze")]
        [HttpDelete]
        public IActionResult Unsnooze([FromBody] List<WatchlistSnoozePostDto> devices)
        {
            if (devices == null)
            {
                throw new ArgumentNullException(nameof(devices));
            }

            this._watchService.DeleteWatchlistSnooze(devices);
            return this.Ok();
        }

        [Route("data")]
        [HttpGet]
        public IActionResult Get([FromQuery] int watchlistId)
        {
            // The stopwatch times only the service call, because "total" is recorded before the
            // headers are built.
            var stopwatch = Stopwatch.StartNew();
            var serverTimings = new List<KeyValuePair<string, long>>();

            var message = this._watchService.GetIcuMetric(watchlistId);

            serverTimings.Add(new KeyValuePair<string, long>("total", stopwatch.ElapsedMilliseconds));

            var response = Request.CreateResponse(HttpStatusCode.OK);
            // Stamps the creation time as round-trip ISO 8601 in UTC.
            response.Headers.Add("x-date-created", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
            // Produces Server-Timing entries such as "total;dur=42".
            response.Headers.Add("Server-Timing", string.Join(",", serverTimings.Select(st => $"{st.Key};dur={st.Value}")));
            // The wildcard lets pages on any origin read the timing header.
            response.Headers.Add("Timing-Allow-Origin", "*");

            // A null message is sent as the empty JSON object "{}".
            response.Content = new StringContent(message ?? "{}", Encoding.UTF8, "application/json");
            return ResponseToActionResult(response);
        }

        private Guid GetUserId()
        {
            // Throws if the "UserId" claim is absent, since FirstOrDefault yields null. Guid.Parse
            // throws FormatException if the value is not a GUID.
            var id = (User.Identity as ClaimsIdentity).Claims.Where(claim => claim.Type == "UserId").FirstOrDefault().Value;
            return Guid.Parse(id);
        }

        /// <summary>
        /// Parses filter params into a JSON string.
        /// </summary>
        private static string ParseFilters(Dictionary<string, object> StoredProcedureParams)
        {
            // A missing or empty dictionary gives the chart a null filter string.
            if (StoredProcedureParams == null || StoredProcedureParams.Count == 0)
            {
                return null;
            }

            // An ExpandoObject is used so that only keys present in the input become JSON
            // properties. Example: {sortAttribute: "name", takeEntries: 10} serializes to
            // {"sort":"name asc","take":10}.
            dynamic sortAttribute = new ExpandoObject();

            if(StoredProcedureParams.TryGetValue("sortAttribute", out var value))
            {
                // "asc" is used only when the sortDirection key is absent. A key that is present
                // is formatted as it stands.
                sortAttribute.sort = string.Format(
                    "{0} {1}",
                    value,
                    StoredProcedureParams.GetValueOrDefault("sortDirection", "asc"));
            }

            if (StoredProcedureParams.TryGetValue("skipEntries", out var skipEntries))
            {
                sortAttribute.skip = skipEntries;
            }

            if (StoredProcedureParams.TryGetValue("takeEntries", out var takeEntries))
            {
                sortAttribute.take = takeEntries;
            }

            if (StoredProcedureParams.TryGetValue("topN", out var topNEntries))
            {
                sortAttribute.topN = topNEntries;
            }

            if (StoredProcedureParams.TryGetValue("isPermanent", out var isPermanent))
            {
                sortAttribute.isPermanent = isPermanent;
            }

            return JsonSerializer.Serialize(sortAttribute);
        }
    }
}
