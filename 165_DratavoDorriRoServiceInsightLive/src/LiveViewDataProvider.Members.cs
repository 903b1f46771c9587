using System;
using System.Data.Common;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    /// <summary>
    /// Names the other pieces use for members the main file holds under other names.
    /// </summary>
    public sealed partial class LiveViewDataProvider
    {
        private const string SessionIdParameterName = SessionIdParameter;
        private const string SavedSessionIdParameterName = SavedSessionIdParameter;
        private const string LiveSessionIdParameterName = SessionIdParameter;

        private string m_connectionString => connectionString;

        private CommandFactory configuration => new CommandFactory(connectionString);

        private Task ExecuteAsync(Func<SqlCommand, Task> query) => ExecuteStoredProcAsync(query);

        /// <summary>
        /// Hands out commands on an opened connection that is closed when the command is disposed.
        /// </summary>
        private sealed class CommandFactory(string connectionString)
        {
            public DbCommand NewCommand()
            {
                var connection = new SqlConnection(connectionString);
                connection.Open();
                var command = connection.CreateCommand();
                command.Disposed += (_, _) => connection.Dispose();
                return command;
            }
        }

        private sealed partial class MenuInfoContext
        {
            public Guid userId;

            public string menuInfo;
        }

        private sealed partial class SavedSessionDeviceSnapshotsQuery
        {
            public int sessionId;

            public string savedSessionDeviceSnapshots;
        }
    }
}
