/*
 * Serves the watchlist endpoints under the "watchlist" route as thin pass-throughs to
 * WatchlistService, mostly returning the service's string through Content. Two handlers do more
 * than forward. The snoozed-list handler turns each chart's parameter dictionary into a compact
 * JSON string for InsightPageParameters. The data handler times the metric lookup and reports it
 * in Server-Timing and creation-time headers. The caller's identity is read in two ways: through
 * the GetUserInfoPublicId extension on the identity, and through a private helper that parses the
 * "UserId" claim.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Web;
using System.Web.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;

using Microsoft.AspNetCore.Http;

#endregion

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    [Route("watchlist")]
    [Authorize]
    [LicenseAuthorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class WatchlistController : ApiControllerBase
    {
        #region Fields

        private readonly IMessenger m_messenger;
        private readonly WatchlistService m_watchlistService;
        private readonly IXSightRoleService m_roleService;
        private readonly IAccessControlService m_accessControlService;

        #endregion

        #region Public Class Constructors

        public WatchlistController(WatchlistService watchService,
            IXSightRoleService roleService, IMessenger messenger, IAccessControlService accessControlService)
        {
            m_messenger = messenger;
            m_watchlistService = watchService;
            m_roleService = roleService;
            m_accessControlService = accessControlService;
        }

        #endregion

        #region Public Methods and Operators

        [HttpGet]
        [Route("config")]
        public IActionResult GetWatchConfigs()
        {

            // Admin status is true only when the identity carries a "SystemAdmin" claim whose
            // value is exactly "true". That flag and the caller's public id go to the service
            // together.
            var isAdmin = ((ClaimsIdentity)User.Identity).HasClaim("SystemAdmin", "true");
            var result = m_watchlistService.GetWatchlistConfigs(User.Identity.GetUserInfoPublicId(), isAdmin);
            return Content(result);
        }

        [HttpGet]
        [Route("config/{id}/deletedTopics")]
        public IActionResult GetWatchConfigDeletedTopics(int id)
        {
            var result = m_watchlistService.GetWatchlistConfigDeletedTopics(id);
            return Content(result);
        }

        [HttpDelete]
        [Route("config/{id}/clearDeletedTopicMessages")]
        public IActionResult ClearProfileDeletedTopicMessages(int id)
        {
            m_watchlistService.ClearProfileDeletedTopicMessages(id);
            return Ok();
        }

        [HttpGet]
        [Route("current/{DeviceId}/{watchlistId}")]
        public IActionResult GetCurrentWLConditions(string DeviceId, int watchlistId)
        {
            var result = m_watchlistService.GetCurrentConditions(DeviceId, watchlistId);
            return Content(result);
        }


        [HttpPost]
        [Route("departed")]
        public IActionResult GetDepartedWLConditions([FromBody] WatchlistDepartedDto Device)
        {
            var result = m_watchlistService.GetDepartedConditions(Device);
            return Content(result);
        }

        [HttpPost]
        [Route("topics/shared/list")]
        public IActionResult getSharedTopics([FromBody] WatchlistTopicFilterDto filter)
        {
            // Uses the private claim-based helper below instead of the identity extension used by
            // GetWatchConfigs, so this endpoint needs a "UserId" claim holding a GUID.
            var userId = GetUserInfoPublicId();
            var topicsJsonString = m_watchlistService.GetShared(filter, userId);
            return Content(topicsJsonString);
        }

        [HttpPost]
        [Route("snooze")]
        public IActionResult PostSnooze([FromBody] List<WatchlistSnoozePostDto> devices)
        {
            // A null or empty list is passed to the service as it is; only Unsnooze refuses a null
            // list.
            m_watchlistService.SaveWatchlistSnooze(devices);
            return Ok();
        }


        [HttpPost]
        [Route("snoozedlist")]
        public IActionResult GetSnoozedList([FromBody] DataRequestPostDto body)
        {
            if (body == null)
            {
                // A missing body throws ArgumentNullException instead of returning a 400, so the
                // status the client sees depends on the pipeline's exception handling.
                throw new ArgumentNullException(nameof(body));
            }

            // Each chart becomes an entry keyed by its id, with the serialized parameter string as
            // its value. ToDictionary throws ArgumentException if two charts share an id, and each
            // chart's Params must be a Dictionary<string, object> for the cast to succeed.
            var pageSettings = new InsightPageParameters(body.ProfileId)
            {
                Charts = body.Charts.ToDictionary(chart => chart.Id, chart =>
                SerializeDictionaryToString((Dictionary<string, object>)chart.Params)),
                FilterBar = body.FilterBar
            };

            var datasourceInstances = m_watchlistService.GetWLSnoozedList(pageSettings);
            var result = Request.CreateResponse(HttpStatusCode.OK);
            result.Content = new StringContent(datasourceInstances, Encoding.UTF8, "application/json");
            return Content(datasourceInstances);
        }


        [HttpDelete]
        [Route("unsnooze")]
        public IActionResult Unsnooze([FromBody] List<WatchlistSnoozePostDto> devices)
        {
            // Unlike PostSnooze, a null list is refused with ArgumentNullException before the
            // service is called.
            if (devices == null)
            {
                throw new ArgumentNullException(nameof(devices));
            }
            m_watchlistService.DeleteWatchlistSnooze(devices);
            return Ok();
        }

        [HttpGet]
        [Route("data")]
        public IActionResult Get([FromQuery] int watchlistId)
        {
            // Only one timing is recorded, so a lookup taking 42 ms gives the header
            // "total;dur=42". More named entries added to the list would be joined with commas.
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var timings = new List<KeyValuePair<string, long>>();

            var result = m_watchlistService.GetIcuMetric(watchlistId);

            timings.Add(new KeyValuePair<string, long>("total", stopwatch.ElapsedMilliseconds));

            var response = Request.CreateResponse(HttpStatusCode.OK);
            // The "O" format gives an ISO 8601 round-trip UTC timestamp ending in Z, written with
            // the invariant culture so it does not vary by server locale.
            response.Headers.Add("x-date-created",
                DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
            response.Headers.Add("Server-Timing",
                string.Join(",", timings.Select(st => $"{st.Key};dur={st.Value}")));
            // The wildcard lets pages on any origin read the Server-Timing values in the browser.
            response.Headers.Add("Timing-Allow-Origin", "*");

            // A null metric result is replaced by an empty JSON object, so the body is never null.
            response.Content = new StringContent(result ?? "{}", Encoding.UTF8, "application/json");
            return ResponseToActionResult(response);
        }

        private void SendMessageQueueMessage(WatchlistConfigModel model)
        {
            var queue = m_messenger.CreateQueue(null);
            var topic = "Watchlist.Configure";
            var message = new OperationMessageContent<WatchlistConfigModel>()
            {
                Operation = ResourceOperation.Create,
                ElementId = null,
                ElementType = "WatchlistEmailConfig",
                ElementSource = "Workflow",
                UserId = GetUserInfoPublicId(),
                NewValue = null
            };
            queue.Publish(topic, message);
            queue.Flush();
        }

        private Guid GetUserInfoPublicId()
        {
            // Takes the first claim of type "UserId". The identity must be a ClaimsIdentity
            // carrying that claim, and its value must parse as a GUID, or this line throws.
            return Guid.Parse((User.Identity as ClaimsIdentity).Claims.Where(claim => claim.Type == "UserId").FirstOrDefault().Value);
        }

        /// <summary>
        /// Turns chart paging and sorting parameters into a small JSON string, keeping only five
        /// known keys and renaming them. For example, {sortAttribute: "name", skipEntries: 10,
        /// takeEntries: 25, color: "red"} becomes {"sort":"name asc","skip":10,"take":25}. A null
        /// or empty dictionary gives null, not "{}".
        /// </summary>
        private static string SerializeDictionaryToString(Dictionary<string, object> filterAttributes)
        {
            if (filterAttributes == null || filterAttributes.Count == 0)
            {
                return null;
            }

            dynamic instance = new System.Dynamic.ExpandoObject();
            if (filterAttributes.TryGetValue("sortAttribute", out var v))
            {
                // The direction defaults to "asc" only when the "sortDirection" key is absent. The
                // two values are joined with one space, as in "name desc".
                instance.sort = $"{v} {filterAttributes.GetValueOrDefault("sortDirection", "asc")}";
            }

            if (filterAttributes.TryGetValue("skipEntries", out var skipEntries))
            {
                instance.skip = skipEntries;
            }

            if (filterAttributes.TryGetValue("takeEntries", out var takeEntries))
            {
                instance.take = takeEntries;
            }


            if (filterAttributes.TryGetValue("topN", out var top))
            {
                instance.topN = top;
            }

            if (filterAttributes.TryGetValue("isPermanent", out var isPermanent))
            {
                instance.isPermanent = isPermanent;
            }

            // Properties are written in the order they were added to the ExpandoObject, and keys
            // that were absent from the input are left out entirely.
            return System.Text.Json.JsonSerializer.Serialize(instance);
        }

        #endregion
    }
}
