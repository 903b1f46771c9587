/*
 * Handles a device's connect message. It reads the agent's JSON values, creates and registers a
 * device context on a connection's first connect, validates the agent token once, and records
 * build and OS numbers. For a validated device it registers the device and may store the device
 * info it sent. The same message object then becomes the reply: its payload is replaced with
 * AgentVals JSON and sent back on the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Ida.Server.Common;
using Ida.Server.InsightDB;
using Ida.Server.Logging;
using Ida.Server.Tracing;
using Ida.Server.Utils;
using Microsoft.Extensions.Logging;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DeploymentServer;
using Dratavo.DorriRo.Framework.Intercom;
using System.Text.Json;
using Microsoft.Data.SqlClient;

namespace Ida.Server.McMessages
{
    /// <summary>
    /// Device connection message, sent once when the device connects for the first time
    /// </summary>
    internal sealed class DeviceConnectMcMsg : Message
    {
        private static readonly ILogger Log = ApplicationLogging.CreateLogger<DeviceConnectMcMsg>();
        /// <summary>
        /// The version byte read from the device is written back unchanged in the reply.
        /// </summary>
        private byte _msgVer = 1;
        private string _payload = "";
        /// <summary>
        /// Resolved on first use and then shared by all instances.
        /// </summary>
        private static readonly Lazy<string> _sqlConnectionString = new(() => { return Container.GetService<IConfigurationService>().Get().GlobalConfiguration["sqlConnectionString"]; });
        private string _deviceId = ""; // max 24
        private static readonly IDeviceContextManager DeviceCntxtMgr = Container.GetService<IDeviceContextManager>();

        private static readonly Lazy<string> _commLayerServerUrl = new(() =>
        {
            return Container.GetService<IConfigurationService>().Get().AppConfiguration.GetSection("agent_server").GetValue<string>("url");
        });

        /// <summary>
        /// Static and shared by every connection; its value is copied into each reply's
        /// retryInterval.
        /// </summary>
        public static int AgentRetryIntervalSeconds { get; set; }

        public DeviceConnectMcMsg() : base((byte)LandanixMessageType.DeviceConnect)
        { }

        protected override void DeserializePayload(DratavoStreamReader reader)
        {
            _msgVer = reader.ReadByte();
            // The device's second string is read and discarded; serialization writes the
            // configured agent_server URL in its place.
            reader.ReadDratavoString();
            _payload = reader.ReadDratavoString();
            _deviceId = reader.ReadDratavoString();
        }

        protected override void SerializePayload(DratavoStreamWriter writer)
        {
            writer.Write(_msgVer);
            writer.WriteDratavoString(_commLayerServerUrl.Value);
            writer.WriteDratavoString(_payload); // AgentVals JSON
            writer.WriteDratavoString(_deviceId);
        }

        public override async Task ProcessAsync()
        {
            var commStart = Environment.TickCount64;
            LandanixCommServerEvents.DeviceConnectMcMsgArrived();

            // This check runs before any context is created, so an empty id leaves the connection
            // unregistered and no reply is sent.
            if (string.IsNullOrEmpty(_deviceId))
            {
                throw new InvalidDataException("Empty device id");
            }

            var deviceContext = DeviceContextManager.FromConnection(Connection);
            // A connection with no context is on its first connect message; later messages reuse
            // the existing context and skip naming and registration.
            var bFirstConnect = deviceContext == null;
            if (bFirstConnect)
            {
                Connection.DataLink.Name = _deviceId;
                deviceContext = new DeviceContext(Connection, _deviceId);
            }

            var agentResponse = JsonSerializer.Deserialize<Dictionary<string, object>>(_payload);
            var agentVersion = 0;
            bool devInfoInserted = false;
            // Validation is tried only while the context is unvalidated; once it passes, later
            // connect messages skip the token.
            if (!deviceContext.IsValidated)
            {
                agentResponse.TryGetValue("token", out object? token);
                // A missing "token" key leaves token null, which is validated as an empty token.
                deviceContext.Validate(token?.ToString() ?? string.Empty);
                Connection.IsAuthenticated = deviceContext.IsValidated;
                if (!deviceContext.IsValidated)
                {
                    // A failed connection is recorded with the current tick count among
                    // pending-authentication connections; a later success removes it.
                    Server.AuthPendingConnections.Push(Connection, Environment.TickCount);
                }
                else
                {
                    Server.AuthPendingConnections.Remove(Connection);
                }
            }

            if (agentResponse.TryGetValue("build", out object? build))
            {
                // Values are parsed from their text form, so both 42 and "42" give 42; an
                // unparsable build leaves AgentBuild unchanged and agentVersion at 0.
                if (int.TryParse(build.ToString(), out int buildNumber))
                {
                    deviceContext.AgentBuild = buildNumber;
                    agentVersion = buildNumber;
                }
            }

            if (agentResponse.TryGetValue("osId", out object? osId))
            {
                if (int.TryParse(osId.ToString(), out int os))
                {
                    deviceContext.OsId = os;
                }
            }

            if (bFirstConnect)
            {
                DeviceContextManager.Register(deviceContext);
            }

            if (deviceContext.IsValidated)
            {
                var offset = 0;
                // When offset is missing or unparsable, TryParse leaves it at 0 and the default
                // RegisterDevice overload is used; the same offset is later passed to
                // MessageStg.Commit.
                if (agentResponse.TryGetValue("offset", out object? offsetTemp) && int.TryParse(offsetTemp.ToString(), out offset))
                {
                    await DeviceCntxtMgr.RegisterDevice(deviceContext, false, offset).ConfigureTaskScheduler();
                }
                else
                {
                    await DeviceCntxtMgr.RegisterDevice(deviceContext).ConfigureTaskScheduler();
                }

                // Device info is stored only when hasDevInfo parses as true and a deviceInfo value
                // is present.
                if (agentResponse.TryGetValue("hasDevInfo", out object? hasDevInfo) && bool.TryParse(hasDevInfo.ToString(), out bool success) == true)
                {
                    if (success == true && agentResponse.TryGetValue("deviceInfo", out object? deviceInfoJSON))
                    {
                        agentResponse.TryGetValue("timeStart", out object? timeObj);
                        // A missing or unparsable timeStart stays 0.
                        var _ = long.TryParse(timeObj?.ToString(), out long timeStart);

                        DeviceInfo deviceInfo = JsonSerializer.Deserialize<DeviceInfo>(deviceInfoJSON.ToString());

                        /// We cannot trust device's time all the time. If payload's minutes are []0], [0]0]
                        /// make it look like they weren't 0, so if backdated having 0 won't get ignored.
                        if ((timeStart / 1000) % 100 == 0)
                        {
                            // The test looks at the last two digits of the whole-second count; for
                            // example 1_700_000_000_000 ms gives 1_700_000_000 s, whose last two
                            // digits are 0, so the time becomes 1_700_000_005_000.
                            timeStart = timeStart + 5000;
                        }

                        // The throttler pass covers the whole database write, and the SQL
                        // connection is disposed before the pass is released.
                        using (await MessageThrottler.WaitAsync())
                        using (SqlConnection con = new SqlConnection(_sqlConnectionString.Value))
                        {
                            await con.OpenAsync().ConfigureTaskScheduler();

                            // One new Guid goes into both commits, twice into MessageStg.Commit.
                            Guid messageId = Guid.NewGuid();
                            await MessageStg.Commit(messageId, _deviceId, 0, offset, agentVersion, messageId, timeStart, con).ConfigureTaskScheduler();
                            await InsightDB.DeviceInfo.Commit(messageId, _deviceId, con, deviceInfo).ConfigureTaskScheduler();
                            Log.LogInformation("{Connection}: Add Device Info for [{DeviceId}]", Connection, _deviceId);
                            // Set only after both commits succeed, and reported back to the device
                            // as devInfoInserted.
                            devInfoInserted = true;
                        }
                    }
                }
            }
            // Status is 1 for a compatible context and -1 otherwise; Error is 200 when validated
            // and 401 when not, so an unvalidated device still gets a reply.
            var retMsg = new AgentVals()
            {
                Status = (deviceContext.IsCompatible == true ? 1 : -1),
                Error = (deviceContext.IsValidated == true ? (int)System.Net.HttpStatusCode.OK : (int)System.Net.HttpStatusCode.Unauthorized),
                PulseInterval = Dratavo.MobiControl.DeploymentServer.Server.Instance.Protocol.PulseInterval,
                RetryInterval = AgentRetryIntervalSeconds,
                DevInfoInserted = devInfoInserted,
                IsComm2 = true,
            };

            // This overwrites the incoming JSON, so SerializePayload sends the version, the
            // configured URL, this reply JSON and the device id.
            _payload = System.Text.Json.JsonSerializer.Serialize(retMsg);
            Connection.SendReply(this);
            LandanixCommServerEvents.DeviceConnectMcMsgProcessed(Environment.TickCount64 - commStart);
        }
    }

    /// <summary>
    /// JSON device online/offline status indication
    /// </summary>
    internal sealed class AgentVals
    {
        /// <summary>
        /// Serialized under these lower-case JSON names into the reply payload.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("status")]
        public int Status { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("error")]
        public int Error { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("pulseInterval")]
        public int PulseInterval { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("retryInterval")]
        public int RetryInterval { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("devInfoInserted")]
        public bool DevInfoInserted { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("isComm2")]
        public bool IsComm2 { get; set; }
    }
}
