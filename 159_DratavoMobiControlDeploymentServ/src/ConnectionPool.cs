using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;

namespace Dratavo.MobiControl.DeploymentServer
{
    /// <summary>
    /// Represents a connection pool to the given host and port.
    /// </summary>
    public sealed class ConnectionPool : IDisposable
    {
        /// <summary>
        /// Wait in milliseconds, 10 seconds, before reserving again after a reserved connection
        /// closes or a reservation falls short.
        /// </summary>
        private const int AutomicReconnectDelay = 10000;

        /// <summary>
        /// Contains the connecting procedure for the connection pool.
        /// </summary>
        private readonly Func<Task<ICommConnection>> _connectAsync;

        private readonly CommEnvironment _environment;

        /// <summary>
        /// Contains the queue of connections objects.
        /// </summary>
        private readonly ConcurrentQueue<ICommConnection> _queue;

        /// <summary>
        /// Indicates whether the pool has been setup to reserve new connections.
        /// </summary>
        private bool _reservable;

        /// <summary>
        /// Contains the reserving count of connections to the pool.
        /// </summary>
        private int _reservedCount;

        /// <summary>
        /// Indicates whether reservation thread is running.
        /// </summary>
        private int _threadRunning;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionPool"/> class.
        /// </summary>
        /// <param name="connectAsync">The delegate to connect a new connection.</param>
        public ConnectionPool(Func<Task<ICommConnection>> connectAsync)
        {
            // Connections are opened only through this delegate; null is rejected at construction.
            _connectAsync = connectAsync ?? throw new ArgumentNullException(nameof(connectAsync));
            _queue = new ConcurrentQueue<ICommConnection>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionPool"/> class that connects to the given host and port.
        /// </summary>
        /// <param name="environment">The communication environment the connections are opened in.</param>
        /// <param name="host">The host name or address of the remote host.</param>
        /// <param name="port">The port number being connected to the remote host.</param>
        /// <param name="connectInterval">The seconds between two connect attempts of one connection; 0 or less tries once.</param>
        /// <param name="clientCertificate">The client certificate.</param>
        /// <param name="secureConnectionOnly">Whether only secured connections are opened.</param>
        public ConnectionPool(CommEnvironment environment, string host, int port, int connectInterval, X509Certificate clientCertificate, bool secureConnectionOnly)
            : this(() => environment.ConnectAsync(host, port, clientCertificate, secureConnectionOnly, -1, connectInterval))
        {
            _environment = environment;
        }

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
        /// Reserves a number of connections.
        /// </summary>
        /// <param name="count">The number of connections to reserve in queue.</param>
        /// <returns>An awaitable <see cref="Task" /> instance.</returns>
        public async Task Reserve(int count)
        {
            // A MaxSize of zero or less means no limit; otherwise the request is capped, for
            // example 8 with MaxSize 5 reserves 5.
            if (MaxSize > 0)
            {
                count = Math.Min(count, MaxSize);
            }
            
            if (!_reservable)
            {
                // The close handler is hooked only if the environment uses a
                // MessageProtocolHandler; without one, dropped connections are never replaced
                // automatically.
                if (_environment?.Configuration?.Protocol is MessageProtocolHandler protocol)
                {
                    _reservable = true;
                    protocol.OnConnectionClosed += OnConnectionClosed;
                }
            }
            
            // A new count replaces the old target and does not add to it.
            _reservedCount = count;
            await TryToReserve();
        }

        private void OnConnectionClosed(object sender, IConnection connection)
        {
            // A new reservation starts only if the closed link belongs to a queued connection;
            // closes of other connections are ignored.
            foreach (var message in _queue)
            {
                if (ReferenceEquals(message.DataLink, connection))
                {
                    _ = TryToReserveAgain();
                    return;
                }
            }
        }

        private async Task TryToReserveAgain()
        {
            try
            {
                if (AutomicReconnectDelay > 0)
                {
                    // Cancelling the token stops the delay, and the cancellation is swallowed
                    // below so the fire-and-forget task never faults.
                    await Task.Delay(AutomicReconnectDelay, CancellationToken);
                }
                await TryToReserve();
            }
            catch (TaskCanceledException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Cleanup the connections from the reservation queue.
        /// </summary>
        public void Cleanup()
        {
            if (_reservable)
            {
                // The handler is removed before the queue is emptied, so the disconnects below do
                // not trigger a new reservation.
                if (_environment?.Configuration?.Protocol is MessageProtocolHandler protocol)
                {
                    protocol.OnConnectionClosed -= OnConnectionClosed;
                }
            }
            _reservable = false;
            _reservedCount = 0;
            while (_queue.TryDequeue(out var connection))
            {
                // Every queued connection is closed, and the reservation target drops to zero so
                // nothing refills the queue.
                connection.Disconnect();
            }
        }

        /// <summary>
        /// Takes a connection from the reservation queue.
        /// </summary>
        /// <returns>An awaitable <see cref="Task" /> instance with a result that is an instance of a <see cref="ICommConnection" />.</returns>
        public Task<ICommConnection> TakeAsync()
        {
            // Dead connections met while dequeuing are dropped; each take starts a refill so the
            // reserve stays at its target.
            while (_queue.TryDequeue(out var connection))
            {
                if (connection.DataLink?.IsConnected == true)
                {
                    _ = TryToReserve();
                    return Task.FromResult(connection);
                }
            }

            _ = TryToReserve();
            // With an empty queue a fresh connection is opened and limited by Timeout; null comes
            // back if the delegate returns no task.
            return _connectAsync()?.TimeoutWait(Timeout, CancellationToken);
        }

        /// <summary>
        /// Returns the connection to the reservation queue.
        /// </summary>
        /// <param name="connection">The connection that's expected to be returned.</param>
        public void Return(ICommConnection connection)
        {
            if (connection?.DataLink?.IsConnected == true)
            {
                // Room is checked against the queued count; at MaxSize the returned connection is
                // closed instead.
                if (MaxSize <= 0 || MaxSize > _queue.Count)
                {
                    // Should enable pulse to keep the connection because it's the pending connect.
                    connection.EnablePeerPulse(true);
                    _queue.Enqueue(connection);
                }
                else
                {
                    connection.Disconnect();
                }
            }
        }

        private async Task TryToReserve()
        {
            // A second caller returns at once while a pass is running, so passes never overlap or
            // open extra connections.
            if (Interlocked.CompareExchange(ref _threadRunning, 1, 0) != 0)
            {
                return;
            }

            int connected = 0;
            foreach (var task in _queue)
            {
                if (task.DataLink?.IsConnected == true)
                {
                    ++connected;
                }
            }

            // Only live queued connections count; for example a target of 5 with 3 live opens 2
            // more. A negative result opens none.
            int remain = _reservedCount - connected;
            Log.Info($"ConnectionPool: Current {connected} connection(s), reserve {remain} connection(s)");

            var tasks = new List<Task>();
            connected = 0;
            for (int i = 0; i < remain; ++i)
            {
                var task = _connectAsync();
                if (task != null)
                {
                    tasks.Add(task.ContinueWith(t => 
                    {
                        // Result rethrows if the connect failed; that fault surfaces in WhenAll
                        // and ends up in the catch below.
                        var link = t.Result;
                        if (link?.DataLink?.IsConnected == true) 
                        {
                            Interlocked.Increment(ref connected);
                            _queue.Enqueue(link);
                            if (Volatile.Read(ref _reservedCount) == 0)
                            {
                                while (_queue.TryDequeue(out var stale))
                                {
                                    stale.Disconnect();
                                }
                            }
                        }
                    }));
                }
            }
            try
            {
                // Timeout or cancellation ends the wait, but connections that finish later are
                // still queued by their continuations.
                await Task.WhenAll(tasks).TimeoutWait(Timeout, CancellationToken);
                Log.Info($"ConnectionPool: {connected} connection(s) reserved");
            }
            catch (Exception)
            {
            }
            // The running flag is cleared before the retry is scheduled, so the delayed retry can
            // start a new pass.
            _threadRunning = 0;
            // A shortfall is retried after the reconnect delay until the target is met or the
            // token is cancelled.
            if (connected < remain)
            {
                if (!CancellationToken.IsCancellationRequested)
                {
                    _ = TryToReserveAgain();
                }
            }
        }

        /// <summary>
        /// Releases any resources used by the connection pool.
        /// </summary>
        public void Dispose()
        {
            Cleanup();
        }
    }
}
