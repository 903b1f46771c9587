/*
 * Reads and writes profile settings through named stored procedures on the injected database, and
 * returns most results as the string the procedure produces. Read methods share one path: fetch
 * the command by name, add parameters, run ExecuteScalar, return "[]" or "{}" when the result is
 * blank, and otherwise strip the <A> wrappers and decode entities. Writes go the other way:
 * SetProfile serializes the model to one JSON parameter and reads the new id from an output
 * parameter. It then queues a change on the comm client and updates role permissions for that id.
 * GetCustomAttributes instead calls a MobiControl client, authorized with a session token for the
 * current HTTP user's claims identity.
 */
using System.Security.Claims;
using System.Security.Principal;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Providers;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

public class ProfileService
{
    private readonly IDatabase _dataBase;
    private readonly IBatchImportService _batchImportClient;
    private readonly IBatchImportDataProvider _batchImportDataProvider;
    private readonly IMobiControlClientProvider _mobiControlClientProvider;
    private readonly ISessionService _sessionService;
    /// <summary>
    /// Used only by SetProfile, to store the role permissions attached to a saved profile.
    /// </summary>
    private readonly IXSightRoleService _roleService;
    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Notified by SetProfile after every successful save, using the id the procedure returned.
    /// </summary>
    private readonly ILandanixServiceClient _commClient;

    public ProfileService(IDatabase database, IBatchImportService batchImportClient, IBatchImportDataProvider batchImportDataProvider, ITokenGenerator tokenGenerator, ILandanixServiceClient commClient,
                          IXSightRoleService roleService, IMobiControlClientProvider mcClientProvider, ISessionService sessionService, IHttpContextAccessor httpContextAccessor)
    {
        _dataBase = database;
        _batchImportClient = batchImportClient;
        _batchImportDataProvider = batchImportDataProvider;
        TokenGenerator = tokenGenerator;
        _commClient = commClient;
        _roleService = roleService;
        _mobiControlClientProvider = mcClientProvider;
        _sessionService = sessionService;
        _httpContextAccessor = httpContextAccessor;
    }

    private ITokenGenerator TokenGenerator { get; set; }

    public string GetConfig()
    {
        // Strips only the bracketed wrapper and decodes no entities, so a stored
        // "<A>[{"x":1}]</A>" comes back as {"x":1}. The result is a single object, which is why
        // the blank fallback is "{}" rather than "[]".
        var result = _dataBase.StoredProcedures["conf_GetConfig"].ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(result))
        {
            return "{}";
        }
        return result!.Replace("<A>[", "", StringComparison.InvariantCulture).Replace("]</A>", "", StringComparison.InvariantCulture);
    }

    /// <summary>
    /// Shares conf_GetProfilesV2 with GetProfileById; the two calls differ only in which parameters
    /// they send. This one sends isAdmin, typed as Bit, and sends no profileId.
    /// </summary>
    public string GetProfileList(int profileTypeId, Guid userId, bool isAdmin = false)
    {
        var cmdProfileList = _dataBase.StoredProcedures["conf_GetProfilesV2"];

        cmdProfileList.Parameters.Add("userId", userId, SqlDbType.UniqueIdentifier);
        cmdProfileList.Parameters.Add("profileTypeId", profileTypeId, SqlDbType.Int);
        cmdProfileList.Parameters.Add("isAdmin", isAdmin, SqlDbType.Bit);

        var result = cmdProfileList.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }
        return DeleteTags(result!);
    }

    public string GetProfileById(int profileId, Guid userId, int profileTypeId)
    {
        var cmdProfileList = _dataBase.StoredProcedures["conf_GetProfilesV2"];

        // These parameters are added without an explicit SqlDbType, and no isAdmin is sent, so the
        // type choice is left to the Parameters.Add overload.
        cmdProfileList.Parameters.Add("profileId", profileId);
        cmdProfileList.Parameters.Add("profileTypeId", profileTypeId);

        cmdProfileList.Parameters.Add("userId", userId);

        var result = cmdProfileList.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }
        return DeleteTags(result!);
    }

    /// <summary>
    /// Returns the procedure's scalar as a bool; the mcId argument is passed under the name
    /// mcInstanceId.
    /// </summary>
    public bool GetProfileAcessRgihts(int profileId, Guid userId, int mcId)
    {
        var cmdProfileList = _dataBase.StoredProcedures["conf_GetProfileEditAccess"];

        cmdProfileList.Parameters.Add("mcInstanceId", mcId);
        cmdProfileList.Parameters.Add("userId", userId);
        cmdProfileList.Parameters.Add("profileId", profileId);

        return cmdProfileList.ExecuteScalar<bool>();
    }

    public string GetLocations(int profileId, Guid userId)
    {
        var cmdLocations = _dataBase.StoredProcedures["ldl_GetProfileLocations"];

        cmdLocations.Parameters.Add("profileId", profileId);
        cmdLocations.Parameters.Add("userId", userId);

        var result = cmdLocations.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }
        return DeleteTags(result!);
    }

    /// <summary>
    /// Writes the two period values that GetCookParams reads back.
    /// </summary>
    public void SetCookParams(CookConfigModel cfg)
    {
        var cmdCookParams = _dataBase.StoredProcedures["conf_SetCookParams"];

        cmdCookParams.Parameters.Add("cookersPeriod", cfg.CookersPeriod);
        cmdCookParams.Parameters.Add("cookedMsgSendPeriod", cfg.CookedMsgSendPeriod);
        cmdCookParams.ExecuteNonQuery();
    }

    public string GetUserInfo(int userId)
    {
        var cmd = _dataBase.StoredProcedures["lds_GetUserInfo"];
        cmd.Parameters.Add("userId", userId);
        var result = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }
        return DeleteTags(result!);
    }

    /// <summary>
    /// The enum is cast to long for the parameter. Any count above zero counts as a duplicate: a
    /// count of 0 gives false, and 1 or more gives true.
    /// </summary>
    public bool CheckForDuplicateName(string name, ProfileType profileType)
    {
        var cmdCheckDuplicate = _dataBase.StoredProcedures["conf_checkDuplicateProfileName"];
        cmdCheckDuplicate.Parameters.Add("profileName", name, SqlDbType.NVarChar);
        cmdCheckDuplicate.Parameters.Add("profileTypeId", (long)profileType);
        var result = cmdCheckDuplicate.ExecuteScalar<int>();
        return result > 0;
    }

    public CookConfigModel GetCookParams()
    {
        var cmdCookParams = _dataBase.StoredProcedures["conf_GetCookParams"];
        // Single throws unless the procedure returns exactly one row. Both columns are read as
        // double and truncated to int, so a stored 2.9 becomes 2.
        var result = cmdCookParams.ExecuteCollection(r => new CookConfigModel()
        {
            CookedMsgSendPeriod = (int)r.GetDouble(r.GetOrdinal("cookedMsgSendPeriod")),
            CookersPeriod = (int)r.GetDouble(r.GetOrdinal("cookersPeriod"))
        }).Single();
        return result;
    }

    public int SetProfile(ProfileModel profile, ProfileType profileType)
    {
        // The whole model, including RolePermissions, goes to the procedure as one JSON string in
        // the config parameter.
        var json = JsonConvert.SerializeObject(profile);
        var cmdSetProfile = _dataBase.StoredProcedures["conf_SetProfileV2"];
        cmdSetProfile.Parameters.Add("profileTypeId", (long)profileType);
        cmdSetProfile.Parameters.Add("config", json);
        // profileId is an output parameter, so it holds the new or updated id only after
        // ExecuteNonQuery has run. It must not be read before that line.
        cmdSetProfile.Parameters.Add("profileId", out Ref<int> profileId, SqlDbType.Int);
        cmdSetProfile.ExecuteNonQuery();

        try
        {
            // Runs before the permission update. If this call throws, permissions are not updated,
            // although the stored procedure has already executed.
            _commClient.QueueProfileChange(false, profileId);

            if (profile.RolePermissions != null && profile.RolePermissions.Any())
            {
                var resourceType = 0;
                // Maps the model's own ProfileType, not the profileType argument sent to the
                // procedure, onto a ResourceType. A type with no matching case leaves resourceType
                // at 0.
                switch (profile.ProfileType)
                {
                    case ProfileType.Analysis:
                        resourceType = (int)ResourceType.AnalysisProfile;
                        break;
                    case ProfileType.Utilization:
                        resourceType = (int)ResourceType.UtilizationProfile;
                        break;
                    case ProfileType.Filter:
                        resourceType = (int)ResourceType.QueryProfile;
                        break;
                    case ProfileType.Trend:
                        resourceType = (int)ResourceType.TrendProfile;
                        break;
                    case ProfileType.Realtime:
                        resourceType = (int)ResourceType.RealtimeProfile;
                        break;
                    case ProfileType.Data:
                        resourceType = (int)ResourceType.DataCollectionProfile;
                        break;
                    case ProfileType.LANDANIX:
                        resourceType = (int)ResourceType.LandanixProfile;
                        break;
                }

                // The list holds the same seven resource types the switch can assign. A profile
                // type the switch did not match skips the update, unless 0 is itself the value of
                // one of these types.
                if (new List<int>()
                    {
                        (int)ResourceType.AnalysisProfile,
                        (int)ResourceType.DataCollectionProfile,
                        (int)ResourceType.RealtimeProfile,
                        (int)ResourceType.TrendProfile,
                        (int)ResourceType.UtilizationProfile,
                        (int)ResourceType.LandanixProfile,
                        (int)ResourceType.QueryProfile
                }.Contains(resourceType))
                {
                    // Blocks on the async call. GetAwaiter().GetResult() rethrows the task's
                    // original exception instead of wrapping it in an AggregateException.
                    _roleService.UpdateResourcesRolePermissions(profileId, (ResourceType)resourceType, profile.RolePermissions.Select(r => r.ToEntity())).GetAwaiter().GetResult();
                }
            }
        }
        catch (Exception)
        {
            // Rethrowing keeps the original stack trace, so callers see the notification or
            // permission failure unchanged.
            throw;
        }

        return profileId;
    }

    public int DeleteProfileById(int id, ProfileType profileTypeId)
    {
        _batchImportDataProvider.GetBatchStartHours();
        var cmdProfileList = _dataBase.StoredProcedures["conf_DeleteProfileV2"];
        cmdProfileList.Parameters.Add("profileId", id);
        cmdProfileList.Parameters.Add("profileTypeId", profileTypeId, SqlDbType.Int);
        var result = cmdProfileList.ExecuteNonQuery();
        // Collapses the affected-row count to 0 or 1: 3 rows give 1, 0 rows give 0, and a negative
        // count such as -1 also gives 1.
        return Math.Sign(Math.Abs(result));
    }

    public string GetMcInstanceList()
    {
        var result = _dataBase.StoredProcedures["conf_GetMcInstanceList"].ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }
        // Removes bare <A> and </A> tags but, unlike DeleteTags, does not decode entities.
        return result!.Replace("<A>", "", StringComparison.InvariantCulture).Replace("</A>", "", StringComparison.InvariantCulture);
    }

    public string GetGroupsByProfileId(int id, Guid userId)
    {
        var cmdProfileList = _dataBase.StoredProcedures["conf_GetDashboardGroups"];

        cmdProfileList.Parameters.Add("profileId", id);
        cmdProfileList.Parameters.Add("userId", userId);

        var result = cmdProfileList.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }
        return DeleteTags(result!);
    }
    /// <summary>
    /// Returns the VPN server list for the given id, which is sent as the mcId parameter.
    /// </summary>
    public string GetVpnServerList(int id)
    {
        var cmdProfileList = _dataBase.StoredProcedures["xds_GetVpnServers"];

        cmdProfileList.Parameters.Add("mcId", id);

        var result = cmdProfileList.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }
        return DeleteTags(result!);
    }

    /// <summary>
    /// True only when both arrays have the same length and every element of arr2 occurs in arr1.
    /// Membership is checked without counting repeats, so [1,1,2] and [1,2,2] compare as true.
    /// </summary>
    private static bool ContainsAll(int[] arr1, int[] arr2)
    {
        var allContains = true;
        if (arr1.Length == arr2.Length)
        {
            allContains = arr2.Any(x => !arr1.Contains(x)) ? false : true;
        }
        else
        {
            allContains = false;
        }
        return allContains;
    }

    private static bool IsSparkLineUnitCorrect(string unit)
    {
        // An exact, case-sensitive match against four unit names; "gb" fails.
        return new string[] { "MB", "GB", "days", "times" }.Contains(unit);
    }

    private static bool RangeCheck(int num, int min, int max)
    {
        // Both bounds are inclusive, so RangeCheck(100, 1, 100) is true.
        return num >= min && num <= max;
    }

    /// <summary>
    /// Requires a non-blank name. Each enabled watchlist item needs either unit "%" with a value of
    /// 1–100, or one of the four spark-line units with a value of 1–9999. For example, "GB" with
    /// 10000 fails, and "%" with 50 passes. Disabled items are not checked. An enabled item with a
    /// null Value throws InvalidOperationException from .Value.
    /// </summary>
    private static bool IsAnalysisProfileValid(AnalysisProfileModel profile)
    {
        if (string.IsNullOrWhiteSpace(profile.ProfileName))
        {
            return false;
        }
        
        if (profile.Watchlist != null)
        {
            foreach (var item in profile.Watchlist)
            {
                if (item.IsEnabled && !((item.Unit == "%" && RangeCheck(item.Value!.Value, 1, 100)) || (IsSparkLineUnitCorrect(item.Unit!) && RangeCheck(item.Value!.Value, 1, 9999))))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public async Task<string> GetCustomAttributes(int connectionId)
    {
        // The client and the token are both fetched before either is checked. A missing token or a
        // null client returns "[]" rather than throwing.
        var mcService = await _mobiControlClientProvider.GetMcPublicServiceClient(connectionId);
        var token = await _sessionService.GetMobicontrolAccessTokenByConnectionId(GetClaimsIdentity()!, connectionId);

        if (string.IsNullOrEmpty(token) || mcService == null)
        {
            return "[]";
        }
        // The token must be applied to the connection before the attribute request is sent.
        mcService.Connection.ApplyToken(token);
        return await mcService.GetCustomAttributes();
    }

    private ClaimsIdentity? GetClaimsIdentity()
    {
        // Returns null when there is no current HTTP context or user, or when the identity is not
        // a ClaimsIdentity.
        return _httpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;
    }

    private static string DeleteTags(string input)
    {
        // "&amp;" is decoded last, so "&amp;lt;" becomes "&lt;", not "<". "&le;" and "&ge;" become
        // the two-character operators "<=" and ">=".
        return input.Replace("<A>", string.Empty).Replace("</A>", string.Empty).Replace("&gt;", ">", StringComparison.InvariantCulture)
            .Replace("&lt;", "<", StringComparison.InvariantCulture).Replace("&le;", "<=", StringComparison.InvariantCulture).Replace("&ge;", ">=", StringComparison.InvariantCulture).Replace("&amp;", "&", StringComparison.InvariantCulture);
    }

}
