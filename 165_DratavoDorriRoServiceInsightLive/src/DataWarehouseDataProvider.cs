/*
 * Reads one integer setting from SQL Server by running a stored procedure over a new connection
 * that is opened and disposed on each call. GetDefaultSaveSessionWindow passes a callback to
 * ExecuteReader, which hands it a command on that open connection, and the callback stores the
 * result in a captured local that is returned afterwards.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;


namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds;

internal class DataWarehouseDataProvider : IDataWarehouseDataProvider
{
    private readonly string connectionString;

    public DataWarehouseDataProvider(string connectionString)
    {
        this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
    }

    public async Task<int> GetDefaultSaveSessionWindow()
    {
        var windowSize = 0;

        await ExecuteReader(async command =>
        {
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = "conf_GetSaveSessionDefaultWindow";

            var result = await command.ExecuteScalarAsync();
            // ExecuteScalarAsync gives null when no row comes back and DBNull for a SQL NULL, and
            // both leave the window at 0.
            if (result != null && result != DBNull.Value)
            {
                windowSize = Convert.ToInt32(result, CultureInfo.InvariantCulture);
            }
        });

        return windowSize;
    }

    private async Task ExecuteReader(Func<SqlCommand, Task> query)
    {
        await using var connection = new SqlConnection(connectionString);
        await connection.OpenAsync();

        await using var command = connection.CreateCommand();

        await query(command);
    }
}
