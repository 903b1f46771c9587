using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Comm.Protocol
{
    /// <summary>
    /// Keeps one connection open to each added server and reconnects it when it drops.
    /// </summary>
    /// <remarks>
    /// After a failed attempt or a drop the next attempt waits <see cref="DelayMilliseconds"/>,
    /// doubled for each failure in a row up to <see cref="DelayMaxIncrementTimes"/> times. A server
    /// with several end points is tried at each in turn.
    /// </remarks>
    public class ServerConnectionManager : IDisposable
    {
        private readonly ConcurrentDictionary<int, ServerEntry> _servers = new ConcurrentDictionary<int, ServerEntry>();
        private volatile bool _started;

        /// <summary>
        /// Initializes a manager with an environment of its own.
        /// </summary>
        public ServerConnectionManager()
            : this(new CommEnvironment())
        {
        }

        /// <summary>
        /// Initializes a manager that connects through the given environment, sharing its settings
        /// and protocol handler.
        /// </summary>
        public ServerConnectionManager(CommEnvironment environment)
        {
            Environment = environment ?? throw new ArgumentNullException(nameof(environment));
        }

        public CommEnvironment Environment { get; }

        public MessageProtocolHandler Protocol => Environment.Configuration.Protocol as MessageProtocolHandler;

        /// <summary>
        /// Gets or sets a value indicating whether only TLS links are opened.
        /// </summary>
        public bool SecureConnectionOnly { get; set; }

        public int DelayMilliseconds { get; set; } = 1000;

        public int DelayMaxIncrementTimes { get; set; } = 3;

        /// <summary>
        /// Gets or sets the time one connect attempt may take.
        /// </summary>
        public int TimeoutMilliseconds { get; set; } = 10000;

        /// <summary>
        /// Raised when a connection to a server opened.
        /// </summary>
        public event EventHandler<ICommConnection> OnConnected;

        /// <summary>
        /// Raised when a connection to a server closed; the server id of the connection can still
        /// be looked up while the handlers run.
        /// </summary>
        public event EventHandler<ICommConnection> OnDisconnected;

        public void AddServer(int id, string name, string host, int port, X509Certificate clientCertificate = null)
        {
            AddServer(id, name, new[] { (host, port) }, clientCertificate);
        }

        /// <summary>
        /// Adds a server, replacing one with the same id; once started the manager connects to it
        /// at once.
        /// </summary>
        public void AddServer(int id, string name, (string DnsName, int Port)[] endPoints, X509Certificate clientCertificate = null)
        {
            var server = new ServerEntry(id, name, endPoints, clientCertificate);
            RemoveServer(id);
            _servers[id] = server;
            if (_started)
            {
                server.Run = KeepConnectedAsync(server);
            }
        }

        /// <summary>
        /// Removes a server and closes its connection.
        /// </summary>
        public void RemoveServer(int id)
        {
            if (_servers.TryRemove(id, out var server))
            {
                server.Stop();
            }
        }

        public ICommConnection GetConnection(int serverId)
        {
            return _servers.TryGetValue(serverId, out var server) ? server.Connection : null;
        }

        /// <summary>
        /// Gets the id of the server a link belongs to, or -1.
        /// </summary>
        public int GetServerIdByConnection(IConnection connection)
        {
            foreach (var server in _servers.Values)
            {
                if (server.Connection?.DataLink == connection)
                {
                    return server.Id;
                }
            }

            return -1;
        }

        public bool IsConnected(int serverId)
        {
            return GetConnection(serverId)?.DataLink?.IsConnected == true;
        }

        /// <summary>
        /// Starts connecting to every server added so far and to those added later.
        /// </summary>
        public void Start()
        {
            _started = true;
            Protocol?.Start();
            foreach (var server in _servers.Values)
            {
                server.Run ??= KeepConnectedAsync(server);
            }
        }

        /// <summary>
        /// Closes every connection and stops reconnecting; the servers stay added.
        /// </summary>
        public void Stop()
        {
            _started = false;
            foreach (var server in _servers.Values)
            {
                server.Stop();
                _servers[server.Id] = new ServerEntry(server.Id, server.Name, server.EndPoints, server.ClientCertificate);
            }
        }

        public void Dispose()
        {
            Stop();
            GC.SuppressFinalize(this);
        }

        private async Task KeepConnectedAsync(ServerEntry server)
        {
            int failures = 0;
            int next = 0;
            var stopping = server.Cancellation.Token;
            while (!stopping.IsCancellationRequested)
            {
                var (host, port) = server.EndPoints[next++ % server.EndPoints.Length];
                try
                {
                    var connection = await Environment.ConnectAsync(host, port, server.ClientCertificate, SecureConnectionOnly, TimeoutMilliseconds).ConfigureAwait(false);
                    var closed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                    EventHandler<IConnection> onClosed = (_, link) =>
                    {
                        if (link == connection.DataLink)
                        {
                            closed.TrySetResult();
                        }
                    };
                    Protocol.OnConnectionClosed += onClosed;
                    try
                    {
                        server.Connection = connection;
                        bool open = !stopping.IsCancellationRequested && connection.DataLink.IsConnected;
                        if (open)
                        {
                            failures = 0;
                            Log.Info("{0}: Connected to server {1} ({2}).", connection, server.Id, server.Name);
                            Raise(OnConnected, connection);
                        }

                        using (stopping.Register(connection.Disconnect))
                        {
                            if (!connection.DataLink.IsConnected)
                            {
                                closed.TrySetResult();
                            }

                            await closed.Task.ConfigureAwait(false);
                        }

                        if (open)
                        {
                            Log.Info("{0}: Disconnected from server {1} ({2}).", connection, server.Id, server.Name);
                            Raise(OnDisconnected, connection);
                        }
                    }
                    finally
                    {
                        Protocol.OnConnectionClosed -= onClosed;
                        server.Connection = null;
                    }
                }
                catch (Exception ex) when (ex is not ObjectDisposedException)
                {
                    Log.Warning("{0}:{1}: Connecting to server {2} failed: {3}", host, port, server.Id, ex.Message);
                    failures++;
                }

                try
                {
                    await Task.Delay(DelayMilliseconds << Math.Min(failures, Math.Max(DelayMaxIncrementTimes, 0)), stopping).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        private void Raise(EventHandler<ICommConnection> handler, ICommConnection connection)
        {
            try
            {
                handler?.Invoke(this, connection);
            }
            catch (Exception ex)
            {
                Log.Error("{0}: Error in a connection handler: {1}", connection, ex);
            }
        }

        private sealed class ServerEntry(int id, string name, (string DnsName, int Port)[] endPoints, X509Certificate clientCertificate)
        {
            public int Id { get; } = id;

            public string Name { get; } = name;

            public (string DnsName, int Port)[] EndPoints { get; } = endPoints;

            public X509Certificate ClientCertificate { get; } = clientCertificate;

            public CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();

            public ICommConnection Connection { get; set; }

            public Task Run { get; set; }

            public void Stop()
            {
                Cancellation.Cancel();
                Connection?.Disconnect();
            }
        }
    }
}
