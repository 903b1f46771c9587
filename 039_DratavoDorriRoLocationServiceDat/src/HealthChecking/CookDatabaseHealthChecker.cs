/*
 * Health check whose query touches no table, so it only tests that the database answers.
 */
using Dratavo.Data.SqlClient;


namespace Dratavo.DorriRo.LocationService.Database.Access.HealthChecking;

internal sealed class CookDatabaseHealthChecker(IDatabase database) : DatabaseHealthChecker(database)
{
    public override string Name => "Database.Cook";

    public override string SqlToTest => "select 1";
}
