/*
 * Manages analysis profiles and related lookups by calling named stored procedures. Most methods
 * return the procedures' XML-wrapped JSON text after RemoveXmlTags strips the <A> wrapper and
 * decodes a few entities, and fall back to "[]" or "{}" when nothing comes back. SetProfile is the
 * multi-step flow: it serializes the model, saves it and reads the new id from an output
 * parameter, queues a profile change on the comm client, and then pushes role permissions to the
 * role service when any are given. GetCustomAttributes instead goes to a MobiControl service
 * client, authenticating with a token looked up for the current request's identity. Static helpers
 * check analysis profile settings.
 */
using System.Data;
using System.Security.Claims;
using System.Security.Principal;
using Newtonsoft.Json;
using Dratavo.HelpDesk.Framework.Security.Clients;
using Dratavo.HelpDesk.Framework.Security.Models.AccessControl;
using Dratavo.HelpDesk.Framework.Security.UserAccessControl;
using Dratavo.HelpDesk.Service.Contracts.Insight;
using Dratavo.Insight.DeviceAnalysis.Core.Providers;
using Dratavo.Insight.DeviceAnalysis.Lib.Cookers;
using Dratavo.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Session.Services;
using Microsoft.AspNetCore.Http;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services;

public class ProfileService
{
    readonly IDatabase _database;
    readonly IBatchImportService _batchImportClient;
    readonly IBatchImportDataProvider _batchImportDataProvider;
    readonly IMobiControlClientProvider _mcClientProvider;
    readonly ISessionService _sessionService;
    readonly IXSightRoleService _roleService;
    readonly IHttpContextAccessor _httpContextAccessor;
    readonly ILandanixServiceClient _commClient;

    public ProfileService(IDatabase database, IBatchImportService batchImportClient, IBatchImportDataProvider batchImportDataProvider, ITokenGenerator tokenGenerator, ILandanixServiceClient commClient, IXSightRoleService roleService, IMobiControlClientProvider mcClientProvider, ISessionService sessionService, IHttpContextAccessor httpContextAccessor)
    {
        _database = database;
        _batchImportClient = batchImportClient;
        _batchImportDataProvider = batchImportDataProvider;
        TokenGenerator = tokenGenerator;
        _commClient = commClient;
        _roleService = roleService;
        _mcClientProvider = mcClientProvider;
        _sessionService = sessionService;
        _httpContextAccessor = httpContextAccessor;
    }

    ITokenGenerator TokenGenerator { get; }

    public string GetConfig()
    {
        var allProfiles = _database.StoredProcedures["conf_GetConfig"].ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(allProfiles))
        {
            return "{}";
        }

        // Only the exact-case "<A>[" and "]</A>" are removed, and entities are left encoded,
        // unlike in RemoveXmlTags.
        return allProfiles.Replace("<A>[", "", StringComparison.InvariantCulture).Replace("]</A>", "", StringComparison.InvariantCulture);
    }

    public string GetProfileList(int profileTypeId, Guid userId, bool isAdmin = false)
    {
        var cmd = _database.StoredProcedures["conf_GetProfilesV2"];
        // Types are given explicitly here, and isAdmin defaults to false, so the procedure
        // receives 0 unless the caller passes true.
        cmd.Parameters.Add("userId", userId, SqlDbType.UniqueIdentifier);
        cmd.Parameters.Add("profileTypeId", profileTypeId, SqlDbType.Int);
        cmd.Parameters.Add("isAdmin", isAdmin, SqlDbType.Bit);

        var allProfiles = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(allProfiles))
        {
            return "[]";
        }

        return RemoveXmlTags(allProfiles);
    }

    public string GetProfileById(int profileId, Guid userId, int profileTypeId)
    {
        // This uses the same procedure as GetProfileList, but sets profileId, passes no isAdmin
        // parameter, and leaves the parameter types to the library.
        var cmd = _database.StoredProcedures["conf_GetProfilesV2"];
        cmd.Parameters.Add("profileId", profileId);
        cmd.Parameters.Add("profileTypeId", profileTypeId);
        cmd.Parameters.Add("userId", userId);

        var profile = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(profile))
        {
            return "[]";
        }

        return RemoveXmlTags(profile);
    }

    public bool GetProfileAcessRgihts(int profileId, Guid userId, int mcId)
    {
        var cmd = _database.StoredProcedures["conf_GetProfileEditAccess"];
        cmd.Parameters.Add("mcInstanceId", mcId);
        cmd.Parameters.Add("userId", userId);
        cmd.Parameters.Add("profileId", profileId);

        // The procedure's scalar is returned as is, and this method adds no check of its own.
        return cmd.ExecuteScalar<bool>();
    }

    public string GetLocations(int profileId, Guid userId)
    {
        var cmd = _database.StoredProcedures["ldl_GetProfileLocations"];
        cmd.Parameters.Add("profileId", profileId);
        cmd.Parameters.Add("userId", userId);

        var profile = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(profile))
        {
            return "[]";
        }

        return RemoveXmlTags(profile);
    }

    public void SetCookParams(CookConfigModel cfg)
    {
        var cmd = _database.StoredProcedures["conf_SetCookParams"];
        cmd.Parameters.Add("cookersPeriod", cfg.CookersPeriod);
        cmd.Parameters.Add("cookedMsgSendPeriod", cfg.CookedMsgSendPeriod);
        cmd.ExecuteNonQuery();
    }

    public string GetUserInfo(int userId)
    {
        var cmd = _database.StoredProcedures["lds_GetUserInfo"];
        cmd.Parameters.Add("userId", userId);

        var profile = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(profile))
        {
            return "[]";
        }

        return RemoveXmlTags(profile);
    }

    public bool CheckForDuplicateName(string name, ProfileType profileType)
    {
        var cmd = _database.StoredProcedures["conf_checkDuplicateProfileName"];
        cmd.Parameters.Add("profileName", name, SqlDbType.NVarChar);
        cmd.Parameters.Add("profileTypeId", (long)profileType);

        // Returns true when the count returned by the procedure is above zero; the enum is passed
        // as a long.
        return cmd.ExecuteScalar<int>() > 0;
    }

    public CookConfigModel GetCookParams()
    {
        var cmd = _database.StoredProcedures["conf_GetCookParams"];

        // Single throws unless exactly one row comes back. Columns are read as doubles and cast to
        // int, which truncates, so 2.9 becomes 2.
        var ds = cmd.ExecuteCollection(record => new CookConfigModel()
        {
            CookedMsgSendPeriod = (int)record.GetDouble(record.GetOrdinal("cookedMsgSendPeriod")),
            CookersPeriod = (int)record.GetDouble(record.GetOrdinal("cookersPeriod"))
        }).Single();

        return ds;
    }

    public int SetProfile(ProfileModel profile, ProfileType profileType)
    {
        // Newtonsoft serializes the whole model, including RolePermissions, into the config
        // parameter.
        var json = JsonConvert.SerializeObject(profile);

        var cmd = _database.StoredProcedures["conf_SetProfileV2"];

        cmd.Parameters.Add("profileTypeId", (long)profileType);
        cmd.Parameters.Add("config", json);
        // The output parameter fills pid only after ExecuteNonQuery, so pid.Value must not be read
        // before that call.
        cmd.Parameters.Add("profileId", out Ref<int> pid, SqlDbType.Int);

        cmd.ExecuteNonQuery();

        try
        {
            // The change is queued only after the save returns, using the id the procedure wrote
            // back.
            _commClient.QueueProfileChange(false, pid.Value);

            if (profile.RolePermissions != null && profile.RolePermissions.Any())
            {
                // ResourceType stays Unknown for any ProfileType not listed below, and the second
                // switch then skips the permission update.
                var profileType1 = ResourceType.Unknown;

                // The mapping uses profile.ProfileType, the model's own value, while the save used
                // the profileType argument.
                switch (profile.ProfileType)
                {
                    case ProfileType.Apps: profileType1 = ResourceType.AppSpecificProfile; break;
                    case ProfileType.DeviceActivity: profileType1 = ResourceType.DeviceActivityProfile; break;
                    case ProfileType.DevicesAndLocations: profileType1 = ResourceType.DeviceConditionProfile; break;
                    case ProfileType.DeviceHealth: profileType1 = ResourceType.DeviceHealthProfile; break;
                    case ProfileType.DeviceSettings: profileType1 = ResourceType.DeviceSettingsProfile; break;
                }

                switch (profileType1)
                {
                    case ResourceType.DeviceConditionProfile:
                    case ResourceType.DeviceHealthProfile:
                    case ResourceType.AppSpecificProfile:
                    case ResourceType.DeviceActivityProfile:
                    case ResourceType.DeviceSettingsProfile:
                        // GetAwaiter().GetResult() blocks until the update finishes and rethrows
                        // its exception directly rather than wrapped in an AggregateException.
                        _roleService.UpdateResourcesRolePermissions(pid.Value, profileType1, profile.RolePermissions.Select(r => r.ToEntity())).GetAwaiter().GetResult();
                        break;
                }
            }
        }
        catch (Exception)
        {
            throw;
        }

        // This is reached only when queuing and the permission step complete; an exception there
        // reaches the caller after conf_SetProfileV2 has already run.
        return pid.Value;
    }

    public int DeleteProfileById(int id, ProfileType profileTypeId)
    {
        _batchImportDataProvider.GetBatchStartHours();

        var cmd = _database.StoredProcedures["conf_DeleteProfileV2"];
        cmd.Parameters.Add("profileId", id);
        cmd.Parameters.Add("profileTypeId", profileTypeId, SqlDbType.Int);
        // The affected row count is mapped to 0 or 1: 0 gives 0, 3 gives 1, and -1 also gives 1
        // because of the Abs.
        return Math.Sign(Math.Abs(cmd.ExecuteNonQuery()));
    }

    public string GetMcInstanceList()
    {
        var cmd = _database.StoredProcedures["conf_GetMcInstanceList"];

        var Mcs = cmd.ExecuteScalar<string>();
        // Only the bare <A> tags are stripped, so the JSON brackets stay and no entities are
        // decoded.
        return !string.IsNullOrWhiteSpace(Mcs)
            ? Mcs.Replace("<A>", "", StringComparison.InvariantCulture).Replace("</A>", "", StringComparison.InvariantCulture)
            : "[]";
    }

    public string GetGroupsByProfileId(int id, Guid userId)
    {
        var cmd = _database.StoredProcedures["conf_GetDashboardGroups"];
        cmd.Parameters.Add("profileId", id);
        cmd.Parameters.Add("userId", userId);

        var xmldoc = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(xmldoc))
        {
            return "[]";
        }

        return RemoveXmlTags(xmldoc);
    }

    public string GetVpnServerList(int id)
    {
        var cmd = _database.StoredProcedures["xds_GetVpnServers"];
        cmd.Parameters.Add("mcId", id);

        var vpnServers = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(vpnServers))
        {
            return "[]";
        }

        return RemoveXmlTags(vpnServers);
    }

    /// <summary>
    /// Returns true when both arrays have the same length and every entry of userPermission occurs
    /// in permissionsArray. Order is ignored, so [1,2] and [2,1] match.
    /// </summary>
    static bool IsPermissionListEqual(int[] permissionsArray, int[] userPermission)
    {
        var result = true;

        if (permissionsArray.Length == userPermission.Length)
            result = !userPermission.Any(x => !permissionsArray.Contains(x));
        else
            result = false;

        return result;
    }

    static bool IsValidUnit(string unit)
    {
        // The match is case-sensitive, so "gb" or "Days" is rejected.
        return new[] { "MB", "GB", "days", "times" }.Contains(unit);
    }

    /// <summary>
    /// The range is inclusive at both ends, so for a 1 to 100 range both 1 and 100 pass.
    /// </summary>
    static bool IsValueBetween(int input, int lowerLimit, int upperLimit)
    {
        return input >= lowerLimit && input <= upperLimit;
    }
    /// <summary>
    /// A blank name fails outright, a null Watchlist passes, and disabled items are not checked.
    /// </summary>
    static bool IsValidAnalysisConfiguration(AnalysisProfileModel analysisProfileModel)
    {
        if (string.IsNullOrWhiteSpace(analysisProfileModel.ProfileName))
        {
            return false;
        }

        if (analysisProfileModel.Watchlist != null)
        {
            foreach (var item in analysisProfileModel.Watchlist)
            {
                if (item.IsEnabled)
                {
                    // Percent values must lie in 1 to 100, other known units in 1 to 9999, and any
                    // other unit fails. For example, "%" with 150 fails, "GB" with 500 passes, and
                    // "KB" fails whatever the value. Enabled items must carry a Value, since
                    // Value.Value throws on null.
                    bool isFieldValid = item.Unit == "%"
                        ? IsValueBetween(item.Value.Value, 1, 100)
                        : IsValidUnit(item.Unit) ? IsValueBetween(item.Value.Value, 1, 9999) : false;

                    if (!isFieldValid)
                        return false;
                }
            }
        }

        return true;
    }

    public async Task<string> GetCustomAttributes(int connectionId)
    {
        var mcClient = await _mcClientProvider.GetMcPublicServiceClient(connectionId);
        // The client and token are looked up one after the other, and the token lookup uses the
        // current request's claims identity, which may be null.
        var mcToken = await _sessionService.GetMobicontrolAccessTokenByConnectionId(PrincipalIdentity(), connectionId);

        // A missing client or an empty token yields an empty JSON array instead of an error.
        if (string.IsNullOrEmpty(mcToken) || mcClient == null)
        {
            return "[]";
        }

        // The token must be applied to the connection before GetCustomAttributes is called.
        mcClient.Connection.ApplyToken(mcToken);
        return await mcClient.GetCustomAttributes();
    }

    private ClaimsIdentity? PrincipalIdentity()
    {
        return _httpContextAccessor.HttpContext?.User?.Identity as ClaimsIdentity;
    }
    
    static string RemoveXmlTags(string input)
    {
        // Removes the <A> and </A> wrappers and decodes five entities. &amp; is decoded last, so
        // "&amp;gt;" becomes the literal "&gt;" rather than ">".
        return input
            .Replace("<A>", string.Empty)
            .Replace("</A>", string.Empty)
            .Replace("&gt;", ">", StringComparison.InvariantCulture)
            .Replace("&lt;", "<", StringComparison.InvariantCulture)
            .Replace("&le;", "<=", StringComparison.InvariantCulture)
            .Replace("&ge;", ">=", StringComparison.InvariantCulture)
            .Replace("&amp;", "&", StringComparison.InvariantCulture);
    }
}
