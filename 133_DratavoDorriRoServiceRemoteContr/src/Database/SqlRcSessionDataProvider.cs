using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Service.Contracts.RemoteControl;
using Dratavo.DorriRo.Service.RemoteControl.Database.Interface;

namespace Dratavo.DorriRo.Service.RemoteControl.Database
{
    /// <summary>
    /// The remote control sessions in the remote control database. A session is an orphan when
    /// this host held it before the host last started.
    /// </summary>
    public class SqlRcSessionDataProvider : IRcSessionDataProvider
    {
        private readonly string _connectionString;
        private readonly Guid _hostId;
        private readonly DateTime _hostStarted = DateTime.UtcNow;

        public SqlRcSessionDataProvider(string connectionString, Guid hostId)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _hostId = hostId;
        }

        public IEnumerable<RemoteControlSessionModel> GetSessions()
        {
            var sessions = new List<RemoteControlSessionModel>();
            using var connection = new SqlConnection(_connectionString);
            using var command = new SqlCommand("SELECT Id, DeviceId, McConnectionId, HostId, StartTime FROM RcSessions", connection);
            connection.Open();
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                sessions.Add(new RemoteControlSessionModel
                {
                    Id = reader.GetInt32(0),
                    DeviceId = reader.IsDBNull(1) ? null : reader.GetString(1),
                    McConnectionId = reader.GetInt32(2),
                    HostId = reader.GetGuid(3),
                    StartTime = reader.IsDBNull(4) ? null : reader.GetDateTime(4),
                });
            }

            return sessions;
        }

        public void DeleteOrphanSessions()
        {
            using var connection = new SqlConnection(_connectionString);
            using var command = new SqlCommand("DELETE FROM RcSessions WHERE HostId = @hostId AND (StartTime IS NULL OR StartTime < @hostStarted)", connection);
            command.Parameters.AddWithValue("@hostId", _hostId);
            command.Parameters.AddWithValue("@hostStarted", _hostStarted);
            connection.Open();
            command.ExecuteNonQuery();
        }
    }
}
