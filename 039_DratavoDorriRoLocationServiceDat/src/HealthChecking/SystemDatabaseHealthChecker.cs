/*
 * Health check that returns Ok only when the im_SettingsGlobal table exists and holds at least one
 * row.
 */
using Dratavo.Data.SqlClient;


namespace Dratavo.DorriRo.LocationService.Database.Access.HealthChecking;

internal class SystemDatabaseHealthChecker(IDatabase database) : DatabaseHealthChecker(database)
{
    public override string Name => "Database.System";

    public override string SqlToTest => "select 1 from [dbo].[im_SettingsGlobal]";
}
