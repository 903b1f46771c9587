/*
 * Serves watchlist data. Each read runs one stored procedure that returns a JSON string, replaces
 * an empty result with "[]" and otherwise decodes it with CleanAngleBrackets. Each write runs a
 * procedure and returns nothing. Snoozing and unsnoozing take the same DTO list and make one
 * procedure call per device. GetIcuMetric and GetShared are the exceptions to the "[]" fallback.
 */
using System.Data;
using System.Security.Principal;
using Dratavo.Data.SqlClient;
using Dratavo.HelpDesk.Framework.Security.UserAccessControl;
using Dratavo.Insight.DeviceAnalysis.Core.Dtos;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Session.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services
{
    public class WatchlistService
    {
        private readonly IDatabase _database;
        private readonly IXSightRoleService _roleService;
        private readonly ILogger<WatchlistService> _logger;
        private readonly IMobiControlClientProvider _mcClientProvider;
        private readonly ISessionService _sessionService;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public WatchlistService(
            IDatabase database,
            IXSightRoleService roleService,
            ILogger<WatchlistService> logger,
            IMobiControlClientProvider mcClientProvider,
            ISessionService sessionService,
            IHttpContextAccessor httpContextAccessor)
        {
            _database = database;
            _roleService = roleService;
            _logger = logger;
            _mcClientProvider = mcClientProvider;
            _sessionService = sessionService;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// isAdmin is sent as a Bit and defaults to false, so callers get the non-admin result
        /// unless they pass true explicitly.
        /// </summary>
        public string GetWatchlistConfigs(Guid userId, bool isAdmin = false)
        {
            var command = _database.StoredProcedures["wl_GetWatchLists"];
            command.Parameters.Add("userId", userId, SqlDbType.UniqueIdentifier);
            command.Parameters.Add("isAdmin", isAdmin, SqlDbType.Bit);
            var data = command.ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(data))
            {
                return "[]";
            }

            return CleanAngleBrackets(data);
        }

        /// <summary>
        /// The watchlist id is sent as watchListId here, while other procedures in this class take
        /// the same kind of id as profileId, wId or wlId.
        /// </summary>
        public string GetWatchlistConfigDeletedTopics(int id)
        {
            var command = _database.StoredProcedures["wl_GetDeletedTopics"];
            command.Parameters.Add("watchListId", id);
            var data = command.ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(data))
            {
                return "[]";
            }

            return CleanAngleBrackets(data);
        }

        /// <summary>
        /// Clears the deleted-topic messages of one watchlist, the same ones
        /// GetWatchlistConfigDeletedTopics reads.
        /// </summary>
        public void ClearProfileDeletedTopicMessages(int id)
        {
            var command = _database.StoredProcedures["wl_CleanDeletedTopics"];
            command.Parameters.Add("watchListId", id);
            _ = command.ExecuteNonQuery();
        }

        /// <summary>
        /// The watchlist id is passed under the procedure's profileId parameter.
        /// </summary>
        public string GetCurrentConditions(string DeviceId, int watchlistId)
        {
            var command = _database.StoredProcedures["wl_GetCurrentConditions"];
            command.Parameters.Add("DeviceId", DeviceId);
            command.Parameters.Add("profileId", watchlistId);
            var data = command.ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(data))
            {
                return "[]";
            }
            return CleanAngleBrackets(data);
        }

        /// <summary>
        /// Sends the device, the watchlist (as profileId) and the start and end dates of the DTO's
        /// range.
        /// </summary>
        public string GetDepartedConditions(WatchlistDepartedDto Device)
        {
            var command = _database.StoredProcedures["wl_GetDepartedConditions"];
            command.Parameters.Add("DeviceId", Device.DeviceId);
            command.Parameters.Add("profileId", Device.WatchlistId);
            command.Parameters.Add("startDate", Device.StartDate);
            command.Parameters.Add("endDate", Device.EndDate);
            var data = command.ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(data))
            {
                return "[]";
            }
            return CleanAngleBrackets(data);
        }

        /// <summary>
        /// A null list throws, and an empty list does no database work. Each device is written by
        /// its own ExecuteNonQuery call, so devices are processed one at a time in list order.
        /// </summary>
        public void SaveWatchlistSnooze(List<WatchlistSnoozePostDto> devices)
        {
            if (devices is null)
                throw new ArgumentNullException(nameof(devices));
            foreach (var device in devices)
            {
                var command = _database.StoredProcedures["wl_SnoozeDevice"];
                command.Parameters.Add("McDeviceId", device.DeviceId);
                command.Parameters.Add("wId", device.WatchlistId);
                command.Parameters.Add("expiresAt", device.ExpiresAt);
                command.Parameters.Add("ReasonForSnoozing", device.ReasonForSnoozing);
                // Blank or missing AdditionalInfo is sent as a single space rather than as null or
                // empty text.
                command.Parameters.Add("AdditionalInfo", string.IsNullOrWhiteSpace(device.AdditionalInfo) ? " " : device.AdditionalInfo);
                _ = command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Blank filter text is replaced with "{}", so the procedure always receives a JSON object
        /// for filterBar.
        /// </summary>
        public string GetWLSnoozedList(InsightPageParameters parameters)
        {
            var command = _database.StoredProcedures["wl_GetSnoozedList"];
            command.Parameters.Add("wId", parameters.ProfileId);
            if (!string.IsNullOrWhiteSpace(parameters.FilterBar))
            {
                command.Parameters.Add("filterBar", parameters.FilterBar);
            }
            else
            {
                command.Parameters.Add("filterBar", "{}");
            }
            if (parameters.Charts.Count > 0 && parameters.Charts["snoozedList"] != null)
            {
                // Wraps the snoozedList chart settings under a snooze key. A chart value
                // {"page":1} is sent as {"snooze":{"page":1}}, and with no charts "{}" is sent
                // instead.
                command.Parameters.Add("chartParams", $"{{{"\"snooze\""}:{parameters.Charts["snoozedList"]}}}");
            }
            else
            {
                command.Parameters.Add("chartParams", "{}");
            }
            var data = command.ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(data))
            {
                return "[]";
            }
            return CleanAngleBrackets(data);
        }

        /// <summary>
        /// Mirrors SaveWatchlistSnooze: a null list throws, and each device is unsnoozed by its
        /// DeviceId and WatchlistId alone.
        /// </summary>
        public void DeleteWatchlistSnooze(List<WatchlistSnoozePostDto> devices)
        {
            if (devices is null)
            {
                throw new ArgumentNullException(nameof(devices));
            }
            foreach (var device in devices)
            {
                var command = _database.StoredProcedures["wl_UnsnoozeDevice"];
                command.Parameters.Add("McDeviceId", device.DeviceId);
                command.Parameters.Add("wId", device.WatchlistId);
                _ = command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Unlike the other getters, a null or blank result is returned unchanged instead of
        /// becoming "[]". Only non-blank text is decoded.
        /// </summary>
        public string GetIcuMetric(int watchlistId)
        {
            var command = _database.StoredProcedures["wl_GetUnsentEmails"];
            command.Parameters.Add("wlId", watchlistId);
            var data = command.ExecuteScalar<string>();
            if (!string.IsNullOrWhiteSpace(data))
            {
                data = CleanAngleBrackets(data);
            }
            return data;
        }

        /// <summary>
        /// Only filter.Groups is serialized into the filter parameter, while OsId and McId go as
        /// separate parameters. Null or empty data becomes "", but whitespace-only text still goes
        /// through CleanAngleBrackets.
        /// </summary>
        public string GetShared(WatchlistTopicFilterDto filter, Guid userId)
        {
            var topicFilter = JsonConvert.SerializeObject(filter.Groups);
            var command = _database.StoredProcedures["wl_GetSharedTopics"];
            command.Parameters.Add("userId", userId);
            command.Parameters.Add("osId", filter.OsId);
            command.Parameters.Add("mcId", filter.McId);
            command.Parameters.Add("filter", topicFilter);
            var data = command.ExecuteScalar<string>();

            return string.IsNullOrEmpty(data) ? "" : CleanAngleBrackets(data);
        }

        /// <summary>
        /// Normalizes a string value by removing specific tags and replacing encoded HTML characters
        /// </summary>
        private static string CleanAngleBrackets(string data)
        {
            // Because &amp; is decoded last, "&amp;lt;" comes out as "&lt;" and not "<".
            return data.Replace("<A>", string.Empty)
                .Replace("</A>", string.Empty)
                .Replace("&gt;", ">", StringComparison.InvariantCulture)
                .Replace("&lt;", "<", StringComparison.InvariantCulture)
                .Replace("&le;", "<=", StringComparison.InvariantCulture)
                .Replace("&ge;", ">=", StringComparison.InvariantCulture)
                .Replace("&amp;", "&", StringComparison.InvariantCulture);// the & name will replace last so that it is not doubled up on the other HTML codes
        }
    }
}
