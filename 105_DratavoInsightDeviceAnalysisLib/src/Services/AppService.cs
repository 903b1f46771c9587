/*
 * Runs app-related stored procedures that each return a single string. A null or blank result
 * becomes "[]"; any other result goes through Clean, which strips the <A> wrapper tags and decodes
 * XML entities.
 */
using System;
using System.Security.Principal;
using Dratavo.Data.SqlClient;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services;

public class AppService
{
    private readonly IDatabase _db;

    public AppService( IDatabase database)
    {
        _db = database;
    }

    public string GetCategories()
    {
        var command = _db.StoredProcedures["app_GetAppCategoriesJson"];
        var result = command.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return Clean(result);
    }

    public string GetAppInfo(string appId)
    {
        var command = _db.StoredProcedures["as_GetAppInfo"];
        command.Parameters.Add("appId", appId);
        var result = command.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return Clean(result);
    }

    /// <summary>
    /// The categories string is sent unchanged as the config parameter, and the procedure's
    /// returned string is cleaned the same way as the reads.
    /// </summary>
    public string UpdateCategories(string categories)
    {
        var command = _db.StoredProcedures["app_SetAppCategory"];
        command.Parameters.Add("config", categories);
        var result = command.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return Clean(result);
    }

    public string GetMappings()
    {
        var command = _db.StoredProcedures["app_GetAppList"];
        var result = command.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return Clean(result);
    }

    /// <summary>
    /// The setter's own return value is discarded. The method rereads the mappings through
    /// GetMappings, so callers get the stored list after the update, already cleaned.
    /// </summary>
    public string UpdateMappings(string body)
    {
        var command = _db.StoredProcedures["app_SetWhiltelist"];


        command.Parameters.Add("wl", body);

        var ignored = command.ExecuteScalar<string>();

        var result = GetMappings();
        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return result;

    }

    /// <summary>
    /// Returns the default mappings read from conf_GetDefaultAppMappings; nothing in this method
    /// writes them back.
    /// </summary>
    public string ResetMappings()
    {
        var command = _db.StoredProcedures["conf_GetDefaultAppMappings"];
        var result = command.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return Clean(result);
    }

    /// <summary>
    /// &amp;amp; is replaced last so an escaped entity decodes only one level: "&amp;amp;lt;"
    /// becomes "&amp;lt;", not "&lt;".
    /// </summary>
    private static string Clean(string value)
    {
        return value.Replace("<A>", "").Replace("</A>", "").Replace("&gt;", ">")
            .Replace("&lt;", "<")
            .Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
    }


}
