/*
 * Writes live-view device data into a separate database whose name is looked up at runtime, and
 * reads the list of active sessions. Both insert methods open a connection, call udf_GetLvDbName,
 * then run a stored procedure in that database by three-part name, logging an error and skipping
 * the write if no name comes back. Every exception is logged and swallowed, so callers cannot tell
 * a failed write from a successful one. Each call opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ida.Server.Logging;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace Ida.Server.InsightDB
{
    internal static class LiveViewData
    {
        private static readonly ILogger Logger = ApplicationLogging.CreateLogger<object>();

        public static void InsertDeviceTableData(string liveViewData, string sqlConnectionString)
        {
            SqlConnection cn = null;
            // This default is replaced by the lookup below before it is used, so it never reaches
            // the command text.
            string dbName = "DRATAVO_DorriRo_LV";
            try
            {
                using (cn = new SqlConnection(sqlConnectionString))
                {
                    cn.Open();
                    using (SqlCommand getDbCmd = new SqlCommand("select dbo.udf_GetLvDbName()", cn))
                    {
                        // The "as string" cast turns DBNull or a non-string result into null,
                        // which takes the error branch.
                        dbName = getDbCmd.ExecuteScalar() as string;
                    }
                    if (dbName != null)
                    {
                        // The looked-up name is placed directly into the command text, so it must
                        // form a valid database-qualified procedure name.
                        using (SqlCommand cm = new SqlCommand($"{dbName}.dbo.lv_SaveDeviceSnapshot", cn) { CommandType = CommandType.StoredProcedure })
                        {
                            cm.Parameters.AddWithValue("@devData", liveViewData);
                            cm.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        Logger.LogError($"LiveViewData: Failed to insert live data Details: unable to get lv database name");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"LiveViewData: Failed to insert live data");
                // After any failure the pool for this connection string is cleared, so later calls
                // open fresh connections instead of reusing pooled ones.
                if (cn != null)
                {
                    cn.Close();
                    SqlConnection.ClearPool(cn);
                    cn = null;
                }
            }
        }

        public static void InsertBulkDeviceData(int sessionId, string payload, string sqlConnectionString)
        {
            SqlConnection cn = null;
            string dbName = "DRATAVO_DorriRo_LV";
            try
            {
                using (cn = new SqlConnection(sqlConnectionString))
                {
                    cn.Open();
                    using (SqlCommand getDbCmd = new SqlCommand("select dbo.udf_GetLvDbName()", cn))
                    {
                        dbName = getDbCmd.ExecuteScalar() as string;
                    }
                    if (dbName != null)
                    {
                        // Same pattern as InsertDeviceTableData, but the procedure receives the
                        // session id alongside the payload.
                        using (SqlCommand cm = new SqlCommand($"{dbName}.dbo.lv_SaveBulkDevice_Ins", cn) { CommandType = CommandType.StoredProcedure })
                        {
                            cm.Parameters.AddWithValue("@savedSessionId", sessionId);
                            cm.Parameters.AddWithValue("@bulkDeviceData", payload);
                            cm.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        Logger.LogError($"LiveViewData: Failed to insert bulk saved session data Details: unable to get lv database name");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"LiveViewData: Failed to insert bulk saved session data");
                if (cn != null)
                {
                    cn.Close();
                    SqlConnection.ClearPool(cn);
                    cn = null;
                }
            }
        }

        /// <summary>
        /// Returns each row as (column 0 int, column 1 string, raw tLst value); on any error it
        /// logs and returns the rows read so far, possibly none.
        /// </summary>
        public static List<Tuple<int, string, object>> GetActiveSessionsFromDb(string sqlConnectionString)
        {
            SqlConnection cn = null;
            List<Tuple<int, string, object>> activeSessions = new List<Tuple<int, string, object>>();
            try
            {
                using (cn = new SqlConnection(sqlConnectionString))
                {
                    cn.Open();
                    using (SqlCommand cm = cn.CreateCommand())
                    {
                        cm.CommandType = CommandType.StoredProcedure;
                        cm.CommandText = "[dbo].[landanix_GetActiveLvSessions]";
                        using (SqlDataReader reader = cm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // GetString throws on a NULL in column 1, which ends reading
                                // through the catch and keeps only earlier rows.
                                activeSessions.Add(Tuple.Create<int, string, object>(reader.GetInt32(0), reader.GetString(1), reader["tLst"]));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"LiveViewData: Failed to get active sessions");
            }
            return activeSessions;
        }
    }
}
