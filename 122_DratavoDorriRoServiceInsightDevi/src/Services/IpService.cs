/*
 * Reads and writes two configuration sets, IPv4 private-address mappings and VPN port mappings,
 * through stored procedures that return JSON as a single scalar string. Each setter passes the
 * request body unchanged as the config parameter and returns whatever the procedure sends back.
 * Every method maps a null or blank result to "[]" and otherwise strips <A> wrapper tags and
 * decodes a fixed set of entities before returning.
 */
using System;
using Dratavo.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services
{
    public class IpService
    {
        private readonly IDatabase _database;

        public IpService(IDatabase database)
        {
            _database = database;
        }

        public string GetMappings()
        {
            var command = _database.StoredProcedures["xds_GetIP4PrivateMap"];
            var mappings = command.ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(mappings))
            {
                return "[]";
            }

            return ReplaceElementsInResult(mappings);
        }

        /// <summary>
        /// The body goes to the procedure as-is, with no parsing or validation here.
        /// </summary>
        public string UpdateMappings(string body)
        {
            var command = _database.StoredProcedures["xds_SetIP4PrivateMap"];
            command.Parameters.Add("config", body);
            var config = command.ExecuteScalar<string>();

            // A blank reply after an update is returned as "[]", the same as a read with no data.
            if (string.IsNullOrWhiteSpace(config))
            {
                return "[]";
            }

            return ReplaceElementsInResult(config);
        }

        public string GetPorts()
        {
            var command = _database.StoredProcedures["xds_GetVpnPortMapping"];
            var framework = command.ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(framework))
            {
                return "[]";
            }

            return ReplaceElementsInResult(framework);
        }

        /// <summary>
        /// Works the same way as UpdateMappings, but for the VPN port mapping procedure.
        /// </summary>
        public string UpdatePorts(string body)
        {
            var command = _database.StoredProcedures["xds_SetVpnPortMapping"];
            command.Parameters.Add("config", body);
            var config = command.ExecuteScalar<string>();

            if (string.IsNullOrWhiteSpace(config))
            {
                return "[]";
            }

            return ReplaceElementsInResult(config);
        }

        /// <summary>
        /// Unlike GeneralService, this also decodes &amp;quot; and &amp;apos;. Because &amp;amp; is
        /// decoded last, "&amp;amp;lt;" ends up as "&amp;lt;".
        /// </summary>
        private static string ReplaceElementsInResult(string result)
        {
            return result.Replace("<A>", "").Replace("</A>", "")
                .Replace("&gt;", ">")
                .Replace("&lt;", "<")
                .Replace("&quot;", "\"")
                .Replace("&apos;", "'")
                .Replace("&amp;", "&");
        }
    }
}
