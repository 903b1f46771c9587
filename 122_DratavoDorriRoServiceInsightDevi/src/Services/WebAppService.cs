/*
 * Reads and saves web app categories and the web app list through stored procedures that exchange
 * JSON strings. Readers return "[]" for a null or blank result and otherwise pass it through
 * FormatForFrontend; writers return "Success" or an error message instead of throwing.
 */
using Newtonsoft.Json;
using Dratavo.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;

public class WebAppService
{
    private readonly IDatabase _database;

    public WebAppService(IDatabase database)
    {
        _database = database;
    }

    public string GetCategories()
    {
        var cmd = _database.StoredProcedures["conf_GetWebAppCategories"];

        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return FormatForFrontend(result);
    }

    public string GetWebAppInfo(int webAppId)
    {
        var cmd = _database.StoredProcedures["was_GetWebAppInfo"];
        cmd.Parameters.Add("webAppId", webAppId);
        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return FormatForFrontend(result);
    }

    /// <summary>
    /// A SqlException message is passed through FormatForFrontend so encoded characters in it read
    /// plainly; any other exception is returned as text prefixed with "An unknown error occurred:
    /// ".
    /// </summary>
    public string SetCategories(string categories)
    {
        try
        {
        var cmd = _database.StoredProcedures["conf_SetWebAppCategories"];
        cmd.Parameters.Add("categories", categories);

        cmd.ExecuteNonQuery();
            
        return "Success";
        }
        catch (Microsoft.Data.SqlClient.SqlException sqlEx)
        {
            return FormatForFrontend(sqlEx.Message);
        }
        catch (Exception e)
        {
            return "An unknown error occurred: " + e.Message;
        }
    }
    public string GetWebAppList()
    {
        var cmd = _database.StoredProcedures["conf_GetWebAppList"];

        var result = cmd.ExecuteScalar<string>();

        if (string.IsNullOrWhiteSpace(result))
        {
            return "[]";
        }

        return FormatForFrontend(result);
    }

    /// <summary>
    /// Follows the same pattern as SetCategories: the list string goes to conf_SetWebAppList
    /// unchanged, and failures come back as message text rather than exceptions.
    /// </summary>
    public string SetWebAppList(string webAppList)
    {
        try
        {
            var cmd = _database.StoredProcedures["conf_SetWebAppList"];
            cmd.Parameters.Add("webAppList", webAppList);

            cmd.ExecuteNonQuery();

            return "Success";
        }
        catch (Microsoft.Data.SqlClient.SqlException sqlEx)
        {
            return FormatForFrontend(sqlEx.Message);
        }
        catch (Exception e)
        {
            return "An unknown error occurred: " + e.Message;
        }
    }

    /// <summary>
    /// "&amp;amp;" is decoded last here, so "&amp;amp;gt;" becomes "&amp;gt;" and is decoded only
    /// once.
    /// </summary>
    private static string FormatForFrontend(string str)
    {
        // Unlike the watchlist cleanup, this also decodes &quot; and &apos;, and every Replace
        // here uses the default ordinal comparison.
        return str.Replace("<A>", "")
                        .Replace("</A>", "")
                        .Replace("&gt;", ">")
                        .Replace("&lt;", "<")
                        .Replace("&quot;", "\"")
                        .Replace("&apos;", "'")
                        .Replace("&amp;", "&");
    }
}
