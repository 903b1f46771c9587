using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.Tunnelling;

namespace Dratavo.Comm
{
    /// <summary>
    /// A client holding one TLS comm connection to a server, with waits for messages of a type
    /// and the tunnel traffic of the connection.
    /// </summary>
    public partial class CommClient : CommEnvironment
    {
        private readonly ConcurrentDictionary<int, ConcurrentQueue<TaskCompletionSource<Message>>> _waits = new();
        private ICommConnection _connection;

        public CommClient()
        {
            Configuration.Ssl = true;
            Protocol.Queue.UseSynchronizationContext = true;
            Protocol.Queue.Preprocessor += OnMessage;
            Protocol.Start();
        }

        private MessageProtocolHandler Protocol => (MessageProtocolHandler)Configuration.Protocol;

        public MessageQueue Queue => Protocol.Queue;

        /// <summary>
        /// Gets the link of the connection, or null before one is made.
        /// </summary>
        public IConnection DataLink => _connection?.DataLink;

        public TunnelConnection TunnelConnection { get; private set; }

        /// <summary>
        /// Connects to the server, showing the client certificate.
        /// </summary>
        /// <returns>True once connected.</returns>
        public async Task<bool> ConnectAsync(string host, int port, X509Certificate2 clientCertificate)
        {
            _connection = await ConnectAsync(host, port, clientCertificate, true).ConfigureAwait(false);
            TunnelConnection = new TunnelConnection(_connection);
            return _connection.DataLink.IsConnected;
        }

        public void Send(Message message)
        {
            (_connection ?? throw new InvalidOperationException("Not connected.")).Send(message);
        }

        /// <summary>
        /// Waits for the next received message of the given type; null when none comes in time.
        /// </summary>
        public async Task<Message> WaitMessageAsync(int messageType, int timeoutMilliseconds)
        {
            var wait = new TaskCompletionSource<Message>(TaskCreationOptions.RunContinuationsAsynchronously);
            _waits.GetOrAdd(messageType, _ => new ConcurrentQueue<TaskCompletionSource<Message>>()).Enqueue(wait);
            if (await Task.WhenAny(wait.Task, Task.Delay(timeoutMilliseconds)).ConfigureAwait(false) != wait.Task)
            {
                wait.TrySetResult(null);
            }

            return await wait.Task.ConfigureAwait(false);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                Protocol.Stop();
            }
        }

        private void OnMessage(Message message)
        {
            if (_waits.TryGetValue(message.Type, out var waits))
            {
                while (waits.TryDequeue(out var wait))
                {
                    if (wait.TrySetResult(message))
                    {
                        return;
                    }
                }
            }
        }
    }
}
