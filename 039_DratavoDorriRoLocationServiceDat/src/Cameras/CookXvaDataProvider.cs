/*
 * Runs the xcs_GetAll stored procedure and maps each returned row to a CookDatabaseXvaModel,
 * returning them all as a read-only collection.
 */
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;

namespace Dratavo.DorriRo.LocationService.Database.Access.Cameras;

public class CookXvaDataProvider : ICookXvaDataProvider
{
    private readonly IDatabase _database;

    public CookXvaDataProvider(IDatabase database)
    {
        _database = database;
    }

    public async Task<IReadOnlyCollection<CookDatabaseXvaModel>> GetAllXvasFromCookDatabase(CancellationToken token)
    {
        var storedProcCommand = _database.CreateStoredProcedureCommand("xcs_GetAll");
        // Each column is read with a direct cast, so a database null or a column of another type
        // throws instead of giving a default.
        var result = await storedProcCommand.ExecuteCollectionAsync(row => new CookDatabaseXvaModel
        {
            Id = (int)row["Id"],
            ComponentId = (Guid)row["ComponentId"],
            HostName = (string)row["HostName"],
            IsRunning = (bool)row["IsRunning"],
            AppVersion = (string)row["AppVersion"],
            Fqdn = (string)row["Fqdn"],
        }, token);
        // Copied into a list to match the read-only collection return type.
        return result.ToList();
    }
}
