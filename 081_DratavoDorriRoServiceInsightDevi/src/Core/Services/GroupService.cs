/*
 * Looks up a profile's groups by running xds_GetProfileGroups with the profile id and reading a
 * scalar string. Every "<A>" and "</A>" tag is removed from the result, while null, empty or
 * whitespace results come back unchanged.
 */
using Dratavo.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Services
{
    public class GroupService : IGroupsService
    {
        private readonly IDatabase _database;
        public GroupService(IDatabase database)
        {
            _database = database;
        }

        public string GetByProfileId(int profileId)
        {
            var cmd = _database.StoredProcedures["xds_GetProfileGroups"];
            cmd.Parameters.Add("profileId", profileId);
            var groupIds = cmd.ExecuteScalar<string>();
            if (!string.IsNullOrWhiteSpace(groupIds))
            {
                groupIds = groupIds.Replace("<A>", "").Replace("</A>", "");
            }
            return groupIds;
        }
    }
}
