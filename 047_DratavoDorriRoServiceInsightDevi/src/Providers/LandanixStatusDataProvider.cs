/*
 * Reads every agent service status row through one stored procedure and maps each row into a
 * LandanixStatusData. GetAll opens a fresh connection on each call, and CreateLandanixStatus
 * converts a single reader row; the health check in this document consumes the resulting list.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Models;

#endregion

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Providers
{
    /// <summary>
    /// Concrete implementation of <see cref="ILandanixStatusDataProvider" />.
    /// </summary>
    public class LandanixStatusDataProvider : ILandanixStatusDataProvider
    {
        public LandanixStatusDataProvider(string connectionString)
        {
            // A null connection string fails here at construction rather than later, when GetAll
            // opens a connection.
            this.connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        private readonly string connectionString;
        /// <inheritdoc />
        public ICollection<LandanixStatusData> GetAll()
        {
            var landanixStatusData = new List<LandanixStatusData>();

            // The connection, command and reader are all disposed when GetAll returns, including
            // when it returns from inside the innermost block.
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (var comm = connection.CreateCommand())
                {
                    comm.CommandType = System.Data.CommandType.StoredProcedure;
                    comm.CommandText = "xds_GetAllLandanix";

                    using (var reader = comm.ExecuteReader())
                    {
                        // Zero rows yields an empty list, not null.
                        while (reader.Read())
                        {
                            landanixStatusData.Add(CreateLandanixStatus(reader));
                        }

                        return landanixStatusData;
                    }
                }
            }
        }

        /// <summary>
        /// The LandanixId, HostName and flag columns are cast directly and must be non-null. LandanixId must
        /// be a tinyint and the flags must be bit; otherwise the cast throws InvalidCastException.
        /// </summary>
        private static LandanixStatusData CreateLandanixStatus(SqlDataReader reader)
        {
            var landanixStatus = new LandanixStatusData();

            landanixStatus.LandanixId = (byte)reader.GetValue("LandanixId");
            landanixStatus.HostName = (string)reader.GetValue("HostName");

            var startTime = reader.GetValue("StartTime");
            if (startTime != DBNull.Value)
            {
                // SpecifyKind only labels the stored value as UTC without shifting it, so the
                // health check's comparison against DateTime.UtcNow treats database times as UTC;
                // a NULL column leaves the property at its default.
                landanixStatus.StartTime = DateTime.SpecifyKind((DateTime)startTime, DateTimeKind.Utc);
            }

            // The same local variable is reused for the remaining nullable time columns.
            startTime = reader.GetValue("LastCheckinTime");
            if (startTime != DBNull.Value)
            {
                landanixStatus.LastCheckinTime = DateTime.SpecifyKind((DateTime)startTime, DateTimeKind.Utc);
            }

            startTime = reader.GetValue("StopTime");
            if (startTime != DBNull.Value)
            {
                landanixStatus.StopTime = DateTime.SpecifyKind((DateTime)startTime, DateTimeKind.Utc);
            }

            landanixStatus.IsCommissioned = (bool)reader.GetValue("IsCommissioned");
            landanixStatus.IsRunning = (bool)reader.GetValue("IsRunning");

            return landanixStatus;
        }
    }
}
