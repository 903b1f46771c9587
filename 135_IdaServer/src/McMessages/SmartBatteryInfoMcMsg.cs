/*
 * Handles a smart battery info message. It reads device id, time zone, JSON info and an event
 * time, then runs the landanix_InitSocket stored procedure with them under the message throttler.
 * The reply carries a decommission flag, the received device info string and a capacity string
 * from the procedure's first row. SQL errors reopen the connection up to three times, and on each
 * connection the procedure runs up to three times until it yields 0 or 1.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Ida.Server.InsightDB;
using Ida.Server.Logging;
using Microsoft.Extensions.Logging;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DeploymentServer;
using Dratavo.DorriRo.Framework.Intercom;
using System.Text.Json;
using Microsoft.Data.SqlClient;
using Ida.Server.Common;
using Ida.Server.Utils;
using System.Globalization;

namespace Ida.Server.McMessages
{
    /// <summary>
    /// Smart battery info message sent by the device
    /// </summary>
    internal sealed class SmartBatteryInfoMcMsg : Message
    {
        private static readonly ILogger Log = ApplicationLogging.CreateLogger<SmartBatteryInfoMcMsg>();
        /// <summary>
        /// Read from configuration each time an instance is built, before any payload is read.
        /// </summary>
        private readonly string _sqlConnectionString;
        private long _eventDateTime;

        private string? _deviceId; // max 24, UUID-like
        private int _tz; //timezone minutes
        private byte _msgVer = 0;
        /// <summary>
        /// Read from the payload but not used in processing or in the reply.
        /// </summary>
        private long _identifier;
        private int _isDecommissioned;
        private string _jsonInfoString = "";
        private string? _deviceInfoString = "";
        private string? _capacityInfo = "";

        public SmartBatteryInfoMcMsg() : base((byte)LandanixMessageType.SmartBatteryInfo)
        {
            IConfigurationService configurationService = Container.GetService<IConfigurationService>();
            _sqlConnectionString = configurationService.Get().GlobalConfiguration["sqlConnectionString"];
        }

        public string? DeviceId => _deviceId;
        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            _msgVer = reader.ReadByte();
            _identifier = reader.ReadInt64();
            _deviceId = reader.ReadDratavoString();
            _tz = reader.ReadInt16();
            _jsonInfoString = reader.ReadDratavoString();
            _deviceInfoString = reader.ReadDratavoString();
            _eventDateTime =reader.ReadInt64();
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(_msgVer);

            // The reply order is version, decommission int, the received device info string, then
            // the capacity string.
            writer.Write(_isDecommissioned);
            writer.Write(_deviceInfoString);
            writer.Write(_capacityInfo);
        }

        public override async Task ProcessAsync()
        {
            // The throttler pass covers every attempt and the reply.
            using var pass = await MessageThrottler.WaitAsync();

            int nRepeatCount = 0;

            do
            {
                using (SqlConnection conn = new SqlConnection(_sqlConnectionString))
                {
                    // Reset to 3 for each new connection, so up to nine procedure runs can happen
                    // across the outer retries.
                    int attempt = 3;
                    try
                    {
                        await conn.OpenAsync().ConfigureTaskScheduler();

                        var procedureObj = new SqlCommand("landanix_InitSocket", conn)
                        {
                            CommandType = CommandType.StoredProcedure
                        };

                        using (var cmd = procedureObj)
                        {
                            cmd.Parameters.AddWithValue("@mcDeviceId", _deviceId);
                            cmd.Parameters.AddWithValue("@tz", _tz);
                            cmd.Parameters.AddWithValue("@jsonInfo", _jsonInfoString);
                            // The Unix timestamp is converted with TimeConverter and sent as an
                            // ISO 8601 round-trip string in the invariant culture.
                            cmd.Parameters.AddWithValue("@dtEvent", TimeConverter.UnixTimeStampToDateTime(_eventDateTime).ToString("o", CultureInfo.InvariantCulture));

                            while (attempt > 0)
                            {
                                using (var reader = await cmd.ExecuteReaderAsync().ConfigureTaskScheduler())
                                {
                                    // Only the first row is inspected.
                                    await reader.ReadAsync().ConfigureTaskScheduler();
                                    if (reader["isDecommissioned"]!=DBNull.Value)
                                    {
                                        // The cast needs an int column; any other type raises
                                        // InvalidCastException, which the SqlException handler
                                        // does not catch.
                                        var isDecommissioned = (int)reader["isDecommissioned"];
                                        if (isDecommissioned == 0 || isDecommissioned == 1)
                                        {
                                            // A value of 0 or 1 is accepted and stored with the
                                            // row's initString, and the break leaves the while
                                            // loop.
                                            _isDecommissioned = isDecommissioned;
                                            _capacityInfo = reader["initString"] as string;
                                            break;
                                        }
                                        else if (isDecommissioned == 1205)
                                        {
                                            // A result of 1205 waits a second and tries again; for
                                            // example, three 1205 results in a row use up all
                                            // attempts.
                                            await Task.Delay(1000);
                                            attempt--;
                                        }
                                        else
                                        {
                                            // Any other value stops retrying at once.
                                            attempt = 0;
                                        }
                                    }
                                    else
                                    {
                                        attempt--;
                                    }
                                }
                            }
                            // Reached whether or not an accepted value was found; when none was,
                            // the reply carries 0 and the empty capacity string set at
                            // initialization.
                            Connection.SendReply(this);
                            return;
                        }
                    }
                    catch (SqlException e)
                    {
                        Log.LogError(e, "{Connection}: Error processing SmartBatteryInfoMcMsg.", Connection);
                        conn.Close();
                        SqlConnection.ClearPool(conn);

                        // A third SqlException is rethrown, and no reply is sent.
                        if (++nRepeatCount >= 3)
                        {
                            throw;
                        }

                        await Task.Delay(1000).ConfigureTaskScheduler();
                    }
                }
            } while (true);
        }
    }
}
