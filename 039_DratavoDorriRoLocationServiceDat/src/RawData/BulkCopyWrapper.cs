/*
 * Writes all rows of a DataTable into the database table named by the DataTable's TableName, using
 * a single SqlBulkCopy. Each call opens its own connection from the "LocationService" connection
 * string. Columns are matched by name to destination columns of the same name.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LocationService.Database.Access.RawData;

[ExcludeFromCodeCoverage(Justification = "This is just a wrapper around SqlBulkCopy which shouldn't be covered by Location Service unit tests")]
internal class BulkCopyWrapper : IBulkCopyWrapper
{
    /// <summary>
    /// KeepIdentity writes the identity values supplied in the rows instead of letting the server
    /// generate new ones, and KeepNulls stores null cells as null instead of applying column
    /// defaults.
    /// </summary>
    private const SqlBulkCopyOptions Options = SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.KeepNulls;
    private readonly ILogger<BulkCopyWrapper> _logger;
    private readonly string _connectionString;

    public BulkCopyWrapper(IConfiguration configuration, ILogger<BulkCopyWrapper> logger)
    {
        _connectionString = configuration.GetConnectionString("LocationService")!;
        _logger = logger;
    }

    public async Task WriteToServer(DataTable table, CancellationToken token)
    {
        using var bulkCopy = new SqlBulkCopy(_connectionString, Options) { DestinationTableName = table.TableName };
        // Because columns are mapped by name and not by position, the DataTable's column order
        // does not have to match the destination, but each column name has to exist in the
        // destination table.
        foreach (DataColumn column in table.Columns)
        {
            bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
        }

        _logger.LogDebug("Inserting {RawCount} rows into {TableName} table", table.Rows.Count, table.TableName);
        await bulkCopy.WriteToServerAsync(table, token);
    }
}
