/*
 * Runs a background loop that periodically checks this Landanix instance in with the SQL database
 * and keeps the local pulse interval in step with the database value. Each pass re-reads
 * configuration, then calls two stored procedures: one returns a status code and the other returns
 * a pulse timeout. If the status reports an instance change, the server is told to stop and the
 * loop ends. Otherwise any new pulse timeout is written into appconfig.json and the tracer manager
 * is refreshed. Start and StopAsync share the cancellation source and task fields, and a running
 * loop is never started twice.
 */
using Ida.Server.Utils;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Client;
using Dratavo.DorriRo.Service.Contracts;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace Ida.Server.Common
{
    /// <summary>
    /// Service to check in the Landanix instance and detect Landanix instance changes.
    /// </summary>
    public sealed class LandanixStatusService
    {
        private readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(LandanixStatusService));
        /// <summary>
        /// Pause between passes; it is fixed at construction.
        /// </summary>
        private readonly TimeSpan _serviceInterval;
        /// <summary>
        /// Null before the first Start and after StopAsync; a non-null value marks a run that
        /// StopAsync can cancel.
        /// </summary>
        private CancellationTokenSource? _cts;
        private Task _serviceTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="LandanixStatusService"/> class.
        /// </summary>
        /// <param name="executionInterval">Time interval for the service executions.</param>
        public LandanixStatusService(TimeSpan? executionInterval = null)
        {
            // With no interval given, passes run five minutes apart.
            _serviceInterval = executionInterval ?? TimeSpan.FromMinutes(5);
        }

        /// <summary>
        /// Start the service if it's not running.
        /// This method returns immediately while the service operation starts in the background.
        /// </summary>
        public void Start()
        {
            // The order of this check matters: _serviceTask is unset before the first Start, and
            // the null test on _cts stops it from being read. A loop that ended by itself, such as
            // after an instance change, counts as completed, so Start runs it again.
            if (_cts is not null && !_serviceTask.IsCompleted)
            {
                return;
            }

            // Disposes the source of a finished run before replacing it.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            // RunServiceAsync runs on the calling thread up to its first pending await, so its
            // startup logging and configuration reads happen before Start returns.
            _serviceTask = RunServiceAsync(_cts.Token);
        }

        /// <summary>
        /// Stop the service if it's running.
        /// </summary>
        public async Task StopAsync()
        {
            if (_cts is null)
            {
                return;
            }

            try
            {
                // Trips the token; the loop sees it at Task.Delay or inside the cancellable SQL
                // and file calls.
                await _cts.CancelAsync();
                await _serviceTask.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Resets the state whether or not the loop threw, so a later Start begins fresh.
                _cts.Dispose();
                _cts = null;
                _serviceTask = Task.CompletedTask;
            }
        }

        private async Task RunServiceAsync(CancellationToken cancellationToken)
        {
            _log.InfoFormat("{0} starting at {1}", nameof(LandanixStatusService), DateTimeOffset.Now);

            // Resolved once per run, but its configuration is read again on every pass.
            var configService = Container.GetService<IConfigurationService>();

            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Re-reading each pass lets configuration changes take effect on the next
                    // check.
                    var configuration = configService.Get().AppConfiguration;
                    var serverSection = configuration.GetSection("agent_server");
                    var landanixInstanceId = configuration["landanix_instance_id"];
                    var sqlConnectionString = configService.Get().GlobalConfiguration["sqlConnectionString"];
                    var binPath = AppDomain.CurrentDomain.BaseDirectory;
                    
                    var (status, pulseTimeoutSeconds) = await CheckLandanixInstanceAsync(sqlConnectionString, landanixInstanceId, cancellationToken);
                    // A true result means the instance changed and a stop was requested, so the
                    // loop returns at once without another delay.
                    if (CheckLandanixInstanceStatus(status))
                    {
                        return;
                    }
                    await UpdatePulseIntervalAsync(serverSection, pulseTimeoutSeconds, binPath, cancellationToken);
                    Server.TracerManager.Refresh();
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) // stop signal received
                {
                    break;
                }
                catch (Exception ex)
                {
                    // A failed pass is logged and retried after the normal delay; one bad pass
                    // does not end the loop.
                    _log.LogException(ex);
                }

                try
                {
                    // Cancellation while waiting ends the loop cleanly instead of starting another
                    // pass.
                    await Task.Delay(_serviceInterval, cancellationToken);
                }
                catch(OperationCanceledException)
                {
                    break;
                }
            }

            _log.InfoFormat("{0} stopping at {1}", nameof(LandanixStatusService), DateTimeOffset.Now);
        }

        private static async Task<(int status, int pulseTimeout)> CheckLandanixInstanceAsync(
            string sqlConnectionString, string landanixId, CancellationToken cancellationToken)
        {
            // The status stays 0 when the procedure's return value is not an int.
            int status = 0, pulseTimeout = 0;
            await using var connection = new SqlConnection(sqlConnectionString);
            await connection.OpenAsync(cancellationToken);
            await using (var cmd = new SqlCommand("landanix_CheckInService", connection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@landanixId", landanixId);
                // The ReturnValue direction captures the procedure's RETURN code rather than a
                // result set.
                cmd.Parameters.Add("@retValue", System.Data.SqlDbType.Int).Direction = ParameterDirection.ReturnValue;
                // The procedure's rows are not used; the return value is set once it has run.
                await cmd.ExecuteNonQueryAsync(cancellationToken);

                if (cmd.Parameters["@retValue"].Value is int value)
                {
                    status = value;
                }
            }

            await using (var cmd = new SqlCommand("landanix_GetPulseTimeout", connection))
            {
                cmd.CommandType = System.Data.CommandType.StoredProcedure;
                // The scalar is unboxed as a double and truncated toward zero, so 1800.9 becomes
                // 1800.
                pulseTimeout = (int)(double)(await cmd.ExecuteScalarAsync(cancellationToken))!;
            }
            await connection.CloseAsync();

            return (status, pulseTimeout);
        }

        private bool CheckLandanixInstanceStatus(int status)
        {
            // Any status other than LandanixInstanceChanged lets the pass go on to the pulse
            // update.
            if (status != (int)Common.LandanixServiceReturnCode.LandanixInstanceChanged)
            {
                return false;
            }

            // The host's stop callback is preferred; without one, the process exits with code 1.
            if (Server.StopService is not null)
            {
                Server.StopService();
            }
            else
            {
                _log.Warn("Stop Service is not defined. Exiting.");
                Environment.Exit(1);
            }

            return true;
        }

        private async Task UpdatePulseIntervalAsync(IConfigurationSection serverConfig, int landanixPulsePeriod,
                                                    string binPath, CancellationToken cancellationToken)
        {
            const string Filename = "appconfig.json";

            var sectionName = "agent_server";
            var key = "pulse_interval";
            // The locally loaded value, with 1800 passed as the fallback; for example, a database
            // value of 600 against a local 1800 leads to a rewrite.
            var localPulsePeriod = serverConfig.GetAndValidateValue(key, 1800);

            // Check if the config in appconfig.json is already having the update
            if (localPulsePeriod == landanixPulsePeriod)
            {
                // The values already match, so the file is left untouched.
                return;
            }

            // Read the current configuration file
            var filePath = Path.Combine(binPath, Filename);
            // A missing file leaves an empty object, which is then written back; an unparsable
            // file is left as it is.
            var jsonObj = new JObject();
            try
            {
                var jsonString = await File.ReadAllTextAsync(filePath, Encoding.UTF8, cancellationToken);
                jsonObj = JObject.Parse(jsonString);
            }
            catch (FileNotFoundException ex)
            {
                _log.LogException(ex);
            }
            catch (JsonReaderException ex)
            {
                _log.LogException(ex);
                return;
            }

            // Update the config in appconfig.json
            if (jsonObj[sectionName] is not null)
            {
                // Stored as an invariant-culture string, so 600 becomes "600". If the section is
                // absent, nothing changes, but the file is still written back.
                jsonObj[sectionName]![key] = landanixPulsePeriod.ToString(CultureInfo.InvariantCulture);
            }

            // Newtonsoft's JObject.ToString() writes indented JSON, so the saved file is
            // reformatted as a whole.
            var updatedJson = jsonObj.ToString();
            await File.WriteAllTextAsync(filePath, updatedJson, Encoding.UTF8, cancellationToken);
        }

        /// <summary>
        /// Call StopAsync() and await its result
        /// </summary>
        public async ValueTask DisposeAsync() => await StopAsync();
    }
}
