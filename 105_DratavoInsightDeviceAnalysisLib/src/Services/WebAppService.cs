/*
 * Reads and saves web-app categories and the web-app list as JSON strings through stored
 * procedures. Getters return "[]" for an empty result and otherwise decode the text. Setters
 * return "Success", or an error message, instead of throwing.
 */
using Dratavo.Data.SqlClient;
using Dratavo.ValraNix.Service.Contracts.Client.Logging;

namespace Dratavo.Insight.DeviceAnalysis.Lib.Services
{
    public class WebAppService
    {
        private readonly IDatabase _database;

        public WebAppService(IDatabase database)
        {
            _database = database;
        }

        public string GetCategories()
        {
            var data = _database.StoredProcedures["conf_GetWebAppCategories"].ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(data))
            {
                return "[]";
            }

            return CleanAngleBrackets(data);
        }

        /// <summary>
        /// An app with no info gives "[]", the same fallback as the list getters.
        /// </summary>
        public string GetWebAppInfo(int webAppId)
        {
            var command = _database.StoredProcedures["was_GetWebAppInfo"];
            command.Parameters.Add("webAppId", webAppId);
            var data = command.ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(data))
            {
                return "[]";
            }
            return CleanAngleBrackets(data);
        }

        /// <summary>
        /// A SqlException comes back as its decoded message and any other exception as a prefixed
        /// message. Callers must compare the result against "Success" to detect a failure.
        /// </summary>
        public string SetCategories(string categories)
        {
            try
            {
                var command = _database.StoredProcedures["conf_SetWebAppCategories"];
                command.Parameters.Add("categories", categories);
                command.ExecuteNonQuery();
                return "Success";
            }
            catch (Microsoft.Data.SqlClient.SqlException ex)
            {
                return CleanAngleBrackets(ex.Message);
            }
            catch (Exception ex)
            {
                return "An unknown error occurred: " + ex.Message;
            }
        }

        public string GetWebAppList()
        {
            var data = _database.StoredProcedures["conf_GetWebAppList"].ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(data))
            {
                return "[]";
            }

            return CleanAngleBrackets(data);
        }

        /// <summary>
        /// Uses the same success and error reporting as SetCategories.
        /// </summary>
        public string SetWebAppList(string webAppList)
        {
            try
            {
                var command = _database.StoredProcedures["conf_SetWebAppList"];
                command.Parameters.Add("webAppList", webAppList);
                command.ExecuteNonQuery();
                return "Success";
            }
            catch(Microsoft.Data.SqlClient.SqlException ex)
            {
                return CleanAngleBrackets(ex.Message);
            }
            catch (Exception ex)
            {
                return "An unknown error occurred: " + ex.Message;
            }
        }
        /// <summary>
        /// Unlike the copies in the other services, this decodes &amp;quot; and &amp;apos; but not
        /// &amp;le; or &amp;ge;, and it decodes &amp;amp; last.
        /// </summary>
        private static string CleanAngleBrackets(string data)
        {
            return data.Replace("<A>", "")
                       .Replace("</A>", "")
                       .Replace("&gt;", ">")
                       .Replace("&lt;", "<")
                       .Replace("&quot;", "\"")
                       .Replace("&apos;", "'")
                       .Replace("&amp;", "&");
        }
    }
}
