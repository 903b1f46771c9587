/*
 * Serves dashboard page data and the strength chart configuration under the pages route. The data
 * endpoint first checks page-specific dashboard permissions for the request's profile, then turns
 * the posted body into an InsightPageParameters object: a path selection chosen by page id,
 * per-chart parameter strings, cascading filters and COP values, each built by one of the private
 * static helpers. The page service produces the JSON, which is returned with creation-time and
 * Server-Timing headers. The strength configuration endpoints pass strings straight to and from
 * the page service without parsing them here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user and a passing license check on top of its own
    /// feature attributes, and the controller is hidden from API explorer output.
    /// </summary>
    [Route("pages")]
    [Authorize]
    [LicenseAuthorize]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class PagesController : ApiControllerBase
    {
        private readonly PageService _pageService;
        private readonly IAccessControlService _accessControlService;

        public PagesController(PageService pageService, IAccessControlService accessControlService)
        {
            _pageService = pageService;
            _accessControlService = accessControlService;
        }

        [HttpGet]
        [HasAnyGeneralAccess(Features.AccessOI)]
        [Route("config/strength/{id}")]
        public IActionResult GetStrengthConfig(int? id)
        {
            // The service result is already a string, so it is returned as raw content rather than
            // being serialized again.
            var result = _pageService.GetStrengthConfig(id);
            return Content(result);
        }

        [HttpPost]
        [HasAnyGeneralAccess(Features.AccessOI)]
        [HasAnyGeneralAccess(Features.ManageChartConfigurations)]
        [Route("config/strength")]
        public async Task<IActionResult> UpdateStrengthConfig()
        {
            // The raw request body is read as text and handed to the service unparsed, so any
            // validation of its shape happens in the page service.
            var body = await Request.Content.ReadAsStringAsync();
            _pageService.UpdateStrengthConfig(body);

            return Ok();
        }

        /// <summary>
        /// Return a Stringified version of sortAttribute parameter.
        /// </summary>
        /// <param name="parameterList"></param>
        /// <returns></returns>
        private static string ExtractParametersForChartCaching(Dictionary<string, object> parameterList)
        {
            // Null or empty input yields null, which becomes that chart's value in the Charts
            // dictionary built by Post.
            if (parameterList == null || parameterList.Count == 0)
            {
                return null;
            }

            // Only the keys checked below are copied, some under new names (shift becomes shiftId,
            // locNELat becomes latNE and so on), and keys that are absent are left off entirely. A
            // chart whose parameters hold only unlisted keys therefore serializes to an empty JSON
            // object.
            dynamic clone = new System.Dynamic.ExpandoObject();

            if (parameterList.TryGetValue("sortAttribute", out var sortAttribute))
            {
                // Sort attribute and direction are folded into one field, with "asc" when no
                // direction is given: sortAttribute "usage" with sortDirection "desc" gives "usage
                // desc", and "usage" alone gives "usage asc".
                clone.sort = $"{sortAttribute} {parameterList.GetValueOrDefault("sortDirection", "asc")}";
            }

            if (parameterList.TryGetValue("skipEntries", out var skipEntries))
            {
                clone.skip = skipEntries;
            }

            if (parameterList.TryGetValue("takeEntries", out var takeEntries))
            {
                clone.take = takeEntries;
            }

            if (parameterList.TryGetValue("topN", out var topN))
            {
                clone.topN = topN;
            }

            if (parameterList.TryGetValue("hour", out var hour))
            {
                clone.hour = hour;
            }

            if (parameterList.TryGetValue("history", out var history))
            {
                clone.history = history;
            }

            if (parameterList.TryGetValue("forecast", out var forecast))
            {
                clone.forecast = forecast;
            }

            if (parameterList.TryGetValue("shift", out var shift))
            {
                clone.shiftId = shift;
            }

            if (parameterList.TryGetValue("timeInterval", out var timeInterval))
            {
                clone.timeInterval = timeInterval;
            }

            if (parameterList.TryGetValue("chargeLevel", out var chargeLevel))
            {
                clone.chargeLevel = chargeLevel;
            }

            if (parameterList.TryGetValue("chargeGain", out var chargeGain))
            {
                clone.chargeGain = chargeGain;
            }

            if (parameterList.TryGetValue("store", out var store))
            {
                clone.store = store;
            }

            if (parameterList.TryGetValue("byDay", out var byDay))
            {
                clone.byDay = byDay;
            }

            if (parameterList.TryGetValue("exStart", out var exStart))
            {
                clone.exStart = exStart;
            }

            if (parameterList.TryGetValue("exEnd", out var exEnd))
            {
                clone.exEnd = exEnd;
            }

            if (parameterList.TryGetValue("showTop", out var showTop))
            {
                clone.showTop = showTop;
            }

            if (parameterList.TryGetValue("locNELat", out var locNELat))
            {
                clone.latNE = locNELat;
            }

            if (parameterList.TryGetValue("locNELng", out var locNELng))
            {
                clone.longNE = locNELng;
            }

            if (parameterList.TryGetValue("locSWLat", out var locSWLat))
            {
                clone.latSW = locSWLat;
            }

            if (parameterList.TryGetValue("locSWLng", out var locSWLng))
            {
                clone.longSW = locSWLng;
            }

            if (parameterList.TryGetValue("filterBounds", out var filterBounds))
            {
                clone.filterBounds = filterBounds;
            }

            if (parameterList.TryGetValue("geohash", out var geohash))
            {
                clone.geohash = geohash;
            }

            if (parameterList.TryGetValue("hashlevel", out var hashlevel))
            {
                clone.hashlevel = hashlevel;
            }   
            
            if (parameterList.TryGetValue("fdState", out var fdState))
            {
                clone.fdState = fdState;
            }

            if (parameterList.TryGetValue("fdLocationSelector", out var fdLocationSelector))
            {
                clone.fdLocationSelector = fdLocationSelector;
            } 

            // The serialized string is what Post stores per chart id, so it is the chart's
            // parameter text that is passed on to the page service.
            return Newtonsoft.Json.JsonConvert.SerializeObject(clone);
        }

        private static Dictionary<string, object> ExtractFiltersForParameters(Dictionary<string, PageCascadingFilterDto> cascadingFilters)
        {
            var filters = new Dictionary<string, object>();

            if (cascadingFilters == null)
            {
                return filters;
            }

            // The prefix test is made on the dictionary key, but the index is cut from the value's
            // FilterIdx, so both must carry the prefix or Substring fails. For FilterIdx
            // "filterChartIdx-3" the index is "3", and it maps to that filter's tag value.
            foreach (var filter in cascadingFilters)
            {
                if (filter.Key.StartsWith("filterChartIdx-", StringComparison.InvariantCultureIgnoreCase))
                {
                    var idx = filter.Value.FilterIdx.Substring("filterChartIdx-".Length);
                    var value = filter.Value.Tag.FilterValue;
                    // Add throws if two filters produce the same index.
                    filters.Add(idx, value);
                }
            }

            return filters;
        }

        private static Dictionary<string, string> ExtractCOP(Dictionary<string, object> cop)
        {
            var copFilters = new Dictionary<string, string>();

            if (cop == null)
            {
                return copFilters;
            }

            // Entries with null values are dropped and the rest become strings through ToString,
            // so {region: 5, store: null} becomes {region: "5"}.
            foreach (var key in cop.Keys)
            {
                var value = cop[key];
                if (value != null)
                {
                    copFilters.Add(key, value.ToString());
                }
            }

            return copFilters;
        }

        /// <summary>
        /// Get report data.
        /// </summary>
        /// <param name="pageId">The Page Identifier.</param>
        /// <param name="body">The request body.</param>
        [HttpPost]
        [HasAnyGeneralAccess(Features.AccessOI, Features.AccessWL, Features.AccessPSUtil, Features.AccessFind, Features.AccessVPN, Features.AccessLockdown)]
        [Route("{pageId}/data")]
        public async Task<IActionResult> Post(string pageId, [FromBody] DataRequestPostDto body)
        {
            // A missing or unreadable body is rejected with an exception rather than a 400 result.
            if (body == null)
            {
                throw new ArgumentNullException(nameof(body));
            }

            // before proceeding with request processing check permissions
            // if there is no permissions necessary for current page, proceed without check
            var requiredPermissionsByPageId = new Dictionary<string, string[]>
            {
                { "batteryStatus", new [] { "ProfileViewBatteryStatusDashboard" } },
                { "device-batteryUsage", new [] { "ProfileViewBatteryStatusDashboard" } },
                { "webappusagepage", new [] { "ProfileViewWebAppUsageDashboard" } },
                { "appusagepage", new [] { "ProfileViewAppUsageDashboard" } },
                { "appdeploymentspage", new [] { "ProfileViewAppEventDashboard" } },
                { "device-appUsage", new [] { "ProfileViewAppEventDashboard", "ProfileViewAppUsageDashboard" } },
                { "datausagepage", new [] { "ProfileViewDataUsageDashboard" } },
                { "device-dataUsage", new [] { "ProfileViewDataUsageDashboard" } },
                { "signal-strength", new [] { "ProfileViewSignalStrengthDashboard" } },
                { "wifipage", new [] { "ProfileViewWifiDashboard" } },
                { "device-wifi", new [] { "ProfileViewWifiDashboard" } },
                { "web-as-list", new [] { "ProfileViewWebAppUsageDashboard" } },
                { "device-list", new [] {
                "ProfileViewBatteryStatusDashboard",
                "ProfileViewWifiDashboard",
                "ProfileViewDataUsageDashboard",
                "ProfileViewAppEventDashboard",
                "ProfileViewSignalStrengthDashboard",
                "ProfileViewAppUsageDashboard",
                "ProfileViewWebAppUsageDashboard"
                }},
                { "as-list", new [] {
                "ProfileViewAppEventDashboard",
                "ProfileViewAppUsageDashboard"
                }},
            };
            
            // Pages absent from the map skip the permission check entirely.
            if (requiredPermissionsByPageId.ContainsKey(pageId))
            {
                // This takes the permissions of the first entry whose key occurs inside pageId.
                // Since pageId is itself a key, a match always exists.
                var requiredPermissions = requiredPermissionsByPageId.FirstOrDefault(entry => pageId.Contains(entry.Key)).Value;
                var hasAccess = await _accessControlService.IsUserAllowedFeature(User.Identity, ResourceType.Dashboards,
                    body.ProfileId, requiredPermissions);

                // Access is refused only when permissions were resolved and the access-control
                // service rejects the user for the body's profile under the dashboards resource
                // type.
                if (requiredPermissions != null && !hasAccess)
                {
                    return new ForbidResult();
                }
            }

            // sw measures the whole request from here, while swInternal is restarted for each
            // phase. The measured phases are reported in the Server-Timing header.
            var sw = Stopwatch.StartNew();
            var swInternal = new Stopwatch();
            var timingList = new List<KeyValuePair<string, long>>();

            swInternal.Restart();
            var parameters = new InsightPageParameters(body.ProfileId)
            {
                StartDate = body.Date.StartDate,
                EndDate = body.Date.EndDate,
                TimezoneOffset = body.Date.TimezoneOffset
            };

            var plist = new PathListDto();
            // The page id chooses which path list is sent: stores for the two store pages,
            // locations for the location lockdown page, and groups for every other page. Groups is
            // null when McGroups is missing.
            if (pageId == "pspagedevice" || pageId == "pspagebystore")
            {
                plist.Stores = body.Stores;
            }
            else if (pageId == "lockdownpage-location")
            {
                plist.Locations = body.Locations;
            }
            else
            {
                plist.Groups = body.McGroups?.gLst;
            }

            parameters.Paths = plist;
            // Charts are de-duplicated and then keyed by Id, so two charts that differ but share
            // an Id make ToDictionary throw. Params must be a Dictionary<string, object> at
            // runtime or null for the cast to succeed.
            parameters.Charts = body.Charts.Distinct()
                .ToDictionary(
                    chart => chart.Id,
                    chart => ExtractParametersForChartCaching((Dictionary<string, object>)chart.Params));
            parameters.FilterBar = body.FilterBar;


            if (body.McDeviceId != null)
            {
                parameters.McDeviceId = body.McDeviceId;
            }

            if (body.ChildId != null)
            {
                parameters.ChildId = body.ChildId;
            }

            var cascadingFilters = ExtractFiltersForParameters(body.CascadingFilters);
            // Shift and hour are added beside the chart filters under the fixed keys "ShiftId" and
            // "Hour".
            if (body.ShiftId != null)
            {
                cascadingFilters.Add("ShiftId", body.ShiftId);
            }

            if (body.Date.Hour != null)
            {
                cascadingFilters.Add("Hour", body.Date.Hour);
            }

            // CascadingFilters is set only when at least one filter exists, otherwise the
            // parameters object keeps its own default.
            if (cascadingFilters.Count > 0)
            {
                parameters.CascadingFilters = cascadingFilters;
            }

            // COP is likewise assigned only for a non-empty input.
            if (body.COP != null && body.COP.Count > 0)
            {
                parameters.COP = ExtractCOP(body.COP);
            }
            
            timingList.Add(new KeyValuePair<string, long>("parse", swInternal.ElapsedMilliseconds));

            swInternal.Restart();
            // The user's public id is passed with the parameters, so the service can resolve data
            // per user.
            var json = await _pageService.GetPageData(pageId, User.Identity.GetUserInfoPublicId(), parameters);
            timingList.Add(new KeyValuePair<string, long>("data", swInternal.ElapsedMilliseconds));
            timingList.Add(new KeyValuePair<string, long>("total", sw.ElapsedMilliseconds));

            var ret = Request.CreateResponse(HttpStatusCode.OK);
            ret.Content = new StringContent(json, Encoding.UTF8, "application/json");
            // The creation time uses the round-trip "O" format in UTC, which gives an ISO 8601
            // timestamp such as 2000-01-01T00:00:00.0000000Z.
            ret.Headers.Add("x-date-created",
                DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
            // Each phase becomes one metric, joined by commas, for example
            // "parse;dur=2,data;dur=140,total;dur=142" in milliseconds.
            ret.Headers.Add("Server-Timing",
                string.Join(",", timingList.Select(st => $"{st.Key};dur={st.Value}")));
            // Timing-Allow-Origin "*" lets browser pages from any origin read these timing values.
            ret.Headers.Add("Timing-Allow-Origin","*");

            return ResponseToActionResult(ret);
        }
    }
}
