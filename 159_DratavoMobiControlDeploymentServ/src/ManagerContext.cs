using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer
{
    /// <summary>
    /// Represents a manager connection context with associated metadata.
    /// </summary>
    public class ManagerContext : ConnectionContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManagerContext" /> class.
        /// </summary>
        /// <param name="connection">Connection object.</param>
        public ManagerContext(ICommConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// Disconnects the communication connection.
        /// </summary>
        public override void Disconnect()
        {
            // The context leaves the manager pool of Server.Instance before its connection is
            // closed.
            Server.Instance.Managers.Remove(Connection);
            base.Disconnect();
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the host name that originates the request.
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the current view service is processing to.
        /// </summary>
        public int View { get; set; }

        /// <summary>
        /// Gets or sets the total number of users currently connected.
        /// </summary>
        public int UserCount { get; set; }
    }
}
