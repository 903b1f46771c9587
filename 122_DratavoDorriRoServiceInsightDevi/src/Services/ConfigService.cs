/*
 * Reads and writes user configuration, GDPR search results and device and part lists through
 * stored procedures. Most getters pass on the procedure's string scalar after removing the "<A>"
 * wrapper tags, with "[]" when the result is blank. The full user config also turns XML entities
 * back into characters. The default page config falls back once to the default page.
 */
using System.Data;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

public class ConfigService : IConfigService
{
    private readonly Dratavo.Data.SqlClient.IDatabase _database;

    public ConfigService(Dratavo.Data.SqlClient.IDatabase database)
    {
        _database = database;
    }

    public string GetConfig(Guid userId)
    {
        var cmd = _database.StoredProcedures["xds_GetFullConfig"];
        // The user id is sent explicitly typed as uniqueidentifier.
        cmd.Parameters.Add("userId", userId, SqlDbType.UniqueIdentifier);
        var res = cmd.ExecuteScalar<string>();
        return StripFormattingHintTags(res);
    }

    private string StripFormattingHintTags(string input)
    {
        // Removes the "<A>" wrapper and then turns XML entities back into characters; "&amp;" goes
        // last so "&amp;lt;" ends as "&lt;" and not "<". A null result throws here.
        return input.Replace("<A>", string.Empty, StringComparison.Ordinal)
                    .Replace("</A>", string.Empty, StringComparison.Ordinal)
                    .Replace("&gt;", ">", StringComparison.Ordinal)
                    .Replace("&lt;", "<", StringComparison.Ordinal)
                    .Replace("&quot;", "\"", StringComparison.Ordinal)
                    .Replace("&apos;", "'", StringComparison.Ordinal)
                    .Replace("&amp;", "&", StringComparison.Ordinal);
    }

    public string GetDefaultHomePageConfig(string userId, string pageId)
    {
        var cmd = _database.StoredProcedures["xds_GetDefaultPageConfig"];
        cmd.Parameters.Add("userId", userId);
        cmd.Parameters.Add("pageId", pageId);
        var res = cmd.ExecuteScalar<string>();
        // A blank result for a named page retries once with a null page id. The retry cannot
        // recurse, because its page id is null, and if it is blank too its result is returned as
        // is, null included.
        if (string.IsNullOrWhiteSpace(res) && pageId is not null)
        {
            // get default config if not available for custom page
            return GetDefaultHomePageConfig(userId, null);
        }
        // The null-conditional skips the whole Replace chain, so a null result stays null.
        res = res?.Replace("<A>[", "").Replace("]</A>", "");
        return res;
    }

    public string GetGDPRSearchResult(string userId, string searchString)
    {
        var cmd = _database.StoredProcedures["gdpr_Search"];
        cmd.Parameters.Add("str", searchString);
        var res = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(res))
            return "[]";
        return res.Replace("<A>", "").Replace("</A>", "");
    }

    public string GetGDPRLdUserInfo(string userId, string searchString)
    {
        var cmd = _database.StoredProcedures["gdpr_SearchLdUser"];
        cmd.Parameters.Add("str", searchString);
        var res = cmd.ExecuteScalar<string>();
        if (string.IsNullOrWhiteSpace(res))
            return "[]";
        return res.Replace("<A>", "").Replace("</A>", "");
    }

    public void SetDeviceName(string userId, string devId)
    {
        var cmd = _database.StoredProcedures["gdpr_UpdateOILV"];
        cmd.Parameters.Add("mcDeviceId", devId);
        cmd.ExecuteNonQuery();
    }

    public void SetLdUserName(string userId, int ldUserId)
    {
        var cmd = _database.StoredProcedures["gdpr_UpdateLdUser"];
        cmd.Parameters.Add("ldUserId", ldUserId);
        cmd.ExecuteNonQuery();
    }

    public string GetDeviceModels()
    {
        Dratavo.Data.SqlClient.ICommand cmd = _database.StoredProcedures["conf_GetDeviceModels"];
        // Returned as the raw scalar, with no tag stripping and no empty fallback.
        return cmd.ExecuteScalar<string>();
    }

    public string GetPartNumbers()
    {
        Dratavo.Data.SqlClient.ICommand cmd = _database.StoredProcedures["xds_SearchBatteryParts"];
        return cmd.ExecuteScalar<string>();
    }
}
