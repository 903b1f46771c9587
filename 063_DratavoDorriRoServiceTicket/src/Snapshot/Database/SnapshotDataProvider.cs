using System.Data;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Service.Ticket.Snapshot.Database.Interface;

namespace Dratavo.DorriRo.Service.Ticket.Snapshot.Database;

/// <summary>
/// Reads and updates the stored snapshots of the ticket database.
/// </summary>
internal class SnapshotDataProvider : ISnapshotDataProvider
{
    private readonly string _connectionString;

    public SnapshotDataProvider(string connectionString)
    {
        _connectionString = connectionString;
    }

    public SnapshotData Get(int? snapshotId) =>
        Read(new SqlParameter("@snapshotId", (object)snapshotId ?? DBNull.Value) { SqlDbType = SqlDbType.Int }).FirstOrDefault();

    public ICollection<SnapshotData> GetByDeviceId(string deviceId) =>
        Read(new SqlParameter("@deviceId", (object)deviceId ?? DBNull.Value) { SqlDbType = SqlDbType.NVarChar });

    public ICollection<SnapshotData> GetBySnapshotPublicId(Guid snapshotPublicId) =>
        Read(new SqlParameter("@snapshotPublicId", snapshotPublicId) { SqlDbType = SqlDbType.UniqueIdentifier });

    public void Update(SnapshotData value, SnapshotDataColumns ignoreColumns)
    {
        ArgumentNullException.ThrowIfNull(value);
        using SqlConnection connection = new(_connectionString);
        connection.Open();
        using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_SetSnapshot";
        command.Parameters.Add(new SqlParameter("@snapshotId", (object)value.SnapshotId ?? DBNull.Value) { SqlDbType = SqlDbType.Int });
        // An ignored column is not sent, so the procedure keeps its stored value.
        void Add(SnapshotDataColumns column, string name, SqlDbType type, object data)
        {
            if ((ignoreColumns & column) == 0)
            {
                command.Parameters.Add(new SqlParameter(name, data ?? DBNull.Value) { SqlDbType = type });
            }
        }

        Add(SnapshotDataColumns.DeviceId, "@deviceId", SqlDbType.NVarChar, value.DeviceId);
        Add(SnapshotDataColumns.Kind, "@kind", SqlDbType.NVarChar, value.Kind);
        Add(SnapshotDataColumns.Family, "@family", SqlDbType.NVarChar, value.Family);
        Add(SnapshotDataColumns.McDeviceId, "@mcDeviceId", SqlDbType.NVarChar, value.McDeviceId);
        Add(SnapshotDataColumns.McConnectionId, "@mcConnectionId", SqlDbType.Int, value.McConnectionId);
        Add(SnapshotDataColumns.SnapshotDate, "@snapshotDate", SqlDbType.DateTime2, value.SnapshotDate);
        Add(SnapshotDataColumns.IsSaved, "@isSaved", SqlDbType.Bit, value.IsSaved);
        Add(SnapshotDataColumns.SnapshotPublicId, "@snapshotPublicId", SqlDbType.UniqueIdentifier, value.SnapshotPublicId);
        command.ExecuteNonQuery();
    }

    private List<SnapshotData> Read(SqlParameter filter)
    {
        using SqlConnection connection = new(_connectionString);
        connection.Open();
        using SqlCommand command = connection.CreateCommand();
        command.CommandType = CommandType.StoredProcedure;
        command.CommandText = "im_GetSnapshot";
        command.Parameters.Add(filter);
        using SqlDataReader reader = command.ExecuteReader();
        var result = new List<SnapshotData>();
        while (reader.Read())
        {
            result.Add(new SnapshotData
            {
                SnapshotId = reader["SnapshotId"] as int?,
                DeviceId = reader["DeviceId"] as string,
                Kind = reader["Kind"] as string,
                Family = reader["Family"] as string,
                McDeviceId = reader["McDeviceId"] as string,
                McConnectionId = reader["McConnectionId"] as int?,
                SnapshotDate = (DateTime)reader["SnapshotDate"],
                IsSaved = reader["IsSaved"] is true,
                SnapshotPublicId = (Guid)reader["SnapshotPublicId"],
            });
        }

        return result;
    }
}
