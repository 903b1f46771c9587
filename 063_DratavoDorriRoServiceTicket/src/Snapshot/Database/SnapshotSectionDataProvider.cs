using System.Data;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Service.Ticket.Snapshot.Database.Interface;

namespace Dratavo.DorriRo.Service.Ticket.Snapshot.Database;

/// <summary>
/// Reads and writes the sections of stored snapshots (one JSON document per snapshot and data key) in the ticket database.
/// </summary>
internal class SnapshotSectionDataProvider : ISnapshotSectionDataProvider
{
    private readonly string _connectionString;

    public SnapshotSectionDataProvider(string connectionString)
    {
        _connectionString = connectionString;
    }

    public ICollection<SnapshotSectionsData> GetAll() => Read();

    public ICollection<SnapshotSectionsData> GetByFK_SnapshotSection_ToSnapshot(params int[] filter)
    {
        DataTable snapshotIds = new();
        snapshotIds.Columns.Add(new DataColumn("Id", typeof(int)) { AllowDBNull = false });
        foreach (int snapshotId in filter ?? [])
        {
            snapshotIds.Rows.Add(snapshotId);
        }

        return Read(new SqlParameter("@snapshotIds", snapshotIds) { SqlDbType = SqlDbType.Structured });
    }

    public void Insert(SnapshotSectionsData value) => Update(value, SnapshotSectionDataColumns.None);

    public void Update(SnapshotSectionsData value, SnapshotSectionDataColumns ignoreColumns)
    {
        ArgumentNullException.ThrowIfNull(value);
        using SqlConnection connection = new(_connectionString);
        connection.Open();
        using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_SetSnapshotSection";
        command.Parameters.Add(new SqlParameter("@snapshotId", value.SnapshotId) { SqlDbType = SqlDbType.Int });
        command.Parameters.Add(new SqlParameter("@dataKey", (object)value.DataKey ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar });
        // An ignored data column is not sent, so the procedure keeps the stored data.
        if ((ignoreColumns & SnapshotSectionDataColumns.Data) == 0)
        {
            command.Parameters.Add(new SqlParameter("@data", (object)value.Data ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar });
        }

        command.ExecuteNonQuery();
    }

    public void Delete(int? snapshotId)
    {
        using SqlConnection connection = new(_connectionString);
        connection.Open();
        using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_DeleteSnapshotSections";
        command.Parameters.Add(new SqlParameter("@snapshotId", (object)snapshotId ?? DBNull.Value) { SqlDbType = SqlDbType.Int });
        command.ExecuteNonQuery();
    }

    public IEnumerable<SnapshotSectionsData> GetData(int snapshotId) =>
        Read(new SqlParameter("@snapshotId", snapshotId) { SqlDbType = SqlDbType.Int });

    public SnapshotSectionsData GetBySectionName(int snapshotId, string sectionName) =>
        Read(new SqlParameter("@snapshotId", snapshotId) { SqlDbType = SqlDbType.Int },
            new SqlParameter("@dataKey", (object)sectionName ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar }).FirstOrDefault();

    public async Task<IEnumerable<SnapshotSectionsData>> GetByDataKeyAsync(string dataKey, CancellationToken cancellationToken)
    {
        await using SqlConnection connection = new(_connectionString);
        await connection.OpenAsync(cancellationToken);
        await using SqlCommand command = Command(connection, new SqlParameter("@dataKey", (object)dataKey ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar });
        await using SqlDataReader reader = await command.ExecuteReaderAsync(cancellationToken);
        var result = new List<SnapshotSectionsData>();
        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(Map(reader));
        }

        return result;
    }

    private List<SnapshotSectionsData> Read(params SqlParameter[] filters)
    {
        using SqlConnection connection = new(_connectionString);
        connection.Open();
        using SqlCommand command = Command(connection, filters);
        using SqlDataReader reader = command.ExecuteReader();
        var result = new List<SnapshotSectionsData>();
        while (reader.Read())
        {
            result.Add(Map(reader));
        }

        return result;
    }

    private static SqlCommand Command(SqlConnection connection, params SqlParameter[] filters)
    {
        SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_GetSnapshotSections";
        command.Parameters.AddRange(filters);
        return command;
    }

    private static SnapshotSectionsData Map(SqlDataReader reader) => new()
    {
        SnapshotId = (int)reader["SnapshotId"],
        DataKey = reader["DataKey"] as string,
        Data = reader["Data"] as string,
    };
}
