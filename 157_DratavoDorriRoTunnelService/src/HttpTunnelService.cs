/*
 * Accepts HTTPS requests on a configured port and path and turns each one away with a login
 * redirect unless it carries an XSAuth cookie. Requests that pass go to a WebSocket session, to
 * the file service, or to an HTTP session; HTTP sessions are reused per remote endpoint when
 * keep-alive is set. Start sets up logging, loads per-connection versions and client certificates
 * from the system database with retries, and then loops the dispatcher until Stop cancels the
 * shared token source. The dispatcher, its continuations and Stop all share the session dictionary
 * under _sessionsLock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using log4net;
using log4net.Config;

using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Caching.Memory;

using Newtonsoft.Json;

using Polly;

using Dratavo.Comm;
using Dratavo.Cryptography;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.Client;
using Dratavo.DorriRo.Tunnel.Service.Channels;
using Dratavo.DorriRo.Tunnel.Service.SupportFiles;

using static Dratavo.DorriRo.Framework.Security.UnauthRedirectionHandler;

namespace Dratavo.DorriRo.Tunnel.Service
{
    public class HttpTunnelService : IHttpTunnelService
    {
        #region Private constants

        /// <summary>
        /// log4net logger, used here only for TraceBegin/TraceEnd; all other messages go through
        /// Log.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(HttpTunnelService));
        private const string LogSetting = "log";
        private const string LogTypeSetting = "logLevel";
        /// <summary>
        /// Used when the "log" app setting is empty; a non-empty setting has its environment
        /// variables expanded instead.
        /// </summary>
        private const string DefaultLogName = @"..\TunnelService.log";

        #endregion

        #region Static items

        /// <summary>
        /// Static readonly values are read once, when the type is initialized, so later
        /// configuration edits are not picked up.
        /// </summary>
        public static readonly string Port = GetSetting("port", "443");
        public static readonly string SAHost = GetSetting("saHost", "localhost");

        /// <summary>
        /// Get or set the service path / endpoint name.
        /// </summary>
        public static string ServicePath => GetSetting<string>("tunnelServiceEndPoint", "/sotixsight/tunnel/");

        /// <summary>
        /// Get or set the device path / endpoint name.
        /// </summary>
        public static string DeviceEndPoint => GetSetting<string>("deviceEndPoint", "/sotixsight/device/");

        /// <summary>
        /// Get or set the custom name ether for Mobicontrol tokens.
        /// </summary>
        public static string MCTokensHeaderName => "hd-mc-tokens";

        /// <summary>
        /// Get or set the custom name ether for SA token.
        /// </summary>
        public static string SATokenHeaderName => "hd-sa-token";

        /// <summary>
        /// Get or set the host name.
        /// </summary>
        /// <remarks>
        /// Default Value: <seealso cref="Dns.GetHostName()" />
        /// </remarks>
        public static readonly string TunnelServiceHost = GetSetting<string>("hostName", GetHostName());

        /// <summary>
        /// Container for the client certificates. The key is the connection ID.
        /// </summary>
        readonly Dictionary<int, X509Certificate2> _certificate = [];

        /// <summary>
        /// Container for the MobiControl versions. The key is the connection ID.
        /// </summary>
        public static readonly Dictionary<int, Version> McVersions = [];

        /// <summary>
        /// Key used by GetClientCertificateAsync when the caller passes no connection ID.
        /// </summary>
        private const int DefaultConnectionId = 0;

        /// <summary>
        /// Gets a system database connection string.
        /// </summary>
        private readonly string _systemDbConnectionString = GetTunnelServiceSetting("SystemDatabaseConnection");

        #endregion

        #region Instance items

        private HttpListener _listener;
        /// <summary>
        /// Keyed by remote endpoint and holding only keep-alive sessions; null before Start builds
        /// it and after Stop, which is why the continuations use _sessions?.
        /// </summary>
        private Dictionary<IPEndPoint, HttpSession> _sessions;
        private readonly object _sessionsLock = new();
        /// <summary>
        /// Its token is given to every channel and session; Stop cancels it to end the dispatch
        /// loop.
        /// </summary>
        private CancellationTokenSource _worker;
        /// <summary>
        /// Created on the first database load and reused to decrypt the certificate columns of
        /// every row.
        /// </summary>
        private IEncryptionKey _encryptionKey;
        private readonly IMemoryCache _memoryCache;

        #endregion

        public HttpTunnelService(IMemoryCache memoryCache)
        {
            // An instance cannot be built unless the "tunnelService" section has a
            // SystemDatabaseConnection value.
            if (string.IsNullOrEmpty(_systemDbConnectionString))
                throw new InvalidOperationException("Failed to read SystemDatabaseConnection connection string");

            _memoryCache = memoryCache;
        }

        /// <summary>
        /// Handles the service's Start event.
        /// </summary>
        public async void Start()
        {
            string logName = GetSetting(LogSetting);
            if (string.IsNullOrEmpty(logName))
                logName = DefaultLogName;
            else
                logName = Environment.ExpandEnvironmentVariables(logName);

            // The "logLevel" setting is read as an int and cast; a missing or unconvertible value
            // gives 0.
            var logType = (Log.LogType)GetSetting<int>(LogTypeSetting, 0);
            Log.SetDefaultLogWriter(logName, logType, 0, 1000);
            Log.LogLevel = logType;

            // LogConfigFile is required; log4net reloads the file whenever it changes.
            string logConfigFile = ConfigurationManager.AppSettings["LogConfigFile"];
            if (string.IsNullOrEmpty(logConfigFile))
                throw new NoNullAllowedException("logFileName shouldn't be null");

            XmlConfigurator.ConfigureAndWatch(new FileInfo(logConfigFile));
            _logger.TraceBegin();

            try
            {
                // Retries without limit on SqlException, so the listener does not open until the
                // database has been read once.
                await ReadDbSettings();
                DeploymentServerChannel.Init();

                using (_listener = new HttpListener())
                {
                    _listener.Prefixes.Add("https://+:" + Port + ServicePath);
                    _listener.Start();

                    // Comparer<EndPoint> defers to IPEndPoint.Equals/GetHashCode, so two endpoint
                    // objects with the same address and port find the same session.
                    _sessions = new Dictionary<IPEndPoint, HttpSession>(new Comparer<EndPoint>());

                    using (_worker = new CancellationTokenSource())
                    {
                        // Each pass awaits only the receipt of one request; session processing is
                        // not awaited, so the next request can be accepted while earlier ones run.
                        while (!_worker.IsCancellationRequested)
                            await WorkDispatcher();
                    }

                    // Closes any channels left after the loop ends; if Stop already set _sessions
                    // to null, this does nothing.
                    lock (_sessionsLock)
                    {
                        if (_sessions != null)
                        {
                            foreach (var activeSession in _sessions.Values)
                                activeSession.Channel.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error running HttpTunnelService:");
                Log.Error(ex.ToString());
            }

            _logger.TraceEnd();
        }

        /// <summary>
        /// Handles the serivce's stop event.
        /// </summary>
        public void Stop()
        {
            // Cancels before stopping the listener so that the resulting HttpListenerException in
            // the dispatcher is seen as a requested shutdown.
            _worker?.Cancel();

            // Stopping the listener makes the pending GetContextAsync fail, which ends the current
            // dispatcher pass.
            _listener?.Stop();

            lock (_sessionsLock)
            {
                if (_sessions != null)
                {
                    foreach (var activeSession in _sessions.Values)
                        activeSession.Channel.Close();

                    _sessions.Clear();
                    // Null tells Start's cleanup and the pending continuations that no sessions
                    // remain.
                    _sessions = null;
                }
            }
        }

        private async Task WorkDispatcher()
        {
            Log.Debug("Waiting for request...");
            try
            {
                var context = await _listener.GetContextAsync();
                var xsAuthCookie = GetXsCookie(context);

                // Only the presence of the cookie is checked here; without it the client is
                // redirected and the response is closed.
                if (xsAuthCookie is null)
                {
                    RedirectToXbrLogin(context);
                    return;
                }
                // WebSocket requests get their own channel with default port 22 and are never
                // stored in _sessions.
                if (context.Request.IsWebSocketRequest)
                {
                    var channel = new DeploymentServerChannel(context, this, _memoryCache)
                    {
                        CancellationToken = _worker.Token,
                        DefaultPort = 22
                    };

                    var socketSession = new WebSocketSession(channel, _worker.Token);
                    channel.SessionId = socketSession.SessionId;

                    socketSession.Process(context);
                    return;
                }

                // Processing the file Requests
                if (FileService.IsFileRequest(context))
                {
                    FileService.Process(context);
                    return;
                }

                bool keepAlive = context.Request.KeepAlive;
                var endPoint = context.Request.RemoteEndPoint;

                HttpSession session = null;

                bool found;
                // The lookup runs only for keep-alive requests, so a request without keep-alive
                // always gets a new session even if one exists for its endpoint.
                lock (_sessionsLock)
                    found = keepAlive && _sessions.TryGetValue(endPoint, out session);

                if (found)
                    Log.Debug($"[Session {session.SessionId}]: Existing session found.");
                else
                {
                    // Plain HTTP channels use default port 80.
                    var channel = new DeploymentServerChannel(context, this, _memoryCache)
                    {
                        CancellationToken = _worker.Token,
                        DefaultPort = 80
                    };

                    session = new HttpSession(channel, TunnelServiceHost, _worker.Token);
                    channel.SessionId = session.SessionId;

                    // Only keep-alive sessions are stored, and the indexer replaces any earlier
                    // session for the same endpoint.
                    if (keepAlive)
                        lock (_sessionsLock)
                            _sessions[endPoint] = session;
                }

                // Process the the session asynchronusly.	
                session.Process(context).ContinueWith(o =>
                {
                    // A channel that disconnected during processing has its session dropped from
                    // the dictionary.
                    if (!session.Channel.IsConnected)
                    {
                        if (keepAlive)
                            lock (_sessionsLock)
                                _sessions?.Remove(endPoint);

                        Log.Debug($"[Session {session.SessionId}]: Session removed.");
                        return;
                    }
                    // Without keep-alive the channel is closed as soon as the request has been
                    // processed.
                    if (!keepAlive)
                    {
                        session.Channel.Close();
                        Log.Debug($"[Session {session.SessionId}]: Session closed. (KeepAlive = false)");
                        return;
                    }

                    // A kept-alive session is checked again after the channel timeout and closed
                    // only if it reports timed out. ContinueWith also runs when the delay is
                    // cancelled by Stop, which is why _sessions? is used.
                    Task.Delay(session.Channel.Timeout, _worker.Token).ContinueWith(obj =>
                    {
                        if (session.IsTimedout)
                        {
                            session.Channel.Close();

                            if (keepAlive)
                                lock (_sessionsLock)
                                    _sessions?.Remove(endPoint);

                            Log.Debug($"[Session {session.SessionId}]: Session timed out.");
                        }
                    });
                });
            }
            catch (HttpListenerException)
            {
                // A listener error is logged only when shutdown was requested; in either case the
                // pass ends and Start's loop tests cancellation again.
                if (_worker.IsCancellationRequested)
                {
                    Log.Info("The worker thread has been canceled");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error dispatching request: {0}", ex);
            }
        }

        /// <summary>
        /// Returns null when the request has no XSAuth cookie.
        /// </summary>
        public static Cookie GetXsCookie(HttpListenerContext context)
        {
            return context.Request.Cookies["XSAuth"];
        }

        public static void RedirectToXbrLogin(HttpListenerContext context)
        {
            // Copies the scheme, host and port of the incoming URL into a DefaultHttpContext so
            // the ASP.NET Core-based redirect helper can build the login URL; the full request URL
            // is passed as its third argument.
            var newContext = new DefaultHttpContext()
            {
                Request =
                {
                    Scheme = context.Request.Url.Scheme,
                    Host = new HostString(context.Request.Url.Host, context.Request.Url.Port)
                }
            };

            var url = GetOAuthConfigSection().ValraNixClient;

            var loginUrl = GetXbrLoginRedirect(newContext, url, context.Request.Url.ToString());

            // Sets 302 before redirecting and then closes the response so nothing more is sent.
            context.Response.StatusCode = (int)HttpStatusCode.Redirect;
            context.Response.Redirect(loginUrl);
            context.Response.Close();
        }

        /// <summary>
        /// Get the setting value associated with the key.
        /// </summary>
        /// <param name="key">The app settings key.</param>
        /// <returns></returns>
        public static string GetSetting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Get the tunnel setting value associated with the key.
        /// </summary>
        /// <param name="key">The app settings key.</param>
        /// <returns></returns>
        public static string GetTunnelServiceSetting(string key)
        {
            // Opens the exe configuration on every call; returns null when the section or the key
            // is missing.
            var coll = (AppSettingsSection)ConfigurationManager.OpenExeConfiguration
                (ConfigurationUserLevel.None).GetSection("tunnelService");
            return coll?.Settings[key]?.Value;
        }

        public static OAuthConfigSection GetOAuthConfigSection()
        {
            return (OAuthConfigSection)ConfigurationManager.OpenExeConfiguration
                (ConfigurationUserLevel.None).GetSection("oAuthConfig");
        }

        /// <summary>
        /// Get the setting value associated with the key.
        /// </summary>
        /// <typeparam name="T">The setting parameter type.</typeparam>
        /// <param name="key">The app settings key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The parameter value.</returns>
        public static T GetSetting<T>(string key, T defaultValue = default)
        {
            var value = ConfigurationManager.AppSettings[key];
            try
            {
                // A missing or empty value returns the default without logging. A failed
                // conversion or a result of the wrong type is logged and also returns the default;
                // for example, GetSetting<int>("logLevel", 0) with "abc" returns 0.
                if (!string.IsNullOrEmpty(value))
                {
                    var converter = TypeDescriptor.GetConverter(typeof(T));
                    var result = converter.ConvertFromString(value);
                    if (result is T typedResult)
                       return typedResult;

                    Log.Error("Config key '{0}' could not be converted to {1}. Value: '{2}'", key, typeof(T).FullName, value);
                }
            }
            catch (Exception ex) { Log.Error("Error getting configurations: {0}", ex); }

            return defaultValue;
        }

        /// <summary>
        /// Gets a client certificate for mutual TLS for an MobiControl connection Id.
        /// When connection Id is not specified, a certificate for a default connection
        /// is selected.
        /// </summary>
        /// <param name="mcConnectionId">The connection Id.</param>
        /// <returns>A certificate.</returns>
        public async Task<X509Certificate2> GetClientCertificateAsync(int? mcConnectionId)
        {
            // Certificates are loaded on demand if none are cached yet.
            if (_certificate.Count == 0)
                await ReadDbSettings();

            int connectionId = mcConnectionId ?? DefaultConnectionId;

            if (_certificate.TryGetValue(connectionId, out X509Certificate2 certificate))
                return certificate;

            Log.Error("No client certificate for Deployment Server connection {0} found", connectionId);
            return null;
        }

        private async Task ReadDbSettings()
        {
            // Once any certificate is cached, no reload happens; if the database yields none,
            // every request for a certificate triggers another load.
            if (_certificate.Count != 0)
                return;

            // Versions are cleared before a reload so that connections removed from the database
            // do not linger.
            McVersions.Clear();

            Task DbCall()
            {
                return LoadDbConfiguration();
            }

            // Only SqlException is retried, and the wait doubles each attempt up to 60 seconds:
            // attempt 1 waits 2s, 5 waits 32s, and 6 would be 64s but is capped at 60. Other
            // exceptions propagate to the caller.
            var policy = Policy
                .Handle<SqlException>()
                .WaitAndRetryForeverAsync
                (
                    attempt => TimeSpan.FromSeconds(Math.Min(Math.Pow(2, attempt), 60)),
                    (exception, retryCount, timeSpan) =>
                    {
                        Log.Warning("Attempt {0} failed to load settings from Database: {1}", retryCount, exception.Message);
                    }
                );

            await policy.ExecuteAsync(DbCall);
        }

        /// <summary>
        /// Reads DB configuration.
        /// </summary>
        /// <returns></returns>
        private async Task LoadDbConfiguration()
        {
            // ??= creates the key from the database only on the first call.
            _encryptionKey ??= EncryptionManager.CreateFromDatabase(_systemDbConnectionString).GetEncryptionKey(EncryptionKeyName.Service);

            // The LEFT OUTER JOIN yields a row for each connection even without a certificate, so
            // its version is still recorded; the certificate columns are then null.
            const string SqlCmd = @"SELECT ConnectionId, McVersion, rc.CertificateData, rc.KeyData FROM im_McConnection c " +
                @"LEFT OUTER JOIN RcCertificates rc ON rc.MobiControlConnectionId = c.ConnectionId";

            using SqlConnection connection = new(_systemDbConnectionString);
            await connection.OpenAsync();

            using SqlCommand command = new(SqlCmd, connection);
            using SqlDataReader reader = await command.ExecuteReaderAsync();

            while (await reader.ReadAsync())
            {
                int connectionId = reader.GetInt32(0);

                string mcVersion = reader.GetString(1);
                string certificateName = reader.IsDBNull(2) ? null : reader.GetString(2);
                string certificateKey = reader.IsDBNull(3) ? null : reader.GetString(3);

                // Versions that fail to parse are skipped without logging.
                if (Version.TryParse(mcVersion, out Version version))
                    McVersions[connectionId] = version;

                if (certificateName == null || certificateKey == null)
                    continue;

                // A failure on one row is logged and skipped so the remaining connections still
                // get their certificates.
                try
                {
                    X509Certificate2 cert = GetCertificate(certificateName, certificateKey);

                    if (cert != null)
                        _certificate[connectionId] = cert;
                }
                catch(Exception ex)
                {
                    Log.Error("Failed to create a certificate for MobiControl connection ID = {0}: got exception: {1}", connectionId, ex);
                    continue;
                }
            }

            Log.Event("Successfully fetched data from DB");
        }

        private X509Certificate2 GetCertificate(string certificateName, string certificateKey)
        {
            // Both columns are stored encrypted; if either fails to decrypt, null is returned and
            // the row is skipped without a log entry.
            if (!_encryptionKey.TryDecrypt(certificateName, out certificateName) ||
                !_encryptionKey.TryDecrypt(certificateKey, out certificateKey))
                return null;

            // The decrypted text is hex, so "0A1B" becomes the bytes 0x0A, 0x1B.
            byte[] name = Convert.FromHexString(certificateName);
            byte[] key = Convert.FromHexString(certificateKey);

            X509Certificate2 certificate = new(name);
            var rsa = (RSA)AsymmetricAlgorithmFactory.CreateRSAServiceProvider(key, 24, true);

            X509Certificate2 privateCertificate = AttachPrivateKey(certificate, rsa, exportable: true);

            // The intermediate certificate is disposed only when a new object was returned; if it
            // already had a key, the same instance is returned and kept.
            if (!ReferenceEquals(privateCertificate, certificate))
                certificate.Dispose();
            return privateCertificate;
        }

        private static X509Certificate2 AttachPrivateKey(X509Certificate2 certificate, RSA privateKey, bool exportable)
        {
            if (certificate.HasPrivateKey)
                return certificate;

            // CopyWithPrivateKey returns a new instance, so the input certificate is left
            // unchanged.
            X509Certificate2 withKey = certificate.CopyWithPrivateKey(privateKey);

            if (exportable)
            {
                X509Certificate2 persisted = PersistCertificate(withKey);
                withKey.Dispose();
                return persisted;
            }

            return withKey;
        }

        private static X509Certificate2 PersistCertificate(X509Certificate2 certificate)
        {
            // Round-trips through PFX so the key is reimported into the machine key store with
            // PersistKeySet, not left as an ephemeral copy.
            return new X509Certificate2(certificate.Export(X509ContentType.Pfx), string.Empty,
                X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
        }

        private static string GetHostName()
        {
            // Resolves the machine name to its DNS host name; called during type initialization
            // even when the hostName setting is present, because the default argument is always
            // evaluated.
            return Dns.GetHostEntry(Environment.MachineName).HostName;
        }

        /// <summary>
        /// Equality and hashing defer to the objects' own overrides, so value-equal endpoints
        /// compare equal.
        /// </summary>
        public class Comparer<T> : IEqualityComparer<T>
        {
            public bool Equals(T x, T y)
            {
                return x.Equals(y);
            }

            public int GetHashCode(T obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
