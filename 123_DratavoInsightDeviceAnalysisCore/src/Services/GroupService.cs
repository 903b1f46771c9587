/*
 * Looks up a profile's groups by running a stored procedure on the injected database, taking its
 * single scalar string and stripping the <A> and </A> markers before returning it.
 */
using Dratavo.Data.SqlClient;

namespace Dratavo.Insight.DeviceAnalysis.Core.Services
{
    public class GroupService : IGroupsService
    {
        private readonly IDatabase _cookDb;

        public GroupService(IDatabase database)
        {
            _cookDb = database;
        }

        /// <summary>
        /// Gets the group of the profile.
        /// </summary>
        public string GetByProfileId(int profileId)
        {
            var command = _cookDb.StoredProcedures["xds_GetProfileGroups"];
            command.Parameters.Add("profileId", profileId);
            var groups = command.ExecuteScalar<string>();
            if (!string.IsNullOrWhiteSpace(groups))
            {
                // This only runs for non-blank results, so null, empty or whitespace values come
                // back unchanged; for example "<A>x</A><A>y</A>" becomes "xy".
                groups = groups.Replace("<A>", "").Replace("</A>", "");
            }
            return groups;
        }
    }
}
