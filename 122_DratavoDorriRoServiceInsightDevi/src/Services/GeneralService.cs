using System;
using System.Collections.Generic;
using System.Data;
using System.Text.Json;
using Dratavo.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services
{
    /// <summary>
    /// Services holder for all general functions.
    /// </summary>
    public class GeneralService
    {
        private readonly IDatabase _database;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralService"/> class.
        /// </summary>
        /// <param name="database">Database resource.</param>
        public GeneralService(IDatabase database)
        {
            _database = database;
        }

        /// <summary>
        /// Gets all Custom Attributes for a device. Found under Terminal Details.
        /// </summary>
        /// <param name="mcInstanceId">MobiControl instance id.</param>
        /// <returns>All Custom Attributes for a device.</returns>
        public string GetCustomAttributes(int mcInstanceId)
        {
            // Returns "[]" rather than null when the procedure yields nothing, so callers always
            // receive a JSON array string.
            var command = _database.StoredProcedures["conf_getCustomAttributes"];
            command.Parameters.Add("mcInstanceId", mcInstanceId);
            string attributes = command.ExecuteScalar<string>();

            if (string.IsNullOrEmpty(attributes))
            {
                return "[]";
            }

            // The attribute JSON comes back with <A> wrappers and entity-escaped characters, so it
            // is cleaned before being returned.
            return ReplaceElementsInJson(attributes);
        }

        /// <summary>
        /// Gets all Custom Attribute fields.
        /// </summary>
        /// <param name="mcInstanceId">MobiControl instance id.</param>
        /// <returns>All Custom Attribute fields.</returns>
        public string GetCustomAttributeFields(int mcInstanceId)
        {
            var command = _database.StoredProcedures["conf_GetCustomAttributeFields"];
            command.Parameters.Add("mcInstanceId", mcInstanceId);
            string attributes = command.ExecuteScalar<string>();

            if (string.IsNullOrEmpty(attributes))
            {
                return "[]";
            }

            // Unlike the other group and attribute readers, field JSON is returned exactly as
            // stored, with no <A> or entity replacement.
            return attributes;
        }

        /// <summary>
        /// Gets all distinct values for a custom attribute.
        /// When <paramref name="query"/> is null or whitespace, returns the unfiltered
        /// list of values.
        /// When <paramref name="query"/> is populated, runs a fuzzy match against the
        /// distinct value set in-memory and returns the results ranked by similarity.
        /// </summary>
        /// <param name="mcInstanceId">MobiControl instance id.</param>
        /// <param name="attrName">The custom attribute name.</param>
        /// <param name="query">Optional fuzzy match text. Empty or whitespace means no filter.</param>
        /// <param name="take">Maximum number of values returned to the caller.</param>
        /// <returns>JSON array of distinct values. Empty array is returned for invalid input.</returns>
        public string GetCustomAttributeValues(int mcInstanceId, string attrName, string query, int take)
        {
            // A blank attribute name short-circuits before any database call and yields an empty
            // array.
            if (string.IsNullOrWhiteSpace(attrName))
            {
                return "[]";
            }

            // Whitespace-only queries become null, so the procedure receives a null filter and the
            // call is treated as unfiltered.
            var trimmedQuery = string.IsNullOrWhiteSpace(query) ? null : query.Trim();
            bool hasQuery = trimmedQuery != null;
            // The result and candidate limits depend on whether a query is present; with a query,
            // the procedure is asked for a candidate pool that is then narrowed in memory to
            // resultTake.
            int resultTake = CustomAttributeValueFuzzySearch.GetResultTake(take, hasQuery);
            int candidateTake = CustomAttributeValueFuzzySearch.GetCandidateTake(resultTake, hasQuery);

            var command = _database.StoredProcedures["conf_GetCustomAttributeValues"];
            command.Parameters.Add("mcInstanceId", mcInstanceId);
            command.Parameters.Add("attrName", attrName);
            command.Parameters.Add("query", trimmedQuery);
            command.Parameters.Add("candidateTake", candidateTake);

            string attributes = command.ExecuteScalar<string>();
            string candidateJson = string.IsNullOrEmpty(attributes) ? "[]" : attributes;

            // Without a query the procedure output is already the final list, so it skips
            // deserialization and ranking.
            if (!hasQuery)
            {
                return candidateJson;
            }

            List<CustomAttributeValueCandidate> candidates;
            try
            {
                candidates = JsonSerializer.Deserialize<List<CustomAttributeValueCandidate>>(candidateJson)
                    ?? new List<CustomAttributeValueCandidate>();
            }
            catch (JsonException)
            {
                return candidateJson;
            }

            // Ranking and trimming to resultTake happen here in memory, not in the procedure.
            var ranked = CustomAttributeValueFuzzySearch.Rank(candidates, trimmedQuery, resultTake);
            return JsonSerializer.Serialize(ranked);
        }

        /// <summary>
        /// Gets root groups based on parameter.
        /// </summary>
        /// <param name="id">MobiControl instance id.</param>
        /// <param name="userId">User_Id.</param>
        /// <param name="parentId">Parent Id. Empty returns all root groups.</param>
        /// <returns>List of groups</returns>
        public string GetRootGroups(int id, Guid userId, string parentId)
        {
            var command = _database.StoredProcedures["conf_GetConfigGroups"];
            command.Parameters.Add("mcInstanceId", id);
            command.Parameters.Add("userId", userId);

            // Any parentId that is not a valid Guid, including null or empty, is sent as a null
            // UniqueIdentifier; per the parentId description, empty returns all root groups.
            Guid? _guid = Guid.TryParse(parentId, out Guid _parentId) ? _parentId : null;

            command.Parameters.Add("parentList", _guid, SqlDbType.UniqueIdentifier);

            var groups = command.ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(groups))
            {
                return "[]";
            }

            return ReplaceElementsInJson(groups);
        }

        /// <summary>
        /// Traverses the ancestry of a group id.
        /// </summary>
        /// <param name="groupList">Group id search string.</param>
        /// <param name="userId">User id.</param>
        /// <returns>List of groups.</returns>
        public string GetParentList(string groupList, Guid userId)
        {
            var command = _database.StoredProcedures["conf_GetConfigGroupAscendants"];
            command.Parameters.Add("groupList", groupList);
            command.Parameters.Add("userId", userId);

            var grouplist = command.ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(grouplist))
            {
                return "[]";
            }

            return ReplaceElementsInJson(grouplist);
        }

        /// <summary>
        /// Search for Groups.
        /// </summary>
        /// <param name="id">MobiControl instance id.</param>
        /// <param name="searchText">Search text.</param>
        /// <param name="userId">User id.</param>
        /// <returns>List of groups.</returns>
        public string GetGroupsSearch(int id, string searchText, Guid userId)
        {
            var command = _database.StoredProcedures["conf_GetConfigGroupSearch"];

            // The parameter names here carry trailing spaces, unlike the other methods; they are
            // passed to the command exactly as written.
            command.Parameters.Add("expression ", searchText);
            command.Parameters.Add("mcInstanceId  ", id);
            command.Parameters.Add("userId ", userId);

            var groups = command.ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(groups))
            {
                return "[]";
            }

            return ReplaceElementsInJson(groups);
        }

        /// <summary>
        /// Resolves MobiControl group ids to group names.
        /// </summary>
        /// <param name="groupIds">Comma-separated group ids.</param>
        /// <returns>Group names.</returns>
        public string[] GetGroupNamesByIds(string groupIds)
        {
            var command = _database.StoredProcedures["conf_GetConfigGroupNamesByIds"];
            command.Parameters.Add("groupIds", groupIds);

            var result = command.ExecuteScalar<string>();
            if (string.IsNullOrWhiteSpace(result))
            {
                return Array.Empty<string>();
            }

            // Empty segments are dropped, so ",a,,b," yields two names; surrounding whitespace is
            // not trimmed.
            return result.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Removes &lt;A&gt; wrappers and decodes a few entities. &amp;amp; is replaced last, so
        /// "&amp;amp;gt;" becomes "&amp;gt;" rather than "&gt;". &amp;le; and &amp;ge; become
        /// two-character operators.
        /// </summary>
        private static string ReplaceElementsInJson(string json)
        {
            return json.Replace("<A>", string.Empty)
                .Replace("</A>", string.Empty)
                .Replace("&gt;", ">", StringComparison.InvariantCulture)
                .Replace("&lt;", "<", StringComparison.InvariantCulture)
                .Replace("&le;", "<=", StringComparison.InvariantCulture)
                .Replace("&ge;", ">=", StringComparison.InvariantCulture)
                .Replace("&amp;", "&", StringComparison.InvariantCulture);
        }
    }
}
