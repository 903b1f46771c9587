using System;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer
{
    /// <summary>
    /// Represents a connection context with associated metadata.
    /// </summary>
    public class ConnectionContext
    {
        /// <summary>
        /// The connection time is taken in UTC once, when the context is created, and never
        /// changes.
        /// </summary>
        private readonly DateTime _connectedTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionContext" /> class with the specified communication connection.
        /// </summary>
        /// <param name="connection">The communication connection.</param>
        public ConnectionContext(ICommConnection connection)
        {
            Connection = connection;
            _connectedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Gets the associated <see cref="ICommConnection" /> instance.
        /// </summary>
        public ICommConnection Connection { get; private set; }

        /// <summary>
        /// Gets the time when this connection was made.
        /// </summary>
        public DateTime ConnectedTime => _connectedTime;

        /// <summary>
        /// Disconnects the communication connection.
        /// </summary>
        public virtual void Disconnect()
        {
            Connection.Disconnect();
        }
    }
}
