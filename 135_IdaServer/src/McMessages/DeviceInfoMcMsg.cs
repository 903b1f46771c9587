/*
 * Handles a device-info message. It reads the event time, device id, time zone, start time and a
 * DeviceInfo block. Under the message throttler it writes the device info and a staging record to
 * the database, retrying on SQL errors, then replies with only the version byte.
 */
using System;
using System.Threading.Tasks;
using Ida.Server.Common;
using Ida.Server.InsightDB;
using Ida.Server.Logging;
using Ida.Server.Utils;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.Intercom;

namespace Ida.Server.McMessages
{
    /// <summary>
    /// One-time sent device info message, once per boot/reboot
    /// </summary>
    internal sealed class DeviceInfoMcMsg : Message
    {
        private static readonly ILogger Log = ApplicationLogging.CreateLogger<DeviceInfoMcMsg>();
        private long _timeStart;
        private byte _msgVer = 0;
        private string _deviceId; // max 24
        private double _tz;
        private long _dtEvent;
        private DeviceInfo _deviceInfo = new();
        /// <summary>
        /// Generated once during deserialization, so every retry stages the record under the same
        /// identifier, while messageId is new for each attempt.
        /// </summary>
        private Guid _identifier;
        private static readonly Lazy<string> _sqlConnectionString = new (() =>{ return Container.GetService<IConfigurationService>().Get().GlobalConfiguration["sqlConnectionString"]; });

        public DeviceInfoMcMsg() : base((byte)LandanixMessageType.DeviceInfo)
        {
        }

        public string? DeviceId => _deviceId;

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            _msgVer = reader.ReadByte();
            _dtEvent = reader.ReadInt64();
            _deviceId = reader.ReadDratavoString();
            // A 16-bit value is held as a double and passed on to MessageStg.Commit.
            _tz = reader.ReadInt16();
            _timeStart = reader.ReadInt64();
            _identifier = Guid.NewGuid();

            _deviceInfo = DeviceInfo.DeSerialize(reader);
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(_msgVer);
        }

        public override async Task ProcessAsync()
        {
            // The pass is held through every retry and the reply.
            using var pass = await MessageThrottler.WaitAsync();
            // The start time is read as UTC milliseconds; when its minute is 0, 1 or 2 it moves
            // forward by 3000 ms, for example 10:01:20.000 becomes 10:01:23.000.
            if (DateTimeOffset.FromUnixTimeMilliseconds(_timeStart).Minute<3)
            {
                _timeStart += 3000; // trying not to store unknown minutes...
            }

            int nRepeatCount = 0;
            do
            {
                Log.LogInformation("{Connection}: Add Device Info for [{DeviceId}]", Connection, _deviceId);
                using (var con = new SqlConnection(_sqlConnectionString.Value))
                {
                    try
                    {
                        await con.OpenAsync().ConfigureTaskScheduler();

                        var messageId = Guid.NewGuid();
                        // Device info is committed before the staging record, and both must
                        // succeed before the loop exits.
                        await DeviceInfo.Commit(messageId, _deviceId, con, _deviceInfo).ConfigureTaskScheduler();
                        await MessageStg.Commit(_identifier, _deviceId, 0, _tz, _dtEvent, messageId, _timeStart, con).ConfigureTaskScheduler();
                        break;
                    }
                    catch (SqlException e)
                    {
                        Log.LogError(e, "{Connection}: Error processing DeviceInfoMcMsg", Connection);
                        con.Close();
                        // Clearing the pool drops pooled connections, so the next attempt opens a
                        // fresh one.
                        SqlConnection.ClearPool(con);

                        // There are at most three attempts: the third SqlException is rethrown and
                        // no reply is sent, and other exception types are not caught, so they end
                        // processing at once.
                        if (++nRepeatCount >= 3)
                        {
                            throw;
                        }

                        await Task.Delay(1000).ConfigureTaskScheduler();
                    }
                }
            } while (true);

            Connection.SendReply(this);
        }
    }
}
