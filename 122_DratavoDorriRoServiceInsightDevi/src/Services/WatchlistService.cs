/*
 * Reads and writes watchlist data through stored procedures and returns their JSON results as
 * strings for the front end. Most read methods follow one pattern: fill the procedure's
 * parameters, read one string with ExecuteScalar, return "[]" when it is null or blank, and
 * otherwise pass it through CleanExpertConditionString to strip anchor tags and decode entities.
 * The snooze write methods run one procedure call per device in the given list.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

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
    /// Both parameters are given explicit SQL types, UniqueIdentifier and Bit, while the other
    /// methods here pass no type.
    /// </summary>
    public string GetWatchlistConfigs(Guid userId, bool isAdmin = false)
    {
        var cmd = _database.StoredProcedures["wl_GetWatchLists"];
        cmd.Parameters.Add("userId",  userId, System.Data.SqlDbType.UniqueIdentifier);
        cmd.Parameters.Add("isAdmin", isAdmin, System.Data.SqlDbType.Bit);
        
        var result = cmd.ExecuteScalar<string>();
        
        // Serializing an empty array yields "[]", so callers get an empty JSON array instead of
        // null or whitespace.
        if (string.IsNullOrWhiteSpace(result))
            return JsonConvert.SerializeObject(new string[0]);

        return CleanExpertConditionString(result);
    }

    public string GetWatchlistConfigDeletedTopics(int id)
    {
        var cmd = _database.StoredProcedures["wl_GetDeletedTopics"];
        cmd.Parameters.Add("watchListId", id);

        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
            return JsonConvert.SerializeObject(new string[0]);

        return CleanExpertConditionString(result);
    }

    /// <summary>
    /// Runs wl_CleanDeletedTopics and returns nothing; it takes the same watchListId parameter that
    /// GetWatchlistConfigDeletedTopics reads by.
    /// </summary>
    public void ClearProfileDeletedTopicMessages(int id)
    {
        var cmd = _database.StoredProcedures["wl_CleanDeletedTopics"];
        cmd.Parameters.Add("watchListId", id);

        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// The watchlist id is sent under the parameter name profileId.
    /// </summary>
    public string GetCurrentConditions(string DeviceId, int watchlistId)
    {
        var cmd = _database.StoredProcedures["wl_GetCurrentConditions"];
        cmd.Parameters.Add("DeviceId", DeviceId);
        cmd.Parameters.Add("profileId", watchlistId);

        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
            return JsonConvert.SerializeObject(new string[0]);

        return CleanExpertConditionString(result);
    }

    /// <summary>
    /// Sends the device, the watchlist and the StartDate to EndDate range from the DTO as
    /// parameters; a null DTO throws before any database call.
    /// </summary>
    public string GetDepartedConditions(WatchlistDepartedDto Device)
    {
        var cmd = _database.StoredProcedures["wl_GetDepartedConditions"];
        cmd.Parameters.Add("DeviceId", Device.DeviceId);
        cmd.Parameters.Add("profileId", Device.WatchlistId);
        cmd.Parameters.Add("startDate", Device.StartDate);
        cmd.Parameters.Add("endDate", Device.EndDate);

        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
            return JsonConvert.SerializeObject(new string[0]); 

        return CleanExpertConditionString(result);
    }

    public void SaveWatchlistSnooze(List<WatchlistSnoozePostDto> devices)
    {
        // A null list throws ArgumentNullException; an empty list makes no database call.
        if (devices == null)
            throw new ArgumentNullException(nameof(devices));

        foreach(var device in devices)
        {
                var cmd = _database.StoredProcedures["wl_SnoozeDevice"];
                cmd.Parameters.Add("McDeviceId",            device.DeviceId);
                cmd.Parameters.Add("wId",                   device.WatchlistId);
                cmd.Parameters.Add("expiresAt",             device.ExpiresAt);
                cmd.Parameters.Add("ReasonForSnoozing",     device.ReasonForSnoozing);
                // A null, empty or whitespace AdditionalInfo is sent as a single space rather than
                // as null or empty.
                cmd.Parameters.Add("AdditionalInfo",        !string.IsNullOrWhiteSpace(device.AdditionalInfo) ? device.AdditionalInfo : " ");

                // Each device is executed on its own, so if one call throws, earlier calls have
                // already run and later devices are skipped.
                cmd.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Watchlist snooze grid. This uses the InsightPageParameters object from the frontend, the watchlist is sent in the ProfileId.
    /// </summary>
    /// <param name="parameters">Insight page parameters</param>
    /// <returns>JSON string</returns>
    public string GetWLSnoozedList(InsightPageParameters parameters)
    {
        var cmd = _database.StoredProcedures["wl_GetSnoozedList"];
        cmd.Parameters.Add("wId", parameters.ProfileId);
        // A missing or blank filter bar is sent as the empty JSON object "{}".
        if(!string.IsNullOrWhiteSpace(parameters.FilterBar))
        {
            cmd.Parameters.Add("filterBar", parameters.FilterBar);
        }
        else
        {
            cmd.Parameters.Add("filterBar", "{}");
        }

        // The snoozedList chart value is wrapped under the key "snooze": a value of {"page":1} is
        // sent as {"snooze":{"page":1}}; with no charts, "{}" is sent.
        if(parameters.Charts.Count > 0 && parameters.Charts["snoozedList"] != null)
        {
            cmd.Parameters.Add("chartParams", $"{{{"\"snooze\""}:{parameters.Charts["snoozedList"]}}}");
        }
        else
        {
            cmd.Parameters.Add("chartParams", "{}");
        }
        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
            return JsonConvert.SerializeObject(new string[0]);

        return CleanExpertConditionString(result);
    }

    /// <summary>
    /// Mirrors SaveWatchlistSnooze: a null list throws, and wl_UnsnoozeDevice runs once per device,
    /// keyed by device id and watchlist id.
    /// </summary>
    public void DeleteWatchlistSnooze(List<WatchlistSnoozePostDto> devices)
    {
        if (devices == null)
            throw new ArgumentNullException(nameof(devices));

        foreach(var device in devices)
        {
                var cmd = _database.StoredProcedures["wl_UnsnoozeDevice"];
                cmd.Parameters.Add("McDeviceId",            device.DeviceId);
                cmd.Parameters.Add("wId",                   device.WatchlistId);

                cmd.ExecuteNonQuery();
        }
    }

    public string GetIcuMetric(int watchlistId)
    {
        var cmd = _database.StoredProcedures["wl_GetUnsentEmails"];
        cmd.Parameters.Add("wlId", watchlistId);

        var result = cmd.ExecuteScalar<string>();

        // Unlike the other readers, a null or blank result is returned as is, so the caller may
        // receive null rather than "[]".
        result = !string.IsNullOrWhiteSpace(result) ? CleanExpertConditionString(result) : result;

        return result;
    }

    /// <summary>
    /// Method to cleanup Expert condition string to be compatible to xasonline front-end
    /// </summary>
    /// <param name="condition"></param>
    /// <returns></returns>
    private static string CleanExpertConditionString(string condition)
    {
        // Anchor tags are removed and entities decoded in this order; &amp; comes last, so
        // "&amp;gt;" becomes "&gt;" and is not turned into ">". &quot; and &apos; are left encoded
        // here.
        return condition.Replace("<A>", string.Empty)
                        .Replace("</A>", string.Empty)
                        .Replace("&gt;", ">", StringComparison.InvariantCulture)
                        .Replace("&lt;", "<", StringComparison.InvariantCulture)
                        .Replace("&le;", "<=", StringComparison.InvariantCulture)
                        .Replace("&ge;", ">=", StringComparison.InvariantCulture)
                        .Replace("&amp;", "&", StringComparison.InvariantCulture);
    }

    /// <summary>
    /// The filter groups are serialized to JSON and sent with the user, OS and MC ids; an empty
    /// result returns "" rather than "[]", and only null or empty, not whitespace, counts as empty.
    /// </summary>
    public string GetShared(WatchlistTopicFilterDto filter, Guid userId)
    {
        var groups = JsonConvert.SerializeObject(filter.Groups);
        var sp = _database.StoredProcedures["wl_GetSharedTopics"];
        sp.Parameters.Add("userId", userId);
        sp.Parameters.Add("osId", filter.OsId);
        sp.Parameters.Add("mcId", filter.McId);
        sp.Parameters.Add("filter", groups);
        var result = sp.ExecuteScalar<string>();

        if (string.IsNullOrEmpty(result))
            return "";

        result = CleanExpertConditionString(result);
        return result;
    }
}
