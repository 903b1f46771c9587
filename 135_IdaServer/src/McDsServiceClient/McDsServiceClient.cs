/*
 * Connects to DS servers on demand and runs file transfers through them, keeping one live
 * DsServerContext per server name. GetDsServerContext resolves a device's server through the
 * client from mMobiControlClientProvider and hands any new server to the ServerConnectionManager.
 * It then waits up to CONNECTION_DELAY_MSEC for OnConnectedEventHandler to register and store a
 * context, which also cancels the wait early. StartFileTransfer and CancelFileTransfer use that
 * context and record each session against it. NotifyFileTransfer and OnDisconnectedEventHandler
 * clear those records and raise FileTransferProgress when a transfer ends or its server drops. The
 * shared maps are concurrent because both request methods and connection-manager events touch
 * them.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Ida.Server.Utils;

using Microsoft.Extensions.Logging;

using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.Integration.DorriRo.RPC;
using Dratavo.MobiControl.Integration.DorriRo.RPC.Model;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

namespace Ida.Server.McDsServiceClient
{
    internal class McDsServiceClient : IMcDsServiceClient, IXSightCommands, IDisposable
    {
        private bool mIsDisposed;
        private readonly ILogger<McDsServiceClient> mLogger;
        private readonly ServerConnectionManager mServerConnectionManager;
        private readonly MobiControlClientProvider mMobiControlClientProvider;
        private readonly IDsClientCertificateProvider mDsClientCertificateProvider;

        /// <summary>
        /// Maps ids allocated in GetDsServerContext back to server names, because connection events
        /// only yield a server id; an id missing here makes OnConnectedEventHandler drop the
        /// connection.
        /// </summary>
        private readonly ConcurrentDictionary<int, string> mServerIdToNameMap = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Records each name already handed to the connection manager; nothing in this class
        /// removes an entry, so TryAdd lets a name reach AddServer at most once per instance.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> mServerNameToIdMap = new ConcurrentDictionary<string, int>();
        /// <summary>
        /// Registered contexts keyed by server name; only OnConnectedEventHandler adds them, and
        /// OnDisconnectedEventHandler removes them per server.
        /// </summary>
        private readonly ConcurrentDictionary<string, DsServerContext> mServerServices = new ConcurrentDictionary<string, DsServerContext>();
        /// <summary>
        /// Links each transfer's sessionId to the context it started on, so cancel and completion
        /// can find it without another device lookup.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DsServerContext> mSessionContexts = new ConcurrentDictionary<Guid, DsServerContext>();

        /// <summary>
        /// At most one pending connection wait per server name; OnConnectedEventHandler cancels it
        /// so waiting callers of GetDsServerContext wake before the full delay.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> mServerCtsMap = new ConcurrentDictionary<string, CancellationTokenSource>();

        /// <summary>
        /// Last allocated server id; Interlocked.Increment makes the first id 1 and keeps ids
        /// unique across concurrent callers.
        /// </summary>
        private int mNextId;

        /// <summary>
        /// Longest wait for a new connection before GetDsServerContext returns whatever context
        /// exists, possibly none.
        /// </summary>
        private const int CONNECTION_DELAY_MSEC = 2000;

        /// <summary>
        /// Used when a server address has no port part or the part is not an integer.
        /// </summary>
        private const int CONNECTION_DEFAULT_PORT_NUMBER = 5494;

        /// <summary>
        /// Raised for each progress notice accepted by NotifyFileTransfer, and with UnknownError
        /// status for each open session when its server disconnects.
        /// </summary>
        public event EventHandler<FileTransferProgress> FileTransferProgress;

        public McDsServiceClient(ILogger<McDsServiceClient> logger, MobiControlClientProvider mobiControlClientProvider, IDsClientCertificateProvider dsClientCertificateProvider)
        {
            mLogger = logger ?? throw new ArgumentNullException(nameof(logger));
            mMobiControlClientProvider = mobiControlClientProvider ?? throw new ArgumentNullException(nameof(mobiControlClientProvider));
            mDsClientCertificateProvider = dsClientCertificateProvider ?? throw new ArgumentNullException(nameof(dsClientCertificateProvider));
            // The manager is created and started here, so servers added later by
            // GetDsServerContext are served by a running manager.
            mServerConnectionManager = CreateManager();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Every failure surfaces as FileTransferFailedException: DSConnectionFailed when no
        /// context is obtained, DSErrorReturned when the DS call throws or reports a status other
        /// than InProgress.
        /// </summary>
        public async Task<Guid> StartFileTransfer(string deviceId, Guid sessionId, string srcPath, string dstPath, bool isUpload)
        {
            mLogger.LogDebug("File transfer requested for device {DeviceId}, session {SessionId}", deviceId, sessionId);

            DsServerContext serverContext;

            try
            {
                serverContext = await GetDsServerContext(deviceId).ConfigureAwait(false);
                if (serverContext == null)
                {
                    mLogger.LogError("Failed to get DS server interface");
                    throw new FileTransferFailedException(ErrorCode.DSConnectionFailed, HttpStatusCode.InternalServerError, "Failed to connect to DS");
                }
            }
            catch (Exception exception)
            {
                mLogger.LogError(exception, "Failed to get DS server interface: got exception");
                throw new FileTransferFailedException(ErrorCode.DSConnectionFailed, HttpStatusCode.InternalServerError, "Failed to connect to DS");
            }

            try
            {
                // ExternalTransferId carries sessionId so later notices can be matched back to
                // this session in NotifyFileTransfer; isUpload true targets the device, false the
                // backend.
                FileTransferRequest request = new FileTransferRequest
                {
                    Destination = isUpload ? FileTransferDestination.Device : FileTransferDestination.Backend,
                    DeviceId = deviceId,
                    SourcePath = srcPath,
                    DestinationPath = dstPath,
                    ExternalTransferId = sessionId.ToString(),
                };

                FileTransferResponse response = serverContext.DsClient.StartFileTransfer(request);
                if (response.Status != FileTransferStatus.InProgress)
                {
                    // This exception is caught by the handler below and replaced by one with the
                    // generic message, so the status text reaches only the log.
                    throw new FileTransferFailedException(ErrorCode.DSErrorReturned, HttpStatusCode.InternalServerError, $"Got error from DS: status = {response.Status}");
                }

                // The session is recorded only after the DS accepted the transfer, so a rejected
                // request leaves nothing to clean up.
                serverContext.Sessions.Add(sessionId);
                mSessionContexts.TryAdd(sessionId, serverContext);

                // This DS-side id differs from sessionId; CancelFileTransfer sends its dsSessionId
                // argument to the DS, so callers must keep this value.
                return response.TransferId;
            }
            catch (Exception exception)
            {
                mLogger.LogError(exception, "Failed to execute TransferFile(): got exception");
                throw new FileTransferFailedException(ErrorCode.DSErrorReturned, HttpStatusCode.InternalServerError, "Got error from DS");
            }
        }

        public async Task CancelFileTransfer(string deviceId, Guid sessionId, Guid dsSessionId)
        {
            mLogger.LogDebug("File transfer cancel requested for device {DeviceId}, session {SessionId} DS session {SessionId}", deviceId, sessionId, dsSessionId);

            DsServerContext serverContext;

            try
            {
                // Removing the mapping first forgets the session even if cancelling later fails;
                // with no mapping, as after completion or disconnect, the context is found again
                // from the device.
                if (!mSessionContexts.TryRemove(sessionId, out serverContext))
                {
                    serverContext = await GetDsServerContext(deviceId).ConfigureAwait(false);
                }

                if (serverContext == null)
                {
                    mLogger.LogError("Failed to get DS server interface");
                    throw new FileTransferFailedException(ErrorCode.DSConnectionFailed, HttpStatusCode.InternalServerError, "Failed to connect to DS");
                }
            }
            catch (Exception exception)
            {
                mLogger.LogError(exception, "Failed to get DS server interface: got exception");
                throw new FileTransferFailedException(ErrorCode.DSConnectionFailed, HttpStatusCode.InternalServerError, "Failed to connect to DS");
            }

            try
            {
                serverContext.Sessions.Remove(sessionId);

                FileTransferStatus response = serverContext.DsClient.CancelFileTransfer(dsSessionId);
                // Only Ok counts as success; as in StartFileTransfer, the exception thrown here is
                // rewrapped by the catch below with the generic message.
                if (response != FileTransferStatus.Ok)
                {
                    mLogger.LogError("Failed to cancel file transfer: DS returned {Res}", response);
                    throw new FileTransferFailedException(ErrorCode.DSErrorReturned, HttpStatusCode.InternalServerError, $"Got error from DS: status = {response}");
                }
            }
            catch (Exception exception)
            {
                mLogger.LogError(exception, "Failed to execute CancelFileTransfer(): got exception");
                throw new FileTransferFailedException(ErrorCode.DSErrorReturned, HttpStatusCode.InternalServerError, "Got error from DS");
            }
        }

        /// <summary>
        /// Returns Ok once the event has been raised, and UnknownError for a null report or when a
        /// subscriber throws.
        /// </summary>
        public FileTransferStatus NotifyFileTransfer(FileTransferProgress transferProgress)
        {
            if (transferProgress == null)
            {
                return FileTransferStatus.UnknownError;
            }

            try
            {
                // Any status other than InProgress is treated as final and drops the session
                // mapping; an ExternalTransferId that is not a Guid skips this cleanup but still
                // raises the event.
                if (transferProgress.Status != FileTransferStatus.InProgress)
                {
                    if (Guid.TryParse(transferProgress.ExternalTransferId, out Guid sessionId))
                    {
                        if (mSessionContexts.TryRemove(sessionId, out DsServerContext serverContext))
                        {
                            serverContext.Sessions.Remove(sessionId);
                        }
                    }
                }

                FileTransferProgress?.Invoke(this, transferProgress);

                return FileTransferStatus.Ok;
            }
            catch (Exception exception)
            {
                mLogger.LogError(exception, "Exception caught when invoking FileTransferProgress event");
                return FileTransferStatus.UnknownError;
            }
        }

        /// <summary>
        /// Handlers are attached before Start so that connection events raised once the manager
        /// runs reach them.
        /// </summary>
        private ServerConnectionManager CreateManager()
        {
            ServerConnectionManager manager = new ServerConnectionManager
            {
                Environment = { Configuration = { Ssl = true } },
                SecureConnectionOnly = true,
                DelayMaxIncrementTimes = 3,
                Protocol = { PulseInterval = 60 },
            };

            manager.OnConnected += OnConnectedEventHandler;
            manager.OnDisconnected += OnDisconnectedEventHandler;

            manager.Start();

            return manager;
        }

        private void OnConnectedEventHandler(object sender, ICommConnection commConnection)
        {
            mLogger.LogInformation("Connected to MobiControl DS: {Address}", commConnection.DataLink.RemoteEndPointAsString);

            // The id resolves to a name only because GetDsServerContext fills mServerIdToNameMap
            // before calling AddServer.
            int serverId = mServerConnectionManager.GetServerIdByConnection(commConnection.DataLink);

            if (!mServerIdToNameMap.TryGetValue(serverId, out string serverName))
            {
                mLogger.LogError("Failed to resolve DS server by ID ({Id})", serverId);
                commConnection.Disconnect();

                return;
            }

            try
            {
                // A null Register response throws, and like any failure in this block it is only
                // logged: no context is stored, the CTS stays uncancelled, and waiters time out.
                IMobiControlCommands channel = ServiceChannelFactory.CreateChannel<IMobiControlCommands>(commConnection, false);
                RegisterRequest request = new RegisterRequest
                {
                    ServerId = "ServerId",
                    ServerVersion = "1.2.3.4",
                };
                RegisterResponse response = channel.Register(request)
                        ?? throw new InvalidOperationException("Null register response from server");

                mLogger.LogInformation("Registered at MobiControl DS {Name} / {Address} ({ServerId}, {ServerVersion})", serverName, commConnection.DataLink.RemoteEndPointAsString, response.ServerName, response.ServerVersion);

                DsServerContext serverContext = new DsServerContext(serverId, channel, commConnection);
                // A context failing ValidateConnection is never stored, so its waiters also run
                // out the delay and get null.
                if (!serverContext.ValidateConnection())
                {
                    mLogger.LogError("Invalid connection: {ServerId}", serverId);
                    commConnection.Disconnect();

                    return;
                }

                // The indexer replaces any earlier context for this name, and cancelling
                // afterwards wakes waiters only once the new context is visible.
                mServerServices[serverName] = serverContext;

                if (mServerCtsMap.TryGetValue(serverName, out var cts))
                {
                    cts.Cancel();
                }
            }
            catch (Exception exception)
            {
                mLogger.LogError(exception, "Failed to register DS client: got exception");
            }
        }

        /// <summary>
        /// Relies on commConnection.UserContext holding the DsServerContext; without it, or without
        /// a known name, the event is only logged.
        /// </summary>
        private void OnDisconnectedEventHandler(object sender, ICommConnection commConnection)
        {
            DsServerContext serverContext = commConnection.UserContext as DsServerContext;

            if (serverContext == null || !mServerIdToNameMap.TryGetValue(serverContext.ServerId, out string serverName))
            {
                mLogger.LogError("Disconnected from MobiControl DS at {Address}", commConnection.DataLink.RemoteEndPointAsString);
                return;
            }

            mLogger.LogError("Disconnected from MobiControl DS {Name}: {Address}", serverName, commConnection.DataLink.RemoteEndPointAsString);

            // Sessions are failed only when this call removed the context, so a repeated
            // disconnect for the same server raises no duplicate notices.
            if (mServerServices.TryRemove(serverName, out var _))
            {
                foreach (Guid sessionId in serverContext.Sessions)
                {
                    mSessionContexts.TryRemove(sessionId, out var _);

                    // Each open session gets a synthetic UnknownError notice so subscribers learn
                    // its transfer ended.
                    FileTransferProgress transferProgress = new FileTransferProgress
                    {
                        ExternalTransferId = sessionId.ToString(),
                        Status = FileTransferStatus.UnknownError,
                    };

                    FileTransferProgress?.Invoke(this, transferProgress);
                }
            }
        }

        /// <summary>
        /// Every lookup failure returns null rather than throwing; the transfer methods turn null
        /// into DSConnectionFailed.
        /// </summary>
        private async Task<DsServerContext> GetDsServerContext(string deviceId)
        {
            var client = await mMobiControlClientProvider.CreateMobiControlClient(true, deviceId);
            if (client == null)
            {
                mLogger.LogError("Failed to get MobiControl client");
                return null;
            }

            var device = await client.GetDevice(deviceId, false);
            if (device == null)
            {
                mLogger.LogError("Failed to get device details");
                return null;
            }

            var dsServerName = device.ServerName;
            if (string.IsNullOrEmpty(dsServerName))
            {
                mLogger.LogError("Failed to get DS host name");
                return null;
            }

            // An already registered server needs no servers list, address or certificate.
            if (mServerServices.TryGetValue(dsServerName, out var context))
            {
                return context;
            }

            // A name found here was already handed to the manager, so this caller either shares a
            // still-pending wait or gets null at once; only OnConnectedEventHandler can make its
            // context appear.
            if (mServerNameToIdMap.ContainsKey(dsServerName))
            {
                if (mServerCtsMap.TryGetValue(dsServerName, out var existingCts))
                {
                    try
                    {
                        await Task.Delay(CONNECTION_DELAY_MSEC, existingCts.Token);
                    }
                    catch (OperationCanceledException) { }

                    return mServerServices.TryGetValue(dsServerName, out context) ? context : null;
                }

                return null;
            }

            var servers = await client.GetServers();
            if (servers == null || servers.DeploymentServers == null)
            {
                mLogger.LogError("Failed to get MobiControl deployment servers");
                return null;
            }

            var dsServer = servers.DeploymentServers.FirstOrDefault(s => s.Name == dsServerName);
            if (dsServer == null)
            {
                mLogger.LogError("DS server {DsServer} not found in the list of servers", dsServerName);
                return null;
            }

            // An empty host or a port of 0 rejects the server before a certificate is fetched.
            var (dsHost, dsPort) = ParseDsAddress(dsServer.PrimaryManagementAddress);
            if (string.IsNullOrEmpty(dsHost) || dsPort == 0)
            {
                mLogger.LogError("Failed to get DS host and/or port");
                return null;
            }

            var certificate = await mDsClientCertificateProvider.GetCertificate();
            if (certificate == null)
            {
                mLogger.LogError("Failed to get certificate");
                return null;
            }

            // The CTS is fetched before the id is claimed, so a caller losing the race below can
            // share the winner's CTS.
            CancellationTokenSource cts = mServerCtsMap.GetOrAdd(dsServerName, _ => new CancellationTokenSource());

            int serverId = Interlocked.Increment(ref mNextId);

            if (!mServerNameToIdMap.TryAdd(dsServerName, serverId))
            {
                // Another caller registered this server first; share its wait.
                try
                {
                    await Task.Delay(CONNECTION_DELAY_MSEC, cts.Token);
                }
                catch (OperationCanceledException) { }

                // Once removed, later callers take the ContainsKey branch with no CTS and get null
                // unless the server has connected.
                mServerCtsMap.TryRemove(dsServerName, out var _);

                return mServerServices.TryGetValue(dsServerName, out context) ? context : null;
            }

            // Must precede AddServer, because OnConnectedEventHandler disconnects any connection
            // whose id it cannot resolve.
            mServerIdToNameMap.TryAdd(serverId, dsServerName);

            mServerConnectionManager.AddServer(serverId, dsServerName, new[] { (dsHost, dsPort) }, certificate);

            try
            {
                // Ends after CONNECTION_DELAY_MSEC, or earlier when OnConnectedEventHandler
                // cancels the CTS; both outcomes continue to the same lookup.
                await Task.Delay(CONNECTION_DELAY_MSEC, cts.Token);
            }
            catch (OperationCanceledException) { }

            mServerCtsMap.TryRemove(dsServerName, out var _);

            return mServerServices.TryGetValue(dsServerName, out context) ? context : null;
        }

        /// <summary>
        /// Splits on ':' and uses the first two parts: "hostA:7000" gives ("hostA", 7000), while
        /// "hostA" or "hostA:x" gives ("hostA", 5494).
        /// </summary>
        private (string, int) ParseDsAddress(string hostPort)
        {
            string[] parts = hostPort.Split(':');

            string host = parts[0];
            int port = parts.Length > 1 && int.TryParse(parts[1], out int val) ? val : CONNECTION_DEFAULT_PORT_NUMBER;

            return (host, port);
        }

        /// <summary>
        /// Stops the connection manager only on an explicit Dispose; the flag makes repeated calls
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!mIsDisposed)
            {
                if (disposing)
                {
                    mServerConnectionManager.Stop();
                }

                mIsDisposed = true;
            }
        }
    }
}
