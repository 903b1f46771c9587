using System;
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer
{
    /// <summary>
    /// Represents a client connection manager.
    /// </summary>
    public sealed class ConnectionManager : IDisposable
    {
        private readonly CommEnvironment _environment;

        /// <summary>
        /// Host names compare without case, so "Host:1" and "host:1" share one pool.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConnectionPool> _hostPorts = new ConcurrentDictionary<string, ConnectionPool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps the remote endpoint text of each taken connection to the pool it came from; Return
        /// uses it to route the connection back.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConnectionPool> _hostEndPoints = new ConcurrentDictionary<string, ConnectionPool>(StringComparer.OrdinalIgnoreCase);
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionManager"/> class.
        /// </summary>
        public ConnectionManager()
        {
            _environment = new CommEnvironment();
            _environment.Configuration.Ssl = true;
            // The default environment uses its own "conn" handler with one to ProcessorCount
            // worker threads, kept apart from the server's "main" handler.
            _environment.Configuration.Protocol = new MessageProtocolHandler
            {
                Name = "conn",
                Queue =
                {
                    MinThreads = 1,
                    MaxThreads = Environment.ProcessorCount,
                    MaxBurstThreads = Environment.ProcessorCount
                },
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionManager"/> class.
        /// </summary>
        /// <param name="environment">The communication environment for sharing between connection managers</param>
        public ConnectionManager(CommEnvironment environment)
        {
            // A shared environment is used as given; its protocol settings are not changed here.
            _environment = environment;
        }

        /// <summary>
        /// Gets or sets the client certificate.
        /// </summary>
        public X509Certificate ClientCertificate { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether the connection should be secured.
        /// </summary>
        public bool SecureConnectionOnly { get; set; } = true;

        /// <summary>
        /// Gets or sets the connect time interval in seconds that indicates how likely it will reconnect automatically when lost its connection.
        /// </summary>
        /// <remarks>
        /// The setting value indicates how likely it will reconnect automatically when lost its connection. If the setting value is 
        /// higher than 3, it will use it as interval seconds between two connect attempts. If the value is less than 3, it will
        /// connect as fast as possible until reaches the counter value, then use the default connect interval (60 seconds). If a
        /// value is set zero,it means never reconnecting.
        /// </remarks>
        public int ConnectInterval { get; set; } = -1;

        /// <summary>
        /// Gets or sets the maximum number of connections in reserve.
        /// </summary>
        public int MaxSize { get; set; }

        /// <summary>
        /// Gets or sets the seconds waiting the connection to complete.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Gets or sets the cancellation token.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Reserves a number of connections of the given host and port.
        /// </summary>
        /// <param name="host">The host name or address of the remote host.</param>
        /// <param name="port">The port number being connected to the remote host.</param>
        /// <param name="reserve">The number of connections reserving to the connection pool.</param>
        /// <returns>An awaitable <see cref="Task" /> instance.</returns>
        public Task Reserve(string host, int port, int reserve)
        {
            string hostPort = $"{host}:{port}";
            // The pool settings are copied when the pool is created, so later changes to MaxSize,
            // Timeout or the certificate do not reach an existing pool.
            ConnectionPool pool = _hostPorts.GetOrAdd(hostPort, k => ConstrctPool(host, port));
            return pool.Reserve(reserve);
        }

        /// <summary>
        /// Takes a connection to the given host and port from the pool.
        /// </summary>
        /// <param name="host">The host name or address of the remote host.</param>
        /// <param name="port">The port number being connected to the remote host.</param>
        /// <returns>An instance of <see cref="ICommConnection" />.</returns>
        public async Task<ICommConnection> TakeAsync(string host, int port)
        {
            var hostPort = $"{host}:{port}";
            var pool = _hostPorts.GetOrAdd(hostPort, k => ConstrctPool(host, port));
            var connection = await pool.TakeAsync();
            // Only a live connection is recorded by endpoint; a failed or null connection is still
            // returned to the caller.
            if (connection?.DataLink?.IsConnected == true)
            {
                var hostEndPoint = connection.DataLink.RemoteEndPoint?.ToString();
                if (!string.IsNullOrEmpty(hostEndPoint))
                {
                    // The last pool to hand out a connection to an endpoint wins if two host names
                    // resolve to the same address.
                    _hostEndPoints[hostEndPoint] = pool;
                }
            }
            return connection;
        }

        /// <summary>
        /// Returns a connection to the pool.
        /// </summary>
        /// <param name="connection">The expected returning connection.</param>
        public void Return(ICommConnection connection)
        {
            if (connection?.DataLink?.IsConnected == true)
            {
                var hostEndPoint = connection.DataLink.RemoteEndPoint?.ToString();
                // A connection with no known pool is closed rather than kept; a connection that is
                // already down is simply dropped.
                if (_hostEndPoints.TryGetValue(hostEndPoint, out ConnectionPool pool))
                {
                    pool.Return(connection);
                }
                else
                {
                    connection.Disconnect();
                }
            }
        }

        /// <summary>
        /// Cleanup the connections from the pool.
        /// </summary>
        public void Cleanup()
        {
            // Each pool disconnects its queued connections and unhooks its close handler before
            // both maps are emptied.
            foreach (var pool in _hostPorts)
            {
                pool.Value.Cleanup();
            }

            _hostPorts.Clear();
            _hostEndPoints.Clear();
        }

        /// <summary>
        /// Releases any resources used by the connection manager.
        /// </summary>
        public void Dispose()
        {
            Cleanup();
        }

        private ConnectionPool ConstrctPool(string host, int port)
        {
            // The pool takes this manager's settings as they are at the moment it is first
            // requested.
            return new ConnectionPool(_environment, host, port, ConnectInterval, ClientCertificate, SecureConnectionOnly)
            {
                MaxSize = MaxSize,
                Timeout = Timeout,
                CancellationToken = CancellationToken
            };
        }
    }
}
