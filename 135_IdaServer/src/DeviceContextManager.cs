/*
 * Keeps the deployment server's device registry and the database in step as devices connect and
 * disconnect. Static lookups find a DeviceContext by connection or device id in
 * Server.Instance.Devices. Register adds a context and drops an older one with the same id, and
 * Cleanup removes it when its connection ends. Going online (RegisterDevice) and going offline
 * (Cleanup) both run through UpdateDeviceStatusAsync. That method calls the landanix_DeviceConnect
 * or landanix_DeviceDisconnect stored procedure under this instance's id, loads configuration and
 * live-view data on connect, and raises OnDeviceStatusChanged. Its awaits pass through
 * ConfigureTaskScheduler, which picks the protocol queue's scheduler when the server exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using Ida.Server.Common;
using Ida.Server.Logging;
using Ida.Server.Utils;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DeploymentServer;

namespace Ida.Server
{
    sealed class DeviceContextManager : IDeviceContextManager
    {
        static readonly Microsoft.Extensions.Logging.ILogger Logger = ApplicationLogging.CreateLogger(nameof(DeviceContextManager));

        /// <summary>
        /// Read from GlobalConfiguration; each status update opens its own SqlConnection with it.
        /// </summary>
        readonly string _connection;
        readonly int _landanixId;

        /// <summary>
        /// Static, so handlers hear about changes from every manager instance. It is raised with
        /// connected true after a connect and false after a disconnect, including a disconnect the
        /// database was not told about because a newer context owns the id.
        /// </summary>
        public static event DeviceStatusChange OnDeviceStatusChanged;

        public DeviceContextManager(IConfigurationService configurationService)
        {
            var configuration = configurationService.Get().GlobalConfiguration;

            _connection = configuration["sqlConnectionString"];
            // Throws at construction if landanix_instance_id is missing or not an integer, so no
            // instance is created without an id.
            _landanixId = int.Parse(configurationService.Get().AppConfiguration["landanix_instance_id"]);
        }

        public static int Count
        {
            get
            {
                return Dratavo.MobiControl.DeploymentServer.Server.Instance.Devices.Count;
            }
        }

        /// <summary>
        /// The context stored on the connection is tried first, then the registry is searched. A
        /// null connection, or an entry that is not a DeviceContext, gives null.
        /// </summary>
        public static DeviceContext FromConnection(ICommConnection connection)
        {
            return connection == null ? null : (connection.UserContext as DeviceContext ?? Dratavo.MobiControl.DeploymentServer.Server.Instance.Devices.Find(connection) as DeviceContext);
        }

        public static DeviceContext FromDeviceId(string deviceId)
        {
            return Dratavo.MobiControl.DeploymentServer.Server.Instance.Devices.FindByDeviceId(deviceId) as DeviceContext;
        }

        /// <summary>
        /// Cast is lazy, so an entry that is not a DeviceContext throws InvalidCastException only
        /// when enumeration reaches it.
        /// </summary>
        public static IEnumerable<DeviceContext> GetAllDevicesContexts()
        {
            return Dratavo.MobiControl.DeploymentServer.Server.Instance.Devices.ToArray().Cast<DeviceContext>();
        }

        /// <summary>
        /// An unvalidated newcomer never replaces a validated context with the same device id. For
        /// example, if a validated context is on connection 1 and an unvalidated one arrives on
        /// connection 2, the method returns and connection 2 is not registered. In every other
        /// duplicate case, the old context is disconnected before the new one is added. No database
        /// call is made here.
        /// </summary>
        public static void Register(DeviceContext context)
        {
            var ex = FromDeviceId(context.DeviceId);
            if (ex != null)
            {
                if (!context.IsValidated && ex.IsValidated)
                {
                    return;
                }

                Logger.LogWarning("{Connection}: Device [{DeviceId}] has been previously connected to {OldConnection}, which will be closed.", context.Connection, context.DeviceId, ex.Connection);
                ex.Disconnect();
            }

            Dratavo.MobiControl.DeploymentServer.Server.Instance.Devices.Add(context);
            Logger.LogInformation("{Connection}: Device [{DeviceId}] registered.", context.Connection, context.DeviceId);

            Tracing.LandanixCommServerEvents.ConnectionOpened();
        }

        /// <summary>
        /// Being async void, callers cannot await this or see its failures, so the catch logs them.
        /// The context leaves the registry before the status update, so the update's registry check
        /// finds either nothing or a newer context for the id.
        /// </summary>
        public async void Cleanup(ICommConnection connection)
        {
            var context = FromConnection(connection);
            if (context != null)
            {
                try
                {
                    Logger.LogInformation("{Connection}: Device [{DeviceId}] unregistered.", connection, context.DeviceId);

                    Dratavo.MobiControl.DeploymentServer.Server.Instance.Devices.Remove(connection);

                    await UpdateDeviceStatusAsync(context, false);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "{Connection}: Failed to update device status to disconnected: [{DeviceId}]", connection, context.DeviceId);
                }
            }
        }

        public async Task RegisterDevice(DeviceContext context, bool isConfig = false, int? timeZone = null)
        {
            await UpdateDeviceStatusAsync(context, true, isConfig, timeZone);
        }

        async Task UpdateDeviceStatusAsync(DeviceContext context, bool online, bool isConfig = false, int? timeZone = null)
        {
            using var connection = new SqlConnection(_connection);

            await connection.OpenAsync().ConfigureTaskScheduler();

            // A disconnect is not recorded when another context for the same device id is now
            // registered, as that newer connection owns the device's state; listeners are still
            // told that this context's connection closed.
            if (!online && FromDeviceId(context.DeviceId) is DeviceContext current && !ReferenceEquals(current, context))
            {
                OnDeviceStatusChanged?.Invoke(context, online);
                return;
            }

            // On a regular connect of a device id already present in the registry, the database
            // receives a disconnect for that id just before the connect.
            if (online && !isConfig && Dratavo.MobiControl.DeploymentServer.Server.Instance.Devices.FindByDeviceId(context.DeviceId) != null)
            {
                using var command = new SqlCommand("landanix_DeviceDisconnect", connection) { CommandType = CommandType.StoredProcedure };

                command.Parameters.AddWithValue("@mcDeviceId", context.DeviceId);
                command.Parameters.AddWithValue("@landanixId", _landanixId);

                await command.ExecuteNonQueryAsync().ConfigureTaskScheduler();
            }

            var procedureName = online ? "landanix_DeviceConnect" : "landanix_DeviceDisconnect";

            using (var command = new SqlCommand(procedureName, connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.AddWithValue("@mcDeviceId", context.DeviceId);
                command.Parameters.AddWithValue("@landanixId", _landanixId);

                if (online)
                {
                    var lvSessions = new List<int>();
                    var configIds = new List<Guid>();

                    if (timeZone.HasValue)
                    {
                        command.Parameters.AddWithValue("@tz", timeZone);
                    }

                    using var reader = await command.ExecuteReaderAsync().ConfigureTaskScheduler();

                    // The first result set holds one row per configuration, with cId parsed as a
                    // Guid. A malformed value makes Guid.Parse throw, so the context is not
                    // updated and the event is not raised.
                    while (await reader.ReadAsync().ConfigureTaskScheduler())
                    {
                        configIds.Add(Guid.Parse(reader.GetString("cId")));
                    }
                    await reader.NextResultAsync().ConfigureTaskScheduler();

                    // The second result set is read from its first column, and non-int values such
                    // as NULL are skipped; for example, rows 5, NULL, 9 give [5, 9].
                    while (await reader.ReadAsync().ConfigureTaskScheduler())
                    {
                        if (reader[0] is int id)
                        {
                            lvSessions.Add(id);
                        }
                    }

                    // These are assigned only after both result sets are read, and they replace
                    // the earlier lists.
                    context.ConfigurationIds.Value = configIds;
                    context.LiveViewSessions.Value = lvSessions;
                }
                else
                {
                    await command.ExecuteNonQueryAsync().ConfigureTaskScheduler();
                }
            }

            OnDeviceStatusChanged?.Invoke(context, online);
        }

        public DeviceContext GetContext(string deviceId)
        {
            return FromDeviceId(deviceId);
        }

        public DeviceContext GetContext(ICommConnection connection)
        {
            return FromConnection(connection);
        }

        public delegate void DeviceStatusChange(DeviceContext context, bool connected);
    }

    static class DeviceContextManagerExtensions
    {
        /// <summary>
        /// This passes Server.Instance.Protocol.Queue.TaskScheduler to Extension's
        /// ConfigureTaskScheduler, or TaskScheduler.Current when there is no server instance. The
        /// Task&lt;T&gt; overload below chooses the same way.
        /// </summary>
        public static Extension.CustomTaskAwaitable ConfigureTaskScheduler(this Task task)
        {
            return task.ConfigureTaskScheduler(Dratavo.MobiControl.DeploymentServer.Server.Instance is null ? TaskScheduler.Current : Dratavo.MobiControl.DeploymentServer.Server.Instance.Protocol.Queue.TaskScheduler);
        }
        public static Extension.CustomTaskAwaitable<T> ConfigureTaskScheduler<T>(this Task<T> task)
        {
            return task.ConfigureTaskScheduler(Dratavo.MobiControl.DeploymentServer.Server.Instance is null ? TaskScheduler.Current : Dratavo.MobiControl.DeploymentServer.Server.Instance.Protocol.Queue.TaskScheduler);
        }
    }
}
