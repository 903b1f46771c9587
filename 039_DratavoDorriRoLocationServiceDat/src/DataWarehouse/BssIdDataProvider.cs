/*
 * Reads access point BSSID and SSID pairs from a data warehouse through stored procedures on the
 * injected IDatabase. One method returns every row. The other sends the wanted BSSIDs as a
 * table-valued parameter and reads the result set lazily through column ordinals that are resolved
 * once. Binary BSSIDs are read in chunks. The database handle is the only state kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Data.SqlClient;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;

public class BssIdDataProvider : IBssIdDataProvider
{
    private readonly IDatabase _database;

    public BssIdDataProvider(IDatabase database)
    {
        _database = database;
    }

    public async Task<IReadOnlyCollection<WarehouseBssIdDataModel>> GetAllDataWarehouseBssIds(CancellationToken token)
    {
        var storedProcCommand = _database.CreateStoredProcedureCommand("ls_GetBssIdSsIdData");
        // Columns are read by name with direct casts, so a DBNull in either column makes the cast
        // throw InvalidCastException.
        var result = await storedProcCommand.ExecuteCollectionAsync(row => new WarehouseBssIdDataModel
                                                                             {
                                                                                 BSSID = (byte[])row["BSSID"],
                                                                                 SSID = (string)row["SSID"]
                                                                             }, token);

        return result.ToList();
    }

    public async Task<IReadOnlyCollection<WarehouseBssIdDataModel>> GetSpecificDataWarehouseBssIds(IReadOnlyCollection<byte[]> ids, CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(ids);
        // Each id becomes one row in a single-column table. Duplicates are sent as separate rows,
        // and an empty collection sends an empty table. The table is disposed when the method
        // returns.
        using var idsTable = new DataTable("Ids");
        idsTable.Columns.Add("BssId", typeof(byte[]));
        foreach (var id in ids)
        {
            idsTable.Rows.Add(id);
        }

        var command = _database.CreateStoredProcedureCommand("ls_GetSelectBssIdSsIdData");
        // Structured marks a table-valued parameter, so the column layout must match the table
        // type the procedure declares.
        command.Parameters.Add("ids", idsTable, SqlDbType.Structured);

        // The capacity is only a starting size; the procedure may return fewer or more rows than
        // ids were sent.
        var result = new List<WarehouseBssIdDataModel>(ids.Count);
        // ReadBssIds is lazy, so AddRange must enumerate it inside this callback while the reader
        // is still open.
        await command.ExecuteReaderAsync(reader =>
                                         {
                                             var readAccessPoints = ReadBssIds(reader);
                                             result.AddRange(readAccessPoints);
                                         },
                                         token);

        return result;
    }

    /// <summary>
    /// Ordinals are looked up on the first enumeration, then one model is yielded per row;
    /// GetString throws on a null SsId.
    /// </summary>
    private IEnumerable<WarehouseBssIdDataModel> ReadBssIds(IDataReader reader)
    {
        var mapping = GetColumnMapping(reader);
        while (reader.Read())
        {
            yield return new WarehouseBssIdDataModel
                         {
                             BSSID = ReadBytes(reader, mapping.BssId),
                             SSID = reader.GetString(mapping.SsId)
                         };
        }
    }

    private static byte[] ReadBytes(IDataRecord reader, int ordinal)
    {
        // A null BSSID column becomes an empty array rather than null.
        if (reader.IsDBNull(ordinal))
        {
            return [];
        }

        // For SQL Server this legacy API is internally altered to not copy data into user storage, it boils down to SequentialAccess mode reading
        // More about that: https://learn.microsoft.com/en-us/dotnet/framework/data/adonet/retrieving-large-binary-character-data-from-sql-server
        const int emptySegment = 0;
        // Passing a null buffer makes GetBytes return the field's total length without copying any
        // data.
        long toRead = reader.GetBytes(ordinal, 0, null, emptySegment, emptySegment);
        if (toRead == 0)
        {
            return [];
        }

        var buffer = new byte[toRead];
        int read = 0;
        int bufferCursor = 0;
        // For example, with a field length of 6, a call returning 4 bytes leaves read at 4. The
        // next call asks for 2 more from offset 4. If the stream ends early, the loop stops and
        // the rest of the buffer stays zero.
        while (read < toRead)
        {
            // Clamp to int.MaxValue which is very likely not to happen in our publicly known use cases
            int currentBatch = (int)Math.Min(int.MaxValue, toRead - read);
            var readInBatch = (int)reader.GetBytes(ordinal, read, buffer, bufferCursor, currentBatch);
            if (readInBatch == 0)
            {
                break;  // Reached the end of the byte stream
            }

            read += readInBatch;
            bufferCursor += readInBatch;
        }

        return buffer;
    }

    /// <summary>
    /// GetOrdinal throws if the result set lacks a BssId or SsId column.
    /// </summary>
    private OrdinalColumnMapping GetColumnMapping(IDataReader reader)
    {
        return new OrdinalColumnMapping
               {
                   BssId = reader.GetOrdinal("BssId"),
                   SsId = reader.GetOrdinal("SsId")
               };
    }

    /// <summary>
    /// Caches the ordinals so column names are not looked up for every row.
    /// </summary>
    private sealed class OrdinalColumnMapping
    {
        public int BssId;
        public int SsId;
    }
}
