/*
 * Health check that returns Ok only when the SchemaVersions table exists and holds at least one
 * row.
 */
using Dratavo.Data.SqlClient;


namespace Dratavo.DorriRo.LocationService.Database.Access.HealthChecking;

internal sealed class LocationDatabaseHealthChecker(IDatabase database) : DatabaseHealthChecker(database)
{
    public override string Name => "Database.LocationService";

    public override string SqlToTest => "select 1 from [dbo].[SchemaVersions]";
}
