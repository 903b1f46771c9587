/*
 * Bridges one HTTP listener request to a device tunnel through a Deployment Server connection.
 * ConnectAsync reads the device id, target host and port from the request URL. It uses the request
 * cookies to fetch the device, its client certificate and the user's remote control permissions,
 * caching service results for five minutes per device and per hashed credentials. It then tries
 * each Deployment Server host in turn and performs a StartTunnellingMsg handshake. After that,
 * ReadAsync and WriteAsync carry payload bytes over the client's tunnel connection, and Close
 * releases the stream, client and device service that ConnectAsync created.
 */
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Protocol.Tunnelling;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.DorriRo.Tunnel.Service.Models;
using Dratavo.DorriRo.Framework.Client;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Tunnel.Service.DeviceManagementApi;
using Microsoft.Extensions.Caching.Memory;

namespace Dratavo.DorriRo.Tunnel.Service.Channels
{
    /// <summary>
    /// Each instance serves the single HttpListenerContext given to its constructor; client, stream
    /// and deviceService stay null until ConnectAsync sets them and return to null after Close.
    /// </summary>
    internal class DeploymentServerChannel : SessionChannel, IDisposable
    {
        private const string LocalHostAddress = "127.0.0.1";
        private const int DsPort = 5494;
        private const int RecvBufferLength = 1024;
        /// <summary>
        /// Devices at this management version or later also need the command or web console
        /// permission bit; older versions are checked only for the RemoteControl bit.
        /// </summary>
        private readonly Version defaultPortRemoteCommand = new Version("15.2.0");

        private CommClient client;
        private readonly HttpListenerContext context;
        private MemoryStream stream;
        private readonly IMemoryCache memoryCache;
        private IDeviceService deviceService;
        /// <summary>
        /// The header name is also used as the name of the cookie that carries external MC tokens.
        /// </summary>
        private readonly string mcTokensHeaderName = HttpTunnelService.MCTokensHeaderName;

        private HttpTunnelService Tunnel { get; }        

        public DeploymentServerChannel(HttpListenerContext context, HttpTunnelService tunnel, IMemoryCache memoryCache)
        {
            this.context = context ?? throw new ArgumentNullException(nameof(context));
            Tunnel = tunnel ?? throw new ArgumentNullException(nameof(tunnel));
            this.memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
        }

        /// <summary>
        /// Used when the request URL has no port or its port is not an integer.
        /// </summary>
        public int DefaultPort { get; set; }

        /// <summary>
        /// False before ConnectAsync and after Close, because client is null then.
        /// </summary>
        public override bool IsConnected => client != null && client.DataLink != null && client.DataLink.IsConnected;

        public override void Close()
        {
            // Each field is set to null after disposal, so calling Close twice, or before any
            // connect, does no further work.
            stream?.Dispose();
            stream = null;
            client?.Dispose();
            client = null;
            (deviceService as IDisposable)?.Dispose();
            deviceService = null;
        }

        public override async Task ConnectAsync(CredentialsModel? credentials = null)
        {
            // Releases any earlier client and stream, so a repeated ConnectAsync starts from fresh
            // state.
            Close();
            var request = context.Request;

            // A non-null result holds the device id, the target host and the port in that order;
            // null means the URL was not recognized.
            string[] hostInfo = Session.ParseRequestUrl(request.RawUrl);
            if (hostInfo == null)
            {
                throw new ArgumentException($"Invalid request URL: {request.Url}");
            }

            string deviceId = hostInfo[0];
            string url = hostInfo[1];
            string port = hostInfo[2];

            // An empty host targets the loopback address; otherwise the host is URL-decoded, as it
            // arrives escaped in the request path.
            if (String.IsNullOrEmpty(url))
            {
                url = LocalHostAddress;
            }
            else
            {
                url = Uri.UnescapeDataString(url);
            }

            int portNumber = DefaultPort;
            if (!String.IsNullOrEmpty(port))
            {
                // TryParse sets portNumber to 0 when it fails, so the default has to be restored.
                if(!int.TryParse(port, out portNumber))
                {
                    portNumber = DefaultPort;
                }
            }
            Log.Event($"Using port: {portNumber}");
            url = $"{url}:{portNumber}";

            var userName = request.Cookies["UserName"]?.Value;
            var cookies = request.Cookies;

            var cookieAuth = cookies["XSAuth"];
            // The auth cookie's domain is set to SAHost before the cookie is handed to the device
            // service client factory.
            cookieAuth.Domain = HttpTunnelService.SAHost;
            deviceService = ValraNixDeviceService.GetDeviceServiceClient(cookieAuth);
            // Cached device, permission and remote control results are keyed by this hash, so
            // users with different cookies never share entries.
            string userCacheKey = GetUserCacheKey(cookieAuth.Value, cookies[mcTokensHeaderName]?.Value);

            Log.Event($"Getting MC tokens from cookie {mcTokensHeaderName}");
            Log.Debug($"Get deviceModel {deviceId}");
            DeviceModel? deviceModel = await memoryCache.GetOrCreateAsync(
                $"Device_{deviceId}_{userCacheKey}",
                async entry => {
                    entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(5);
                    Log.Event($"[CacheService] Cache miss for key: Device_{deviceId}_{userCacheKey}. Executing function.");
                    return await deviceService.GetDevice(deviceId, true, false);
                });
            if (deviceModel == null)
            {
                throw new UnauthorizedAccessException($"Unable to get device for device id {deviceId}");
            }

            var clientCertificate = await Tunnel.GetClientCertificateAsync(deviceModel.McConnectionId);
            if (clientCertificate == null)
            {
                throw new UnauthorizedAccessException($"No client certificate for Deployment Server connection {deviceModel.McConnectionId} found");
            }

            // Tokens are keyed by the device's connection id; the entry starts with an empty token
            // and is replaced by the cookie value when that cookie is present.
            Dictionary<string, string> externalMCTokens = new Dictionary<string, string>();
            string connectionIdKey = deviceModel.McConnectionId.ToString()!;
            externalMCTokens.Add(connectionIdKey, string.Empty); // Default empty token value
            Log.Debug($"Set MC External Token for connectionId: {connectionIdKey}");

            var authTokenCookie = cookies[mcTokensHeaderName];
            if (authTokenCookie == null)
            {
                Log.Event($"No External MC tokens {mcTokensHeaderName} in cookie");
            }
            else
            {
                externalMCTokens = new Dictionary<string, string> {
                    { connectionIdKey, authTokenCookie.Value }
                };
            }

            RemoteControlPermissionsModel permissionsModel = await memoryCache.GetOrCreateAsync(
                $"DevicePermission_{deviceId}_{userCacheKey}",
                async entry => {
                    entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(5);
                    Log.Event($"[CacheService] Cache miss for key: DevicePermission_{deviceId}_{userCacheKey}. Executing function.");
                    return await deviceService.GetRemoteControlPermissions(deviceId, externalMCTokens);
                });
            // Permissions form a bit mask; the RemoteControl bit is required for any session, and
            // the command and web console bits are checked later by session type.
            var permissionsValue = (RemoteControlPermissions)permissionsModel.Permissions;
            if ((permissionsValue & RemoteControlPermissions.RemoteControl) == 0)
            {
                throw new UnauthorizedAccessException($"Permission is not granted to user [{userName}] to access device {deviceId}");
            }

            var remoteControlResponseModel = await memoryCache.GetOrCreateAsync(
                $"DeviceRemoteControl_{deviceId}_{userCacheKey}",
                async entry => {
                    entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(5);
                    Log.Event($"[CacheService] Cache miss for key: DeviceRemoteControl_{deviceId}_{userCacheKey}. Executing function.");
                    return await deviceService.RemoteControl(deviceId, externalMCTokens);
                });

            // The remote control Data is turned into a JSON string and parsed into an
            // ExpandoObject, so Host and DeviceId can be read dynamically.
            string? rcDataStr = remoteControlResponseModel?.Data?.ToString();
            if (string.IsNullOrWhiteSpace(rcDataStr))
            {
                throw new InvalidOperationException($"RemoteControl returned empty/null Data for device {deviceId}");
            }

            var expandoData = JsonConvert.DeserializeObject<ExpandoObject>(rcDataStr);
            if (expandoData == null)
            {
                throw new JsonSerializationException($"RemoteControl Data could not be deserialized for device {deviceId}");
            }

            dynamic deserializedData = expandoData;
            dynamic hosts = deserializedData.Host;

            // Host may hold a comma-separated list of Deployment Servers; when it is empty, the
            // host name of the incoming request is used instead.
            if (String.IsNullOrEmpty(hosts))
            {
                hosts = request.Url.DnsSafeHost;
            }
            string[] hostList = hosts.Split(',');

            string SessionInfo = string.Format($"[Session {SessionId}]: The following Deployment Server(s) has been found in the configuration, will try to connect to each one :");
            Log.Event(SessionInfo + $"{hosts}");

            client = new CommClient();
            client.Queue.MinThreads = 0;
            client.Queue.MaxThreads = 0;

            foreach (string hostEntry in hostList)
            {
                string host = hostEntry;
                // An entry such as "ds1:6000" is split into host "ds1" and port 6000 and the name
                // is resolved for logging; an entry without a colon keeps port DsPort, and
                // ipHostName stays empty.
                int portIndex = host.IndexOf(':');
                // Default to TCP DS port default
                int dsPort = DsPort;
                // Default for no IP
                string ipHostName = String.Empty;

                // If a port is specified, split it from the host name and resolve the host name
                if (portIndex > 0 && int.TryParse(host.Substring(portIndex + 1), out dsPort))
                {
                    host = host.Substring(0, portIndex);
                    ipHostName = ResoleHostname.ResolveHostnameToIpAddress(host);
                }

                string hostMessage = "[Session {0}]: Trying to connect to Deployment Server {1} with IP address {2} on port {3}";
                Log.Event(string.Format(hostMessage, SessionId, host, ipHostName, dsPort));

                try
                {
                    // Connect to Deployment Server using Client Certificate from Device Management API call
                    if (await TimeoutWaitAsync(client.ConnectAsync(host, dsPort, clientCertificate!)))
                    {
                        Log.Event($"[Session {SessionId}]: Successfully Connected to Deployment Server {host} with IP Address {ipHostName} on port {dsPort}");
                        break;
                    }
                }
                catch (Exception e)
                {
                    string hostErrorMessage = "[Session {0}]: Error connecting to Deployment Server {1} with IP address {2} on port {3}";
                    Log.Error(string.Format(hostErrorMessage, SessionId, host, ipHostName, dsPort));
                    Log.Error(e.ToString());

                }
            }

            // Whether any attempt succeeded is read from the link state, and the message lists
            // every configured host.
            if (!client.DataLink.IsConnected)
            {
                throw new IOException(string.Format($"Couldn't connect to any of the Deployment Server(s) listed in the configuration : {hosts}"));
            }

            // Start Tunnelling
            var password = (string?)null;

            // WebSocket requests are treated as terminal sessions and request both Ssh and Ssl;
            // other requests are web console sessions.
            bool isSsh = request.IsWebSocketRequest;

            // A version recorded in HttpTunnelService.McVersions for the connection id wins;
            // otherwise the device's McVersion string is parsed, which throws if it is not a valid
            // version.
            var version = deviceModel.McConnectionId.HasValue && HttpTunnelService.McVersions.ContainsKey(deviceModel.McConnectionId.Value)
                            ? HttpTunnelService.McVersions[deviceModel.McConnectionId.Value]
                            : new Version(deviceModel.McVersion);

            if (isSsh)
            {
                // For example, version 15.1 skips this check, while 15.2.0 and later need the
                // RemoteControlCommands bit.
                if (version >= defaultPortRemoteCommand && (permissionsValue & RemoteControlPermissions.RemoteControlCommands) == 0)
                {
                    throw new UnauthorizedAccessException($"Permission is not granted to user [{userName}] to run Command Prompt/Terminal");
                }

                // Supplied credentials replace the cookie user name only for terminal sessions; in
                // every other case the token sent stays null.
                if (credentials != null)
                {
                    userName = credentials.UserName;
                    password = credentials.Password;
                }
            }
            else if (version >= defaultPortRemoteCommand && (permissionsValue & RemoteControlPermissions.RemoteControlWebConsole) == 0)
            {
                throw new UnauthorizedAccessException($"Permission is not granted to user [{userName}] to run Web Console");
            }

            Log.Event($"Complete Url: {url}");

            var hostMsg = new StartTunnellingMsg
            {
                DeviceId = (string)deserializedData.DeviceId,
                Host = url,
                UserName = userName,
                Token = password,
                TunnelSessionId = SessionId,
                Ssl = isSsh,
                Ssh = isSsh
            };

            // The wait is registered before Send so that a fast reply cannot arrive before
            // anything is listening for it; a null result within Timeout counts as a failed
            // handshake.
            Task<Message> wait = client.WaitMessageAsync(102, Timeout);
            client.Send(hostMsg);

            var msg = await wait;
            if (msg == null)
            {
                throw new IOException($"Failed session handshake for device {deviceId}");
            }

            hostMsg = (StartTunnellingMsg)msg;
            // Stage 3 means the tunnel was accepted; -5 and -1 map to the access errors below, and
            // any other stage is rejected as invalid.
            if (hostMsg.Stage != 3)
            {
                if (hostMsg.Stage == -5)
                {
                    throw new UnauthorizedAccessException($"Access is denied by device: Error code {hostMsg.Stage}");
                }
                else if (hostMsg.Stage == -1)
                {
                    throw new UnauthorizedAccessException($"Provided credentials are incorrect: Error code {hostMsg.Stage}");
                }

                throw new ArgumentException($"Invalid response stage: {hostMsg.Stage}");
            }

            // Created only after a successful handshake; ReadAsync depends on it being non-null.
            stream = new MemoryStream(RecvBufferLength);

            Log.Event($"[Session {SessionId}]: Established Tunnel Session");
        }

        /// <summary>
        /// Read data to stream
        /// </summary>
        /// <param name="buffer">Buffer was read from stream</param>
        /// <param name="offset">Offset of bytes of buffer read from stream</param>
        /// <param name="count">Max count of read from stream</param>
        /// <returns>Count of red bytes from stream</returns>
        public async override Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            // A new tunnel message is awaited only when the buffered payload is used up. For
            // example, a 3000-byte payload read with count 1024 returns 1024, 1024 and 952 before
            // the next wait.
            if (stream.Position == stream.Length)
            {
                stream.SetLength(0);
                // After SetLength(0), the capacity is reset so one large payload does not keep a
                // large buffer allocated.
                stream.Capacity = RecvBufferLength;

                using (PocketMessage msg = await client.TunnelConnection.WaitAsync(CancellationToken))
                {
                    if (msg.MessageType == (int)TunnelMessage.MessageTypes.StopTunnelling)
                    {
                        // Close Tunnel Session
                        Log.Event($"[Session {SessionId}]: StopTunnelling message received");
                        // Returning 0 signals the end of the tunnel to the caller.
                        return 0;
                    }

                    msg.Payload.CopyTo(stream);
                }

                // Rewinds after the copy so the following reads start at the first payload byte.
                stream.Position = 0;
            }

            int readCount = Math.Min(count, (int)(stream.Length - stream.Position));
            // readCount is capped by the bytes left in the buffer, so it matches what Read copies.
            stream.Read(buffer, offset, readCount);
            return readCount;
        }

        /// <summary>
        /// Write data to stream
        /// </summary>
        /// <param name="buffer">Data to write to stream</param>
        /// <param name="offset">Offset in buffer data to write to stream</param>
        /// <param name="count">Count of the data to write to stream</param>   
        public override Task WriteAsync(byte[] buffer, int offset, int count)
        {
            // Each call sends one RemoteShellData message tagged with this session's id,
            // synchronously, and then returns a completed task.
            using (var msg = new TunnelMessage(default) { Type = TunnelMessage.MessageTypes.RemoteShellData, SessionId = SessionId })
            {
                msg.Payload.Write(buffer, offset, count);

                client.TunnelConnection.Send(msg);
            }

            return Task.CompletedTask;
        }

        private static string GetUserCacheKey(string? authValue, string? mcToken)
        {
            // Length prefixes keep distinct inputs apart: ("ab", null) hashes "2:ab|-1:" while
            // ("ab", "") hashes "2:ab|0:". The 64-character hex digest keeps raw cookie values out
            // of the cache keys.
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes($"{authValue?.Length ?? -1}:{authValue}|{mcToken?.Length ?? -1}:{mcToken}"));
            return Convert.ToHexString(hash);
        }

        static public void Init()
        {
            // Registers the three message types this channel receives through MessageFactory.
            MessageFactory.Register(typeof(CommNotifyMsg), false);
            MessageFactory.Register(typeof(CommPulseMsg), false);
            MessageFactory.Register(typeof(StartTunnellingMsg), false);
        }

        public void Dispose()
        {
            // Finalization is suppressed because Close already releases everything this channel
            // holds.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Close runs only on an explicit Dispose, not from a finalizer path.
            if (disposing)
            {
                Close();
            }
        }
    }
}
