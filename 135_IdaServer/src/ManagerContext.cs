/*
 * Represents a manager connection. Init reuses the context already linked to a connection, or
 * creates one, links it through UserContext and adds it to Server.Instance.Managers. Validate then
 * checks a server id with the landanix_CheckXds stored procedure, using the connection string the
 * static constructor reads once.
 */
using System;

using Ida.Server;
using Ida.Server.Common;
using Ida.Server.Logging;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

using Dratavo.Comm.Protocol;

namespace Ida.Server
{
    sealed class ManagerContext : Dratavo.MobiControl.DeploymentServer.ManagerContext
    {
        readonly static ILogger Logger;

        static string connectionString;

        /// <summary>
        /// Runs once, on first use of the type. If reading the configuration throws, every later
        /// use of the type throws TypeInitializationException.
        /// </summary>
        static ManagerContext()
        {
            Logger = ApplicationLogging.CreateLogger<ManagerContext>();
            connectionString = Utils.Container.GetService<IConfigurationService>().Get().GlobalConfiguration["sqlConnectionString"];
        }

        public static ManagerContext FromConnection(ICommConnection connection)
        {
            return connection == null ? null : (connection.UserContext as ManagerContext ?? Dratavo.MobiControl.DeploymentServer.Server.Instance.Managers.Find(connection) as ManagerContext);
        }

        public static ManagerContext Init(ICommConnection connection)
        {
            var context = FromConnection(connection);
            if (context == null)
            {
                context = new ManagerContext(connection);
                Dratavo.MobiControl.DeploymentServer.Server.Instance.Managers.Add(context);
            }

            return context;
        }

        ManagerContext(ICommConnection connection) : base(connection)
        {
            ArgumentNullException.ThrowIfNull(connection);
            // Setting UserContext lets FromConnection find this context directly, without
            // searching Managers.
            connection.UserContext = this;
        }

        public bool IsValidated { get; private set; }

        /// <summary>
        /// IsValidated starts at Server.DisableAuthentication, so any failure leaves it at that
        /// flag. The inner catch takes only SqlException. A NULL scalar makes the bool cast throw,
        /// and the outer catch logs that instead.
        /// </summary>
        public void Validate(Guid serverId)
        {
            IsValidated = Server.DisableAuthentication;

            using var conn = new SqlConnection(connectionString);
            try
            {
                conn.Open();

                try
                {
                    using var command = new SqlCommand("landanix_CheckXds", conn) { CommandType = System.Data.CommandType.StoredProcedure };

                    command.Parameters.AddWithValue("@HostId", serverId);
                    IsValidated = (bool)command.ExecuteScalar() || Server.DisableAuthentication;
                }
                catch (SqlException ex)
                {
                    Logger.LogError(ex, "Error Generated.");
                }
                finally
                {
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error Generated.");
            }
        }
    }
}
