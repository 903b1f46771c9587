/*
 * Holds the state of one connected device on the deployment server and checks the JWT the device
 * presents. Validate checks the token, requires its subject to match the device id, and stores the
 * outcome in IsValidated. On failure it starts a background token issue, at most once per
 * configured interval. Issuing signs a new token and sends it to the device as a legacy script
 * through the MobiControl client, retrying once with a refreshed client on 401 or 403.
 * Compatibility compares AgentBuild with a minimum version that a stored procedure supplies and a
 * static field caches.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ida.Server.Common;
using Ida.Server.Common.Models;
using Ida.Server.Utils;
using Ida.Server.Logging;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.Framework.Core.Extensions;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Security;
using Landanix.Shared;
using Encoding = System.Text.Encoding;

namespace Ida.Server
{
    internal sealed class DeviceContext : Dratavo.MobiControl.DeploymentServer.DeviceContext
    {
        #region Fields

        /// <summary>
        /// Shared by every DeviceContext instance.
        /// </summary>
        private static readonly ILogger Logger = ApplicationLogging.CreateLogger<DeviceContext>();
        /// <summary>
        /// Zero means the minimum version has not been loaded yet, so a failed query or a zero
        /// result causes another query on the next access.
        /// </summary>
        private static int m_cookerMinVersion;

        /// <summary>
        ///     track when the last time of device validation is initiated
        /// </summary>
        private int m_lastIssueTokenTimestamp;

        #endregion

        public DeviceContext(ICommConnection connection, string deviceId) : base(connection, deviceId)
        {
            // Throws before the base constructor's connection is used for anything here.
            ArgumentNullException.ThrowIfNull(connection);

            // Links the connection back to this context so the connection can reach it later.
            connection.UserContext = this;

            // All three lists lock on the same SyncRoot, so a caller holding SyncRoot sees them as
            // one consistent set.
            LiveViewSessions = new LockedReadOnlyList<int>(SyncRoot);
            ConfigurationIds = new LockedReadOnlyList<Guid>(SyncRoot);
            DeviceConfigurationIds = new LockedReadOnlyList<Guid>(SyncRoot);
        }

        #region Properties

        public object SyncRoot { get; } = new object();

        /// <summary>
        ///     it was not declared as Version because JSON serialization fails to serialize version object when value is
        ///     '9223372036854775807'
        /// </summary>
        public int AgentBuild { get; set; }

        /// <summary>
        /// False while the minimum version is unknown (zero), whatever AgentBuild is.
        /// </summary>
        public bool IsCompatible => CookerMinVersion > 0 && AgentBuild >= CookerMinVersion;

        public bool IsValidated { get; private set; }

        public int OsId { get; set; }

        public Guid? ChatParticipantId { get; set; }

        public LockedReadOnlyList<int> LiveViewSessions { get; }

        public LockedReadOnlyList<Guid> ConfigurationIds { get; }

        public LockedReadOnlyList<Guid> DeviceConfigurationIds { get; }

        /// <summary>
        /// Counts as synced once at least one configuration id has been recorded.
        /// </summary>
        public bool IsSynced => ConfigurationIds.Count > 0;

        #endregion

        #region Methods

        /// <summary>
        ///     Validate auth token based from issued token context data
        /// </summary>
        public bool Validate(string? authToken)
        {
            // Starts from the DisableAuthentication setting, so a failed check still returns true
            // when that setting is on.
            var result = Server.DisableAuthentication;

            try
            {
                JwtSecurityTokenHelpers.ValidateJwt(authToken, out var validatedToken);
                var subject = ((JwtSecurityToken)validatedToken).Subject;

                // A well-formed token issued for another device is rejected and logged; result
                // keeps its starting value.
                if (!DeviceId.EqualsIgnoreCase(subject))
                {
                    Logger.LogError("{DataLink}: Token subjected to {Subject} instead of [{DeviceId}].",
                        Connection.DataLink, subject, DeviceId);
                }
                else
                {
                    result = true;
                }
            }
            catch (ArgumentNullException)
            {
                Logger.LogError("{DataLink}: Empty authentication token.", Connection.DataLink);
            }
            catch (ArgumentException)
            {
                Logger.LogError("{DataLink}: Invalid authentication token.", Connection.DataLink);
            }
            catch (Microsoft.IdentityModel.Tokens.SecurityTokenValidationException e)
            {
                Logger.LogError(e, "{DataLink}: Error validating authentication token", Connection.DataLink);
            }

            // Set on every call, so a later failed validation clears an earlier success.
            IsValidated = result;
            if (!result)
            {
                // Minutes from jwt_config converted to milliseconds, with 5 as the fallback, e.g.
                // 5 minutes gives 300000 ms.
                var interval = (Container.GetService<IConfigurationService>().Get().AppConfiguration
                                   .GetSection("jwt_config")
                                   ?.GetAndValidateValue("issue_interval_minutes",
                                       5,
                                       v => v > 0) ?? 5) * 60000;
                // With a 300000 ms interval, a failure 2 minutes after the last issue does
                // nothing, while one 6 minutes after starts a new issue.
                if (m_lastIssueTokenTimestamp == 0 || (Environment.TickCount - m_lastIssueTokenTimestamp) > interval)
                {
                    // Not awaited, so Validate returns at once; the inner method catches and logs
                    // its own errors. The timestamp is taken when the issue starts, not when it
                    // finishes.
                    _ = IssueTokenAsync();
                    m_lastIssueTokenTimestamp = Environment.TickCount;
                }
            }

            return result;
        }

        [SuppressMessage("Maintainability", "CA1031:Do not catch general exception types")]
        private static int CookerMinVersion
        {
            get
            {
                // Queries only while the cache is empty; after a nonzero value is stored, no
                // further database calls are made.
                if (m_cookerMinVersion == 0)
                {
                    var sqlConnectionString = Container.GetService<IConfigurationService>().Get()
                        .GlobalConfiguration["sqlConnectionString"];
                    try
                    {
                        using (var connection = new SqlConnection(sqlConnectionString))
                        {
                            connection.Open();
                            using (var command =
                                   new SqlCommand("landanix_GetMinAgentVersion", connection)
                                       { CommandType = System.Data.CommandType.StoredProcedure })
                            using (var reader = command.ExecuteReader())
                            {
                                // Reads the first row only and takes the CookerMinVersion column
                                // from it.
                                reader.Read();
                                m_cookerMinVersion = (int)reader["CookerMinVersion"];
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors are logged and swallowed, leaving the cache at zero and
                        // IsCompatible false.
                        Logger.LogError(e, "Error querying CookerMinVersion");
                    }
                }

                return m_cookerMinVersion;
            }
        }

        private async Task IssueTokenAsync()
        {
            // retry with a refreshed client if the first attempt was rejected
            var response = await IssueTokenAsync(false);
            // Only authorization failures trigger the second attempt; other codes, or null from an
            // exception, end here.
            if (response is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            {
                Logger.LogInformation("{DataLink}: Retry issuing a new token to device [{DeviceId}]",
                    Connection.DataLink, DeviceId);
                await IssueTokenAsync(true);
            }
        }

        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope")]
        private async Task<HttpStatusCode?> IssueTokenAsync(bool refreshClient)
        {
            try
            {
                // Two timestamps split the logged time into client creation (sw2 - sw) and the
                // device action (the rest).
                var sw = Server.GlobalWatch.Elapsed;
                using var client = await Container.GetService<MobiControlClientProvider>()
                    .CreateMobiControlClient(refreshClient, DeviceId);

                var sw2 = Server.GlobalWatch.Elapsed;
                // Token lifetime in days from jwt_config, defaulting to 30 when the section or
                // value is missing.
                var durationDays =
                    Container.GetService<IConfigurationService>().Get().AppConfiguration.GetSection("jwt_config")
                        ?.GetAndValidateValue("expiry_days", 30, v => v > 0) ?? 30;
                var authClaims = new[] { new Claim("sub", DeviceId, ClaimValueTypes.String) };
                var issuedAt = DateTime.Now;
                // Issuer and audience are both "landanix", and the subject claim carries the
                // device id that Validate later compares. The token is valid from now until now
                // plus durationDays, e.g. 30 days.
                var token = JwtSecurityTokenHelpers.JwtSign(new JwtPayload("landanix", "landanix", authClaims,
                    issuedAt, issuedAt.AddDays(durationDays), issuedAt));
                // The same token is written with two script commands, the second prefixed with
                // insideagent.
                var cmd =
                    $"writeprivateprofstring DorriRo Token {token}\n" +
                    $"insideagent writeprivateprofstring DorriRo Token {token}\n";
                var response =
                    await client.ExecuteDeviceAction(DeviceId, ScriptToJson(cmd));

                Logger.LogInformation(
                    "{DataLink}: Issued a new token to device [{DeviceId}], response: {StatusCode}, time: {Time}, {Elapsed}, threads: {ThreadCount}, pending tasks: {PendingCount}",
                    Connection.DataLink, DeviceId, response?.StatusCode, sw2 - sw, Server.GlobalWatch.Elapsed - sw2,
                    ThreadPool.ThreadCount, ThreadPool.PendingWorkItemCount);

                // May be null if the client returned no response.
                return response?.StatusCode;
            }
            catch (RestRequestException e)
            {
                Logger.LogError(e, "{DataLink}: Error issuing token to device [{DeviceId}]: {ResponseContent}",
                    Connection.DataLink, DeviceId, e.ResponseContent);
                // Passes the HTTP status back so the caller can decide whether to retry.
                return e.StatusCode;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "{DataLink}: Error issuing token to device [{DeviceId}]", Connection.DataLink,
                    DeviceId);
            }

            // Reached only after a non-REST exception; null never triggers a retry.
            return null;
        }

        private static string ScriptToJson(string script)
        {
            // The JSON body for the device action: the script is queued for offline devices,
            // script status is reported, and ScriptName is serialized as an explicit null.
            return new JObject
            {
                ["Action"] = "SendScript",
                ["Message"] = script,
                ["QueueMessagesOfflineDevices"] = true,
                ["ReportScriptStatus"] = true,
                ["SendBy"] = "MobiControl",
                ["ScriptType"] = "Legacy",
                ["ScriptName"] = null
            }.ToString();
        }

        #endregion
    }
}
