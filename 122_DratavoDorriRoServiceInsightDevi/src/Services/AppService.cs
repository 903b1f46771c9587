using System;
using Dratavo.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services
{
    /// <summary>
    /// Every read and update returns a JSON string; an empty or whitespace result from the
    /// procedure becomes "[]".
    /// </summary>
    public class AppService
    {
        private readonly IDatabase _database;

        public AppService(IDatabase database)
        {
            _database = database;
        }

        public string GetCategories()
        {
            // ExecuteScalar reads only the first column of the first row, so the procedure must
            // return the whole JSON in that one value.
            var categoriesJson = _database.StoredProcedures["app_GetAppCategoriesJson"].ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(categoriesJson))
            {
                return "[]";
            }

            //temp work arround to encode and decode xml into string
            return cleanPQXmlAppData(categoriesJson);
        }

        public string GetAppInfo(string appId)
        {
            var cmd = _database.StoredProcedures["as_GetAppInfo"];
            cmd.Parameters.Add("appId", appId);

            var appInfo = cmd.ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(appInfo))
            {
                return "[]";
            }

            //temp work arround to encode and decode xml into string
            return cleanPQXmlAppData(appInfo);
        }

        public string UpdateCategories(string categories)
        {
            var cmd = _database.StoredProcedures["app_SetAppCategory"];
            cmd.Parameters.Add("config", categories);

            var categoriesJson = cmd.ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(categoriesJson))
            {
                return "[]";
            }

            //temp work arround to encode and decode xml into string
            return cleanPQXmlAppData(categoriesJson);
        }

        public string GetMappings()
        {
            var mappingsJson = _database.StoredProcedures["app_GetAppList"].ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(mappingsJson))
            {
                return "[]";
            }

            //temp work arround to encode and decode xml into string
            return cleanPQXmlAppData(mappingsJson);
        }

        /// <summary>
        /// The result of the update procedure is ignored, and the returned data comes from a fresh
        /// GetMappings call.
        /// </summary>
        public string UpdateMappings(string body)
        {
            var cmd = _database.StoredProcedures["app_SetWhiltelist"];
            cmd.Parameters.Add("wl", body);
            cmd.ExecuteScalar<string>();

            var mappingsJson = GetMappings();

            // GetMappings already maps blank results to "[]" and unwraps the text, so this check
            // acts on output that has already been processed and the text is returned as is.
            if (string.IsNullOrWhiteSpace(mappingsJson))
            {
                return "[]";
            }

            return mappingsJson;
        }
        
        public string ResetMappings()
        {
            var mappingsJson = _database.StoredProcedures["conf_GetDefaultAppMappings"].ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(mappingsJson))
            {
                return "[]";
            }

            //temp work arround to encode and decode xml into string
            return cleanPQXmlAppData(mappingsJson);
        }

        /// <summary>
        /// Strips &lt;A&gt; wrappers and decodes the five XML entities. Example: "&lt;A&gt;a
        /// &amp;amp;lt; b&lt;/A&gt;" becomes "a &amp;lt; b", because &amp;amp;
        /// is decoded last.
        /// </summary>
        private static string cleanPQXmlAppData(string json)
        {
            return json
                   .Replace("<A>", "")
                   .Replace("</A>", "")
                   .Replace("&gt;", ">")
                   .Replace("&lt;", "<")
                   .Replace("&quot;", "\"")
                   .Replace("&apos;", "'")
                   .Replace("&amp;", "&");
        }
    }
}
