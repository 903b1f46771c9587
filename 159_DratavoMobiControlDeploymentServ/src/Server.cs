using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.DataTypes.Messages;

namespace Dratavo.MobiControl.DeploymentServer
{
    /// <summary>
    /// Represents a DRATAVO MobiControl Deployment Server that extends the communication service.
    /// </summary>
    public sealed class Server : Service
    {
        /// <summary>
        /// Defines the default port on which the deployment server listens for incoming connections.
        /// </summary>
        public const int DeploymentServerPort = 5494;

        /// <summary>
        /// Initializes a new instance of the <see cref="Server" /> class.
        /// </summary>
        public Server()
            : this(true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Server" /> class.
        /// </summary>
        /// <param name="forceRegisterMessages"> Whether register message to MessageFactory with force or not </param>
        public Server(bool forceRegisterMessages)
        {
            // Only the first server constructed becomes the shared instance; the context classes
            // reach their pools through it, so a later server's contexts would remove themselves
            // from the first server's pools.
            if (Instance == null)
            {
                Instance = this;
            }

            // The same handler is stored as the configuration protocol and exposed as Protocol, so
            // Start, Stop and the cancellation token all act on the handler the service actually
            // uses.
            base.Configuration.Protocol = Protocol = new MessageProtocolHandler { Name = "main" };
            base.Configuration.NetworkStats.SetAsCurrent();
            base.Configuration.Ssl = true;
            // Every incoming connection must present a client certificate; revocation is
            // checked, so a revoked certificate is rejected.
            base.Configuration.RequireClientCertificate = true;
            base.Configuration.CheckCertificateRevocation = true;
            
            Devices = new DeviceConnectionContextPool<DeviceContext>();
            Managers = new ConnectionContextPool<ManagerContext>();
            Consoles = new ConnectionContextPool<ConsoleContext>();
            
            // Registers every message type in the shared data types assembly that has a public
            // parameterless constructor; abstract or constructor-less types are skipped, since the
            // factory must be able to create them.
            foreach (var type in Array.FindAll(typeof(AckErrorMsg).Assembly.GetTypes(), t => t.IsSubclassOf(typeof(Message)) && (t.GetConstructor(Type.EmptyTypes)?.IsPublic ?? false)))
            {
                MessageFactory.Register(type, forceRegisterMessages);
            }

            // Message types defined in this assembly are registered after the shared ones, so with
            // forced registration a local type can take the place of a shared one.
            foreach (var type in Array.FindAll(Assembly.GetExecutingAssembly().GetTypes(), t => t.IsSubclassOf(typeof(Message)) && (t.GetConstructor(Type.EmptyTypes)?.IsPublic ?? false)))
            {
                MessageFactory.Register(type, forceRegisterMessages);
            }

            // Message type numbers are shown by their MessageType name; a number with no enum
            // member yields null.
            MessageTypeAdapter.GetMessageTypeName = type => Enum.GetName(typeof(MessageType), type);
        }

        /// <summary>
        /// Gets or sets the one and only instance of <see cref="Server"/>.
        /// </summary>
        public static Server Instance { get; set; }

        /// <summary>
        /// Gets the device connection context pool.
        /// </summary>
        public DeviceConnectionContextPool<DeviceContext> Devices { get; }

        /// <summary>
        /// Gets the connection context pool for managers.
        /// </summary>
        public ConnectionContextPool<ManagerContext> Managers { get; }

        /// <summary>
        /// Gets the connection context pool for remote consoles.
        /// </summary>
        public ConnectionContextPool<ConsoleContext> Consoles { get; }

        /// <summary>
        /// Gets the message protocol handler used by the deployment server.
        /// </summary>
        public MessageProtocolHandler Protocol { get; }

        /// <summary>
        /// Gets the cancellation token used by the deployment server.
        /// </summary>
        public CancellationToken Cancellation => Protocol.Queue.Cancellation;

        /// <summary>
        /// Starts the deployment service on the specified port.
        /// </summary>
        /// <param name="port">The port number on which the server listens (Default: 5494).</param>
        public void Start(int port = DeploymentServerPort)
        {
            Start(new int[] { port });
        }

        /// <summary>
        /// Starts the deployment service on the specified ports.
        /// </summary>
        /// <param name="ports">An array of port numbers on which the server listens.</param>
        public void Start(int[] ports)
        {
            // Contexts left from a previous run are dropped before listening starts, so lookups
            // never find connections from before the restart.
            Consoles.Clear();
            Managers.Clear();
            Devices.Clear();
            Protocol.Start();
            // Each port is bound on the IPv6 any address, one endpoint per entry; an empty array
            // gives no endpoints.
            base.Start(Array.ConvertAll(ports, port => new IPEndPoint(IPAddress.IPv6Any, port)));
        }

        /// <summary>
        /// Stops the deployment server.
        /// </summary>
        public void Stop()
        {
            // The pools are cleared before stopping without disconnecting their contexts; closing
            // the connections is left to the service stop.
            Consoles.Clear();
            Managers.Clear();
            Devices.Clear();
            base.Stop();
            // The protocol handler is stopped after the listener, so its queue is still running
            // while the base service shuts down.
            Protocol.Stop();
        }

        /// <summary>
        /// Starts a web socket service with the specified service path.
        /// </summary>
        /// <param name="servicePath">The path of the web socket service.</param>
        /// <param name="port">The port number on which the service listens (Default: 443).</param>
        /// <param name="secure">true for wss, otherwise ws (Default: true).</param>
        public void StartWebSocketService(string servicePath, int port = 443, bool secure = true)
        {
            // PulseInterval is in seconds and the service takes milliseconds; for example 30
            // becomes 30000.
            base.StartWebSocketService(servicePath, port, Protocol.PulseInterval * 1000, secure);
        }

        /// <summary>
        /// A reconnectInterval of -1 is passed through unchanged as the default.
        /// </summary>
        public async Task<ICommConnection> ConnectAsync(string host, int port, int reconnectInterval = -1, System.Security.Cryptography.X509Certificates.X509Certificate clientCertificate = null, bool secureConnectionOnly = false)
        {
            return await Extension.ConnectAsync(this, host, port, clientCertificate, secureConnectionOnly, -1, reconnectInterval);
        }

        /// <summary>
        /// Releases any resources used by the deployment server.
        /// </summary>
        /// <param name="disposing">true / false to indicate whether to release managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The shared instance is cleared only when it points at this server, so disposing
                // a second server leaves the first reachable.
                if (Instance == this)
                {
                    Instance = null;
                }

                // Stop runs before the handler and the device pool are disposed, because it still
                // uses both.
                Stop();
                Protocol.Dispose();
                Devices.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
