/*
 * Runs one remote-control WebSocket host per MobiControl connection ID, all served by a single
 * RemoteControlServer. Start reads video, screen-converter and Wayland settings from the
 * remote-control database and deletes orphan sessions. It then caches a REST API config for each
 * connection, builds a host for each one with a usable config, and starts the server with the
 * whole set. The REST config cache, the session managers and the channel hosts live in three
 * dictionaries keyed by connection ID, and AddOrUpdateRemoteControlHost and
 * DeleteRemoteControlHost keep them in step. InitializeWebSocketConnection attaches an incoming
 * socket to the host for its connection ID.
 */
namespace Dratavo.DorriRo.Service.RemoteControl
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;
    using System.Net.WebSockets;
    using System.Security.Claims;
    using System.Security.Principal;
    using System.Threading.Tasks;
    using FluentScheduler;
    using log4net;
    using MobiControl;
    using MobiControl.Interfaces;
    using MobiControl.Messages;
    using Dratavo.Comm;
    using Dratavo.RemoteControl.Channel.WebSocket;
    using Dratavo.RemoteControl.Server;
    using Dratavo.RemoteControl.Server.Core;
    using Dratavo.RemoteControl.Server.Interfaces;
    using Dratavo.RemoteControl.Server.Messages;
    using Dratavo.Utilities;
    using Dratavo.DorriRo.ExternalIncident;
    using Dratavo.DorriRo.Framework.CommConnections.Common;
    using Dratavo.DorriRo.Framework.CommConnections.Common.Tracer;
    using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
    using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
    using Dratavo.DorriRo.Framework.Configuration.Providers;
    using Dratavo.DorriRo.Framework.Core;
    using Dratavo.DorriRo.Framework.Core.Configuration;
    using Dratavo.DorriRo.Framework.Messaging;
    using Dratavo.DorriRo.Framework.MobiControl;
    using Dratavo.DorriRo.Framework.MobiControl.Converters;
    using Dratavo.DorriRo.Framework.MobiControl.Model;
    using Dratavo.DorriRo.Framework.Security.Clients;
    using Dratavo.DorriRo.Framework.Security.Models;
    using Dratavo.DorriRo.Framework.Session.Services;
    using Dratavo.DorriRo.Service.Contracts.Account;
    using Dratavo.DorriRo.Service.Contracts.Activity;
    using Dratavo.DorriRo.Service.Contracts.RemoteControl;
    using Dratavo.DorriRo.Service.RemoteControl.Database.Interface;
    using Dratavo.DorriRo.Service.RemoteControl.Molecules;
    using Dratavo.DorriRo.Service.RemoteControl.Models;
    using Dratavo.DorriRo.Service.RemoteControl.Providers;
    using Dratavo.DorriRo.Framework.Client.Models;
    using Dratavo.DorriRo.Framework.Client.Providers;
    using ResultModel = Dratavo.DorriRo.Framework.Client.Models.ResultModel;

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class RemoteControlService : IRemoteControlServerService
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(RemoteControlService));
        private readonly IMobiControlClientProvider _mcClientProvider;
        private RemoteControlServer _rcServer;
        /// <summary>
        /// Session managers by connection ID, kept so UploadConfigSettings can push refreshed
        /// settings to every host.
        /// </summary>
        private ConcurrentDictionary<int, RemoteControlSessionManager> _rcSessionManagers;
        /// <summary>
        /// REST API config per connection ID; AddRemoteControlHost reads it with the indexer, so an
        /// entry must exist before a host is built.
        /// </summary>
        private ConcurrentDictionary<int, IRestApiConfig> _restApiConfigCache;
        private readonly ICommServer _commServer;
        private readonly CommTracerSettingsManager _tracerManager;
        /// <summary>
        /// Live channel hosts by connection ID; InitializeWebSocketConnection looks up incoming
        /// sockets here.
        /// </summary>
        private ConcurrentDictionary<int, IChannelHost> _channelHosts;
        private readonly IDirectoryAccessorService _directoryAccessorService;
        private IMcConnectionsService McConnectionsService { get; set; }
        private ITokenGenerator TokenGenerator { get; set; }
        private IConfigurationManager ConfigurationManager { get; set; }
        private IRcSessionDataProvider RcSessionDataProvider { get; }
        private IAccountService AccountService { get; }
        private HostModel HostModel { get; }
        private IReadOnlyHostProvider ReadOnlyHostProvider { get; }
        private IRemoteControlSessionProvider RcSessionProvider { get; }
        private ISessionService SessionService { get; }
        private IActivityService ActivityService { get; }
        private IWorkbenchService WorkbenchService { get; }

        public RemoteControlService(
            IMcConnectionsService mcConnectionsService,
            ITokenGenerator tokenGenerator,
            IConfigurationManager configurationManager,
            IReadOnlyHostProvider hostProvider,
            IRemoteControlSessionProvider rcSessionProvider,
            IRcSessionDataProvider rcSessionDataProvider,
            IAccountService accountService,
            ISessionService sessionService,
            IReadOnlyHostProvider readOnlyHostProvider,
            IMobiControlClientProvider mcClientProvider,
            IActivityService activityService,
            IWorkbenchService workbenchService,
            ICommServer xdsCommServer,
            IDirectoryAccessorService directoryAccessorService,
            CommTracerSettingsManager tracerManager)
        {
            McConnectionsService = mcConnectionsService;
            TokenGenerator = tokenGenerator;
            ConfigurationManager = configurationManager;
            // HostModel is captured once from the first host provider's CurrentHost, while
            // ReadOnlyHostProvider holds the second provider for later URI lookups.
            HostModel = hostProvider.CurrentHost;
            RcSessionProvider = rcSessionProvider;
            RcSessionDataProvider = rcSessionDataProvider;
            AccountService = accountService;
            SessionService = sessionService;
            _mcClientProvider = mcClientProvider;
            ActivityService = activityService;
            WorkbenchService = workbenchService;
            ReadOnlyHostProvider = readOnlyHostProvider;
            _commServer = xdsCommServer;
            _tracerManager = tracerManager;
            _directoryAccessorService = directoryAccessorService;

            _channelHosts = new ConcurrentDictionary<int, IChannelHost>();
            _rcSessionManagers = new ConcurrentDictionary<int, RemoteControlSessionManager>();
            _restApiConfigCache = new ConcurrentDictionary<int, IRestApiConfig>();
        }

        /// <summary>
        /// Called from ETP class to start hosting Remote Control on crea startup of service
        /// Obtains all mc connections, persisted RC sessions and uses them to configure Remote Control Host
        /// </summary>
        public void Start()
        {
            _log.TraceBegin();

            // These settings are read once here and shared by every host built in the loop below.
            VideoRecordingConfig videoConfig = GetServiceConfig<VideoRecordingConfig>();
            ScreenConverterConfig screenConverterConfig = GetServiceConfig<ScreenConverterConfig>();
            WaylandRdpConfig waylandRdpConfig = GetServiceConfig<WaylandRdpConfig>();
            //remove orphan sessions if any
            RcSessionProvider.DeleteOrphanSessions();

            // Blocks on the async call, so Start does not return until the connection list is
            // loaded.
            IList<McConnectionModel> mcConnections = GetMcConnectionsService().GetMcConnections().Result;

            // This loop does not check IsDefault, so every returned connection is a candidate for
            // a host.
            foreach (McConnectionModel mcConnection in mcConnections)
            {
                // A host is built only when the connection yields a non-null REST config; the
                // other connections are skipped without error.
                if (CreateRestApiConfigIfNecessary(mcConnection))
                {
                    AddRemoteControlHost(mcConnection.Id, videoConfig, screenConverterConfig, waylandRdpConfig, HostModel);
                }
            }

            // The server is created after the loop, so it starts with a snapshot of all hosts
            // built so far.
            _rcServer = new RemoteControlServer();
            _rcServer.Start(_channelHosts.Values.ToList().AsReadOnly());

            _log.TraceEnd();
        }

        public async Task InitializeWebSocketConnection(int mcConnectionId, WebSocket webSocket, IPrincipal principal)
        {
            _log.TraceBegin();
            // A null principal is rejected before any host lookup, so no connection is created for
            // it.
            _ = principal ?? throw new ArgumentNullException(nameof(principal));
            
            _log.InfoFormat("Current hosts contain [{0}]", string.Join(',', _channelHosts.Keys));
            // An ID with no host raises ArgumentException; the logged key list shows which IDs are
            // hosted at that moment.
            IChannelHost channelHost = _channelHosts.GetValueOrDefault(mcConnectionId) ?? throw new ArgumentException("Invalid MobiControl connection ID", nameof(mcConnectionId));
            // The host itself serves as the protocol handler, so the cast needs a host type that
            // implements IProtocolHandler, as WebSocketChannelHost is used here.
            ConnectionConfiguration connectionConfig = new ()
            {
                Protocol = (IProtocolHandler)channelHost
            };

            // The connection is disposed after Process finishes, whether it completes or throws.
            using var connection = new WebSocketConnection(connectionConfig);
            try
            {
                // The principal is registered against this connection for the whole of Process,
                // and the finally block unregisters it even when processing fails.
                UserRepository.AddUser(connection, principal);
                await connection.Process(webSocket);
            }
            finally
            {
                UserRepository.RemoveUser(connection);
            }
        }

        /// <summary>
        /// Requires Start to have created _rcServer, because a new host is started on it without a
        /// null check.
        /// </summary>
        public ResponseStatus AddOrUpdateRemoteControlHost(int mcConnectionId)
        {
            VideoRecordingConfig videoConfig = GetServiceConfig<VideoRecordingConfig>();
            ScreenConverterConfig screenConverterConfig = GetServiceConfig<ScreenConverterConfig>();
            WaylandRdpConfig waylandRdpConfig = GetServiceConfig<WaylandRdpConfig>();
            // Blocks on the async lookup of the single connection.
            var mcConnection = GetMcConnectionsService().GetMcConnection(mcConnectionId).Result;
    
            // The default connection gets no host here, yet the call still returns Success.
            if (mcConnection.IsDefault)
            {
                _log.Info("Remote Control Service Self Hosting start process is not required for Default MC instance.");
            }
            else
            {
                // A replaced host for the same ID is stopped inside AddRemoteControlHost, so only
                // the new host is started here.
                if (CreateRestApiConfigIfNecessary(mcConnection))
                {
                    var hosts = new List<IChannelHost>
                                {
                                    AddRemoteControlHost(mcConnection.Id, videoConfig, screenConverterConfig, waylandRdpConfig, HostModel)
                                };
                    _rcServer.Start(hosts.AsReadOnly());
                }
            }

            _log.TraceEnd();
            // Every path through this method returns Success, including a skipped default
            // connection or a null REST config.
            return ResponseStatus.Success;
        }

        public ResponseStatus DeleteRemoteControlHost(int mcConnectionId)
        {
            _log.InfoFormat("Try to delete host {0}", mcConnectionId);
            // An unknown ID is a no-op and still returns Success. The host is stopped while it is
            // still in the dictionary, because the dictionary lookup supplies the instance to
            // stop. The periodic jobs of its session manager stop with it.
            if (_channelHosts.ContainsKey(mcConnectionId))
            {
                _rcServer?.Stop(_channelHosts[mcConnectionId]);
                SchedulerRegistry.RemoveJobs(mcConnectionId);
                _rcSessionManagers.TryRemove(mcConnectionId, out _);
                _channelHosts.TryRemove(mcConnectionId, out _);
                _restApiConfigCache.TryRemove(mcConnectionId, out _);
            }
            return ResponseStatus.Success;
        }

        public IEnumerable<string> GetAllHostAddresses()
        {
            // Returns null before Start or after Stop, since both calls are null-conditional;
            // otherwise a lazily evaluated sequence of each host's ServerAddress.
            return _rcServer?.GetAllHosts()?.Select(host => host.ServerAddress);
        }

        public void Stop()
        {
            // Repeat calls do nothing once the server is null. After a stop the dictionaries are
            // null as well, so Start must run again before any host call.
            if (_rcServer != null)
            {
                _rcServer.Stop();
                _rcServer = null;
                _rcSessionManagers = null;
                _channelHosts = null;
                _restApiConfigCache = null;
            }
        }

        /// <summary>
        /// Builds a service identity with an Account service claim and a UserId claim, then applies
        /// a fresh token to the shared injected client. Each call replaces the token on that same
        /// instance.
        /// </summary>
        private IMcConnectionsService GetMcConnectionsService()
        {          
            var genericIdentity = new GenericIdentity(nameof(RemoteControlSessionManager));
            var claims = new []
            {
                new Claim("Service", "Account"),
                new Claim("UserId", Guid.Empty.ToString())
            };
            ClaimsIdentity claimsIdentity = new ClaimsIdentity(genericIdentity);
            string token = TokenGenerator.GenerateHelpDeskToken(claimsIdentity, 600, claims);
            var serviceClient = McConnectionsService;
            serviceClient.Connection.ApplyToken(token);
            
            return serviceClient;
        }

        private IAccountService GetAccountService()
        {
            // Same pattern as GetMcConnectionsService, but the token carries a name claim, a
            // SystemAdmin claim and an Account service claim.
            var claimsIdentity = new ClaimsIdentity();
            string token = TokenGenerator.GenerateHelpDeskToken(claimsIdentity,
                                                                new[] { new Claim(ClaimTypes.Name, "UserInfo"), new Claim("SystemAdmin", "true"), new Claim("Service", "Account") });
            var serviceClient = AccountService;
            serviceClient.Connection.ApplyToken(token);

            return serviceClient;
        }

        /// <summary>
        /// Called from XDS service object to start hosting of RC of specific Mobicontrol host for a service call
        /// </summary>
        private IChannelHost AddRemoteControlHost(int connectionId, VideoRecordingConfig videoConfig, ScreenConverterConfig screenConverterConfig, WaylandRdpConfig waylandRdpConfig, HostModel hostModel)
        {
            _log.TraceBegin();

            // Needs a cached REST config for connectionId, so CreateRestApiConfigIfNecessary must
            // run first or the indexer below throws KeyNotFoundException.
            var sessionManagerProperties = new SessionManagerProperties(connectionId, hostModel.HostPublicId);

            var rcMessageRouter = new MessageRouter(_restApiConfigCache[connectionId], RcSessionDataProvider, sessionManagerProperties, _commServer, SessionService, _mcClientProvider, TokenGenerator, _directoryAccessorService, connectionId);
            var uri = new Uri(ReadOnlyHostProvider.GetValraNixUri()?.Uri);
            if (FeatureToggles.IsEnabled("StreamViaProxy"))
            {
                rcMessageRouter.StartProxyService($"{uri.AbsolutePath}/remotecontrol/proxy/{connectionId}/", uri.Port); // Start Proxy service
                _log.InfoFormat("Start Proxy service {0}", $"{uri.AbsolutePath}/remotecontrol/proxy/{connectionId}/");
            }

            // Current settings are pushed now, and UploadConfigSettings is registered so the
            // session manager can ask for a refresh of all hosts later.
            PopulateConfigSettings(rcMessageRouter.SessionManager, videoConfig, screenConverterConfig, waylandRdpConfig);
            rcMessageRouter.SessionManager.SetUpdateConfigSettings(UploadConfigSettings);

            // This URL is only logged; the host itself is addressed by the relative ServerAddress
            // set below.
            string webSocketUrl = string.Format(CultureInfo.InvariantCulture, "https://{0}:{1}{2}/remotecontrol/wss/{3}", uri.Host, uri.Port, uri.AbsolutePath, connectionId);
            _log.InfoFormat("Hosting Remote Control Service at: {0}", webSocketUrl);

            var channelHost = new WebSocketChannelHost(rcMessageRouter, TokenGenerator, _tracerManager)
            {
                ServerAddress = $"{uri.AbsolutePath}/remotecontrol/wss/{connectionId}"
            };

            //start rc session manager to look for rc session changes across all of the associated rc connection channels
            var rcSessionManager = new RemoteControlSessionManager(rcMessageRouter.SessionManager, ActivityService, TokenGenerator, videoConfig, WorkbenchService);
            // Registers the manager as a session listener, so connect and terminate events for
            // this host reach it from now on.
            rcSessionManager.Start();

            //maintain a cache of created session managers by their associated rc connection channels
            _rcSessionManagers.AddOrUpdate(connectionId, rcSessionManager, (key, oldValue) => rcSessionManager);

            _log.InfoFormat("Add host {0} to the connection id {1}", channelHost.ServerAddress, connectionId);
            // A host this one replaces is stopped, so only one host runs at the address.
            _channelHosts.AddOrUpdate(connectionId, channelHost, (key, oldValue) =>
            {
                _rcServer?.Stop(oldValue);
                return channelHost;
            });
            
            // In the case there is job exception, the exception is not bubbled up.  We need to add the handler below for logging it.
            JobManager.JobException -= HandleSchedulerException;
            JobManager.JobException += HandleSchedulerException;

            // Create and initialize the scheduler registry to run the periodic jobs, in place of
            // those of a host this one replaces
            SchedulerRegistry.RemoveJobs(connectionId);
            // RCSessionConfig is read fresh on each call, and the registry runs the periodic jobs
            // for this connection against the new session manager.
            JobManager.Initialize(new SchedulerRegistry(connectionId, rcSessionManager, RcSessionProvider, videoConfig, GetServiceConfig<RCSessionConfig>()));
            _log.TraceEnd();
            _log.InfoFormat("Add host {0} to the connection id {1} completed", channelHost.ServerAddress, connectionId);

            return channelHost;
        }

        /// <summary>
        /// Refreshes the standalone remote control config (on add video converter config changes)
        /// </summary>
        private void UploadConfigSettings()
        {
            // Settings are re-read once and then applied to every cached session manager, not only
            // to the one that asked for the refresh.
            VideoRecordingConfig videoConfig = GetServiceConfig<VideoRecordingConfig>();
            ScreenConverterConfig screenConverterConfig = GetServiceConfig<ScreenConverterConfig>();
            WaylandRdpConfig waylandRdpConfig = GetServiceConfig<WaylandRdpConfig>();

            foreach (var rcSessionManager in _rcSessionManagers.Values)
            {
                PopulateConfigSettings(rcSessionManager.SessionManager, videoConfig, screenConverterConfig, waylandRdpConfig);
            }
        }

        /// <summary>
        /// Populate REST API Config & Cache it. No need to access MC DB every time another request comes in
        /// </summary>
        private bool CreateRestApiConfigIfNecessary(McConnectionModel mcConnection)
        {
            _log.TraceBegin();
            // The config is always rebuilt from the connection and overwrites any cached entry, so
            // connection changes take effect on each call. A null result is stored too and makes
            // the method return false.
            var apiConfig = mcConnection.ToRestApiConfig(new Uri(HostModel.Url), false);

            _restApiConfigCache.AddOrUpdate(mcConnection.Id, apiConfig, (key, oldValue) => apiConfig);

            _log.TraceEnd();
            return apiConfig != null;
        }

        /// <summary>
        /// Missing Wayland settings become empty user name and password strings rather than nulls.
        /// </summary>
        private static void PopulateConfigSettings(ISessionManager sessionManager, VideoRecordingConfig videoConfig, ScreenConverterConfig screenConverterConfig, WaylandRdpConfig waylandRdpConfig)
        {
            var settings = new RemoteControlSettings
            {
                VideoRecordingSettings = videoConfig.ToModel(),
                ScreenConverterSettings = screenConverterConfig.ToModel(),
                WaylandRdpUserName = waylandRdpConfig?.UserName ?? string.Empty,
                WaylandRdpPassword = waylandRdpConfig?.Password ?? string.Empty
            };
            sessionManager.SetConfigSettings(settings);
        }

        private string GetRcDatabaseConnectionString()
        {
            string connectionString = null;
            // Reads the RemoteControlDatabaseConnection entry; a missing entry or a null
            // connection string ends in InvalidOperationException.
            ConnectionStringSettings connectionStringSetting = ConfigurationManager.ConnectionStrings["RemoteControlDatabaseConnection"];
            if (connectionStringSetting != null)
            {
                connectionString = connectionStringSetting.ConnectionString;
            }

            return connectionString ?? throw new InvalidOperationException("RC database connection string not found");
        }

        private T GetServiceConfig<T>() where T : new()
        {
            // Each call opens a new settings provider on the database connection string and reads
            // T through the default configuration provider, so no value is cached between calls.
            ISettingsDataProvider settingsDataProvider = new SettingsDataProvider(GetRcDatabaseConnectionString());

            return new DefaultConfigurationProvider(settingsDataProvider).ReadConfiguration<T>();
        }

        private void HandleSchedulerException(JobExceptionInfo e)
        {
            // Scheduled job failures are only logged here; the job's exception goes no further.
            _log.ErrorFormat("Exception from scheduled job {0}: {1}", e.Name, e.Exception);
        }
    }
}
