/*
 * Exposes configuration, GDPR search and device-model lookups backed by stored procedures. Most
 * results are JSON strings returned after stripping <A> wrapper tags, with defaults or fallbacks
 * where the result is blank. CookConfigModel is a small JSON model for two period settings.
 */
using System;
using System.Data;
using System.Text.Json.Serialization;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Framework.Session.Contracts.Dto;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services;

public class ConfigService : IConfigService
{
    private readonly IDatabase _db;

    public ConfigService(IDatabase database)
    {
        _db = database;
    }

    public string GetConfig(Guid userId)
    {
        var command = _db.StoredProcedures["xds_GetFullConfig"];
        // The user id is passed with an explicit UniqueIdentifier type.
        command.Parameters.Add("userId", userId, SqlDbType.UniqueIdentifier);

        var result = command.ExecuteScalar<string>();

        return Clean(result);
    }

    private string Clean(string value)
    {
        // Uses ordinal comparisons and decodes &amp; last, so "&amp;gt;" ends as "&gt;" rather
        // than ">".
        return value.Replace("<A>", string.Empty, StringComparison.Ordinal)
            .Replace("</A>", string.Empty, StringComparison.Ordinal)
            .Replace("&gt;", ">", StringComparison.Ordinal)
            .Replace("&lt;", "<", StringComparison.Ordinal)
            .Replace("&quot;", "\"", StringComparison.Ordinal)
            .Replace("&apos;", "'", StringComparison.Ordinal)
            .Replace("&amp;", "&", StringComparison.Ordinal);
    }

    public string GetDefaultHomePageConfig(string userId, string pageId)
    {
        var command = _db.StoredProcedures["xds_GetDefaultPageConfig"];
        command.Parameters.Add("userId", userId);
        command.Parameters.Add("pageId", pageId);

        var result = command.ExecuteScalar<string>();

        // A blank result for a specific page retries once with a null pageId. That second call
        // cannot recurse again, and if it is also blank its result is returned as is, which may be
        // null or whitespace.
        if (string.IsNullOrWhiteSpace(result) && pageId != null)
        {
            return GetDefaultHomePageConfig(userId, null);
        }

        // Stripping "<A>[" and "]</A>" unwraps a one-element array, so "<A>[{...}]</A>" becomes
        // "{...}". The null-conditional keeps a null result null.
        result = result?.Replace("<A>[", "").Replace("]</A>", "");
        return result;
    }

    public string GetGDPRSearchResult(string userId, string searchString)
    {
        var command = _db.StoredProcedures["gdpr_Search"];
        command.Parameters.Add("str", searchString);

        var result = command.ExecuteScalar<string>();
        // Non-blank results lose only the <A> tags and no entities are decoded here. A blank
        // result becomes "[]".
        if (!string.IsNullOrWhiteSpace(result))
        {
            return result.Replace("<A>", "").Replace("</A>", "");
        }

        return "[]";
    }

    public string GetGDPRLdUserInfo(string userId, string searchString)
    {
        var command = _db.StoredProcedures["gdpr_SearchLdUser"];
        command.Parameters.Add("str", searchString);

        var result = command.ExecuteScalar<string>();
        if (!string.IsNullOrWhiteSpace(result))
        {
            return result.Replace("<A>", "").Replace("</A>", "");
        }

        return "[]";
    }

    public void SetDeviceName(string userId, string devId) 
    {
        var command = _db.StoredProcedures["gdpr_UpdateOILV"];
        command.Parameters.Add("mcDeviceId", devId);

        command.ExecuteNonQuery();
    }

    public void SetLdUserName(string userId, int ldUserId) 
    {
        var command = _db.StoredProcedures["gdpr_UpdateLdUser"];
        command.Parameters.Add("ldUserId", ldUserId);

        command.ExecuteNonQuery();
    }

    public string GetDeviceModels(string searchString, string manufacturer)
    {
        var command = _db.StoredProcedures["conf_GetDeviceModels"];
        command.Parameters.Add("str", searchString);
        command.Parameters.Add("manufacturer", manufacturer);

        // Returned exactly as the procedure gives it, with no tag stripping and no default for a
        // blank result.
        return command.ExecuteScalar<string>();
    }

    public string GetManufacturers(string searchString)
    {
        var command = _db.StoredProcedures["conf_GetManufacturers"];
        command.Parameters.Add("str", searchString);

        return command.ExecuteScalar<string>();
    }
} // End of ConfigService

/// <summary>
/// JsonPropertyName attributes map the camel-case JSON fields to these properties when
/// System.Text.Json serializes or deserializes them.
/// </summary>
public class CookConfigModel
{
    [JsonPropertyName("cookersPeriod")]
    public int CookersPeriod { get; set; }

    [JsonPropertyName("cookedMsgSendPeriod")]
    public int CookedMsgSendPeriod { get; set; }
}
