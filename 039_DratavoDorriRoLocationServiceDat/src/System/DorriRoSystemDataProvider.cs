/*
 * Reads one named global configuration value through the im_GetGlobalConfig stored procedure,
 * passing the decrypt flag as its Encrypt parameter.
 */
using System.Data;
using Dratavo.Data.SqlClient;

namespace Dratavo.DorriRo.LocationService.Database.Access.System;

public class DorriRoSystemDataProvider : IXSightSystemDataProvider
{
    private readonly IDatabase _database;

    public DorriRoSystemDataProvider(IDatabase database)
    {
        _database = database;
    }

    public string GetSystemSetting(string name, bool decrypt)
    {
        var command = _database.StoredProcedures["[im_GetGlobalConfig]"];
        command.Parameters.Add("Name", name);
        command.Parameters.Add("Encrypt", decrypt);

        return command.ExecuteReader(ReadSetting);
    }

    private static string ReadSetting(IDataReader reader)
    {
        // Only the first row is read, taking its StrValue column by name; with no rows the result
        // is null.
        return reader.Read() ? reader.GetString(reader.GetOrdinal("StrValue")) : null;
    }
}
