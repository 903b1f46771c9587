/*
 * Hosts the server that agents connect to. Start reads settings from the service container and
 * sets up SSL, logging, thread and database limits. It registers RPC services with their
 * connection checks, registers message types and hooks Preprocessor into the protocol queue. It
 * then opens the port and asks the database whether this instance may run. Stop reports shutdown
 * to the database only when start marked the instance active, then stops the status service and
 * disposes the deployment server. Static properties hold the settings that the static Preprocessor
 * and other classes read.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.MobiControl.Integration.DorriRo.RPC;
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.DeploymentServer;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.Common.Tracer;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;

using log4net;

using Ida.Server.Common;
using Ida.Server.Utils;
using Ida.Server.Logging;
using FileLogWriter = Ida.Server.Logging.FileLogWriter;
using Ida.Server.McMessages;
using Ida.Server.McDsServiceClient;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

using Dratavo.DorriRo.Service.Client;

using Landanix.Contracts;
using Landanix.Shared;
using Ida.Server.Tracing;
using Ida.Server.Services;
using Ida.Server.Services.Chat;
using Dratavo.DorriRo.LocationService.Hosting.Client;


namespace Ida.Server
{
	/// <summary>
	/// Landanix Server
	/// </summary>
	public sealed class Server
	{
		/// <summary>
		/// Created in Start and set back to null in Stop; doSslStuff, doLoggingStuff and
		/// setupSqlPasswords all configure it, so they rely on it being created first.
		/// </summary>
		private Dratavo.MobiControl.DeploymentServer.Server _server;
		private LandanixStatusService _landanixStatusService;

		/// <summary>
		/// Start invokes this when the database refuses to run this instance; when it is null the
		/// process exits with code 1 instead.
		/// </summary>
		public static System.Action StopService { get; set; }
		public static Stopwatch GlobalWatch { get; } = Stopwatch.StartNew();
		/// <summary>
		/// Set from agent_server:disable_authentication; when true, Preprocessor skips the
		/// check-in, validation and device id checks.
		/// </summary>
		public static bool DisableAuthentication { get; private set; }
		public static CommTracerSettingsManager TracerManager { get; private set; }
        /// <summary>
        /// Holds connections awaiting authentication; Start sets its capacity and a callback that
        /// disconnects each evicted connection.
        /// </summary>
        public static FifoPool<ICommConnection, int> AuthPendingConnections { get; } = new FifoPool<ICommConnection, int>();
        private static bool AllowNonSsl { get; set; }

        private int serverState = -1; // 1 means landanix server is active in DB

		/// <summary>
		/// Start listntening.
		/// </summary>
		public async Task Start()
		{
			GlobalWatch.Start();
			var configuration = Container.GetService<IConfigurationService>().Get().AppConfiguration;
			var globConfig = Container.GetService<IConfigurationService>().Get();
			var sqlConnectionString = globConfig.GlobalConfiguration["sqlConnectionString"];

			var serverConfig = configuration.GetSection("agent_server");

			var chatMuxService = Container.GetService<IChatMuxMessageService>();
			chatMuxService.ListenToChatMuxMessage();

			await Container.GetService<IDeviceConfigurationService>().Init();

			// Installed before the configuration helpers run so the Log.Info lines they emit reach
			// the file writer.
			Log.LogWriter = FileLogWriter.Instance;
			CommEnvironment.UseSpinWait = serverConfig.GetValue<bool>("use_spin_wait", true);
			_server = new Dratavo.MobiControl.DeploymentServer.Server();

			// Throws FileNotFoundException when neither the store nor the file yields a
			// certificate, ending Start before any service is registered or port opened.
			doSslStuff(configuration);

			// Must follow the creation of _server: the queue, authentication, pool-size and
			// throttle settings in doLoggingStuff are applied only when _server is not null.
			doLoggingStuff(configuration);

			var connectionValidator = Container.GetService<IConnectionValidator>();
			// Each of these services answers over a service channel only after the validator's
			// EnsureValidated check; XSight commands use the DS connection check instead, and the
			// two indoor services a per-connection client check.
			ServiceChannelFactory.RegisterService(Container.GetService<IXASServerCommands>(), false, _ => connectionValidator.EnsureValidated());
			ServiceChannelFactory.RegisterService(Container.GetService<ILiveViewLandanixService>(), false, _ => connectionValidator.EnsureValidated());
			ServiceChannelFactory.RegisterService(Container.GetService<IFindDeviceLandanixService>(), false, _ => connectionValidator.EnsureValidated());
			ServiceChannelFactory.RegisterService(Container.GetService<IInterMellerexMessageHandler>(), false, _ => connectionValidator.EnsureValidated());

			ServiceChannelFactory.RegisterService(Container.GetService<IXSightCommands>(), false,
				_ => McDsConnectionValidator.EnsureValidDsConnection());

			ServiceChannelFactory.RegisterService(Container.GetService<ILiveViewIndoorService>(), false, 
				c => ClientConnectionVerifier.EnsureClientConnection(c));
			ServiceChannelFactory.RegisterService(Container.GetService<IFindDeviceIndoorService>(), false, 
				c => ClientConnectionVerifier.EnsureClientConnection(c));
		
			Container.GetService<IDataDeliveryService>().RegisterProcessors();

			MessageProtocolHandler.LogMessageDetails = serverConfig.GetValue<bool>("log_details", false);
			_server.Protocol.Queue.UseSynchronizationContext = true; // Important to ensure message ordering!
			_server.Protocol.Queue.Metrics.Enabled = false;
			// Adds broken-pipe notification to the existing flags without clearing the others.
			_server.Protocol.StatusNotifyFlags |= MessageProtocolHandler.ConnectionStatusNotifyFlags.OnBrokenPipe;
			_server.Protocol.Queue.Preprocessor += Preprocessor;
			// On close, the event counter is updated and the connection is removed from the master
			// server selector.
			_server.Protocol.OnConnectionClosed += (_, connection) =>
			{
				LandanixCommServerEvents.ConnectionClosed();
				XdsMasterServerSelector.RemoveServer(connection);
			};
			// The authentication timeout comes from auth_timeout, with 5000 as its default.
			_server.Protocol.RegisterAuthMessages(
				[243, 55],
				serverConfig.GetValue("auth_timeout", 5000),
				200);
			
			// Defaults to 5000; past this capacity the pool evicts entries, and the callback logs
			// a warning and disconnects each one.
			AuthPendingConnections.Capacity = serverConfig.GetValue("max_pending_auth", 5000);
			AuthPendingConnections.PostEvictionCallback = (connection, _) =>
			{
				Log.Warning("{0}: Dropped due to maxed out authentication pending connections", connection);
				connection.Disconnect();
			};
			
			setupSqlPasswords(sqlConnectionString);

            // Register MCC <==> MCS message types
            MessageFactory.Register(typeof(CookedDataMcMsg));
			MessageFactory.Register(typeof(DeviceInfoMcMsg));
			MessageFactory.Register(typeof(DeviceConnectMcMsg));
			MessageFactory.Register(typeof(IcuNoticeMcMsg));
			MessageFactory.Register(typeof(SmartBatteryInfoMcMsg));
			MessageFactory.Register(typeof(DeviceMuxMsg));
			MessageFactory.Register(typeof(CommDebugMsg));
			MessageFactory.Register(typeof(McMessages.CommNotifyMsg));

			LogIoCtsPoolSettings();

			// An empty or absent mc_client:mc_server_cert_file, or a path to no file, logs an
			// error; a non-interactive service then exits with code 1, while an interactive run
			// continues and still opens the port.
			if (!HasValidMcAgentCertificate(globConfig))
			{
				Log.Error("MC server certificate not found. Server cannot start.");
				if (!Environment.UserInteractive) Environment.Exit(1);
			}
			// The port comes from agent_server:port, default 5493; listening begins before the
			// database decides whether this instance may run.
			_server.Start(serverConfig.GetAndValidateValue("port", 5493));

			var landanixInstanceId = byte.Parse(globConfig.AppConfiguration["landanix_instance_id"]);
			// landanix_StartService returns 1 when this instance may run and 0 when it is already
			// running or decommissioned. serverState stays -1 until this returns, so Stop before
			// then skips the database update.
			serverState = await DatabaseSafeGuard.WaitAndRetryAsync(() =>
				setServerState(globConfig)
			);

			// Any value other than 0, not only 1, takes the else branch; on 0 no secret is loaded
			// and the status service is never started.
			if (serverState == 0)
			{
				Log.Info("Server can not start -> already running or decommisioned");

				if (StopService != null)
				{
					StopService();
				}
				else
				{
					Environment.Exit(1);
				}
			}
			else
			{
				// Loads the JWT signing key through the same retry wrapper; the status service
				// starts only after the key is set.
				await DatabaseSafeGuard.WaitAndRetryAsync(() =>
					setSqlSecrets(sqlConnectionString)
				);

				// registering landanix server count in database in order to set status of server
				_landanixStatusService = new LandanixStatusService();
				_landanixStatusService.Start();
			}
		}

		/// <summary>
		/// Opens its own connection, runs the start procedure with the instance id as a byte and
		/// returns the procedure's integer return value; byte.Parse throws for non-numeric ids or
		/// values outside 0 to 255.
		/// </summary>
		private async Task<int> setServerState(Configuration configuration)
		{
			var landanixInstanceId = byte.Parse(configuration.AppConfiguration["landanix_instance_id"]);
            await using var sqlConnection = new SqlConnection(configuration.GlobalConfiguration["sqlConnectionString"]);
            await sqlConnection.OpenAsync();

            await using var cmdCheck = new SqlCommand("landanix_StartService", sqlConnection)
            {
                CommandType = System.Data.CommandType.StoredProcedure,
            };
            cmdCheck.Parameters.AddWithValue("@landanixId", landanixInstanceId);
            cmdCheck.Parameters.Add("@retValue", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.ReturnValue;
            await cmdCheck.ExecuteNonQueryAsync();

            return (int)cmdCheck.Parameters["@retValue"].Value;
        }

		public void Stop()
		{
			// landanix_StopService runs only when this instance was marked active at start. A failure
			// is logged and shutdown continues.
			if (serverState == 1)
			{
				var configuration = Container.GetService<IConfigurationService>().Get();
				var sqlConnectionString = configuration.GlobalConfiguration["sqlConnectionString"];
				var landanixInstanceId = byte.Parse(configuration.AppConfiguration["landanix_instance_id"]);
				try
				{
					using (var sqlConnection = new SqlConnection(sqlConnectionString))
					{
						sqlConnection.Open();
						using (var cmd = new SqlCommand("landanix_StopService", sqlConnection)
						{
							CommandType = System.Data.CommandType.StoredProcedure,
						})
						{
							cmd.Parameters.AddWithValue("@landanixId", landanixInstanceId);

							cmd.ExecuteNonQuery();
						}
						sqlConnection.Close();
					}
				}
				catch (Exception e)
				{
					Log.Error("Error setting server status");
					Log.Error(e.ToString());
				}
			}

			// The status service stop is started but not awaited. The null checks let Stop run
			// even when Start never created the status service or the server.
			_ = _landanixStatusService?.StopAsync();

			_server?.Stop();
			_server?.Dispose();
			_server = null;
		}

		/// <summary>
		/// Reads a single string with ExecuteScalar and turns its UTF-8 bytes into the symmetric
		/// key that JwtSecurityTokenHelpers signs with.
		/// </summary>
		private async Task setSqlSecrets(string sqlConnectionString)
		{
            await using var sqlConnection = new SqlConnection(sqlConnectionString);
            await sqlConnection.OpenAsync();
            await using var cmd = new SqlCommand("landanix_GetServiceSecret", sqlConnection)
            {
                CommandType = System.Data.CommandType.StoredProcedure,
            };

            var secret = (string)await cmd.ExecuteScalarAsync();
			
            JwtSecurityTokenHelpers.JwtSigningKey = new SymmetricSecurityKey(System.Text.Encoding.UTF8.GetBytes(secret));
		}

		/// <summary>
		/// Raises the minimum IO completion threads to the processor count when lower, keeping the
		/// worker minimum; for example, 4 on 8 processors becomes 8. It then creates the local-dump
		/// registry key only when it is absent, leaves an existing key unchanged, and logs and
		/// ignores any registry error.
		/// </summary>
		private void LogIoCtsPoolSettings()
		{
			ThreadPool.GetMinThreads(out var worker, out var iocp);
			var processor = Environment.ProcessorCount;
			Log.Info($"IO Completion Port min threads: {iocp}, Processors: {processor}");

			if (iocp < processor)
				ThreadPool.SetMinThreads(worker, processor);

			try
			{
				const string key = @"SOFTWARE\Microsoft\Windows\Windows Error Reporting\LocalDumps\Dratavo.DorriRo.Agent.Service.exe";
				using (var subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
				{
					if (subKey == null)
					{
						using var createdKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key);
						createdKey.SetValue("DumpFolder", @"C:\ProgramData\DRATAVO", Microsoft.Win32.RegistryValueKind.ExpandString);
						createdKey.SetValue("DumpCount", 3, Microsoft.Win32.RegistryValueKind.DWord);
						createdKey.SetValue("DumpType", 2, Microsoft.Win32.RegistryValueKind.DWord);
						createdKey.Close();
					}
				}
			}
			catch (Exception e)
			{
				Log.Error("Error setting dump handler");
				Log.Error(e.ToString());
			}
		}

		/// <summary>
		/// Registers itself on the configuration reload token at the end, so each configuration
		/// change reapplies the log level, thread limits, flags and database limits.
		/// </summary>
		private void doLoggingStuff(IConfigurationRoot config)
		{
			var logSection = config.GetSection("log_file");

			Log.LogLevel = logSection?.GetValue<Log.LogType>("log_level") ?? Log.LogType.Info;
			FileLogWriter.Instance?.Init(logSection);

			var threadPoolSection = config.GetSection("thread_pool");
			// A max_worker of 0 or absent leaves the thread-pool maximum unchanged; the IO
			// completion maximum is always kept.
			var maxWorkerThreads = threadPoolSection?.GetValue("max_worker", 0) ?? 0;
			if (maxWorkerThreads > 0)
			{
				ThreadPool.GetMaxThreads(out var worker, out var iocp);
				ThreadPool.SetMaxThreads(maxWorkerThreads, iocp);

				Log.Info($"ThreadPool: Max worker: {worker} => {maxWorkerThreads}, max iocp: {iocp}");
			}

			if (_server != null)
			{
				var serverSection = config.GetSection("agent_server");
				var processors = Environment.ProcessorCount;
				// Defaults scale with processors: on 8 processors they are 16 minimum, 128 maximum
				// and 160 burst threads.
				_server.Protocol.Queue.MinThreads = serverSection.GetAndValidateValue("min_threads", processors * 2);
				_server.Protocol.Queue.MaxThreads = serverSection.GetAndValidateValue("max_threads", processors * 16);
				_server.Protocol.Queue.MaxBurstThreads = serverSection.GetAndValidateValue("max_burst_threads", processors * 20);
				_server.Protocol.PulseInterval = serverSection.GetAndValidateValue("pulse_interval", 60);

				Log.Info($"Server: Threads: {_server.Protocol.Queue.MinThreads}/{_server.Protocol.Queue.MaxThreads}/{_server.Protocol.Queue.MaxBurstThreads}, PulseInterval: {_server.Protocol.PulseInterval}");

				DisableAuthentication = serverSection.GetValue("disable_authentication", false);
				Log.Info($"DisableAuthentication: {DisableAuthentication}");

				AllowNonSsl = serverSection.GetValue("allow_non_ssl", false);
				Log.Info($"AllowNonSsl: {AllowNonSsl}");

				// An absolute max_db_pool_size wins; when it is 0 or absent, the per-core value
				// times processors is used, for example 10 per core on 8 processors gives 80. A
				// result of 0 leaves the connection string unchanged.
				var maxPoolSize = serverSection.GetValue<int>("max_db_pool_size");
				if (maxPoolSize == 0)
					maxPoolSize = serverSection.GetValue<int>("max_db_pool_size_per_core") * processors;

				Log.Info($"maxPoolSize: {maxPoolSize}");

				var landanixConfig = Container.GetService<IConfigurationService>().Get().GlobalConfiguration;

				if (maxPoolSize > 0)
				{
					var sqlConnectionStringBuilder = new SqlConnectionStringBuilder(landanixConfig["sqlConnectionString"])
					{
						MaxPoolSize = maxPoolSize
					};
					// Writes the rebuilt string back into the global configuration, so connections
					// created from it afterwards use this pool size.
					landanixConfig["sqlConnectionString"] = sqlConnectionStringBuilder.ToString();
				}

				// Negative means unset. The absolute value is tried first, then the per-core value
				// times processors, and last the connection string's MaxPoolSize. For example, 5
				// per core on 4 processors gives 20; with both unset, -1 times processors stays
				// negative, so the pool size is used. A per-core value of 0 gives 0, which is
				// kept.
				var maxConcurrentProcessings = serverSection.GetValue("max_concurrent_processings", -1);
				if (maxConcurrentProcessings < 0)
					maxConcurrentProcessings = serverSection.GetValue("max_concurrent_processings_per_core", -1) * processors;

				if (maxConcurrentProcessings < 0)
				{
					try
					{
						maxConcurrentProcessings = new SqlConnectionStringBuilder(landanixConfig["sqlConnectionString"]).MaxPoolSize;
					}
					catch
					{
						// Reached when the connection string cannot be parsed into a builder.
						maxConcurrentProcessings = 100; // Safeguard
					}
				}

				MessageThrottler.Init(maxConcurrentProcessings);
				CookedDataMcMsg.UseBulkCopy = serverSection.GetValue("use_bulk_copy", true);
				CookedDataMcMsg.UseTransaction = serverSection.GetValue("use_db_transaction", false);

				Log.Info($"MaxConcurrentProcessings: {maxConcurrentProcessings}, UseBulkCopy: {CookedDataMcMsg.UseBulkCopy}, UseTransaction: {CookedDataMcMsg.UseTransaction}");
			}

			var jwtConfigSection = config.GetSection("jwt_config");
			// Comes from jwt_config:agent_retry_seconds, with 10 as the default.
			DeviceConnectMcMsg.AgentRetryIntervalSeconds = jwtConfigSection?.GetValue("agent_retry_seconds", 10) ?? 10;

			config.GetReloadToken()?.RegisterChangeCallback(_ => doLoggingStuff(Container.GetService<IConfigurationService>().Get().AppConfiguration), null);
		}

		/// <summary>
		/// Tries the LocalMachine store by server_cert_id first, then the server_cert_file setting
		/// (default servercert.pfx) with mc_cert_secret. It throws when both return null, and
		/// enables SSL without requiring a client certificate.
		/// </summary>
		private void doSslStuff(IConfigurationRoot config)
		{
			var serverConfig = config.GetSection("agent_server");

			var cert =
				serverConfig.GetCertificateFromStore("server_cert_id", StoreLocation.LocalMachine)
				?? serverConfig.GetCertificateFromFile("server_cert_file", "servercert.pfx", serverConfig["mc_cert_secret"])
				?? throw new FileNotFoundException("Failed to load server certificate");

			_server.Configuration.Ssl = true;
			_server.Configuration.LocalCertificate = cert;
			_server.Configuration.RequireClientCertificate = false;
		}

		/// <summary>
		/// Builds the tracer settings manager from the SQL connection string and hands its debug
		/// handler to the protocol; TracerManager stays null until this runs.
		/// </summary>
		private void setupSqlPasswords(string sqlConnectionString)
		{
			var settingsProvider = new CommTracerSettingsProvider(sqlConnectionString);
			TracerManager = new CommTracerSettingsManager(new DebugHandler(), settingsProvider);
			_server.Protocol.DebugHandler = TracerManager.DebugHandler;
		}
		
		/// <summary>
		/// Runs on each message the protocol queue takes in, and each failed check throws. Messages
		/// without a connection are internal and are only logged. Otherwise the link must be
		/// encrypted unless AllowNonSsl is set. Unless authentication is disabled, every type
		/// except the check-in, notify and remote call messages needs a validated device context.
		/// </summary>
		private static void Preprocessor(Message message)
		{
			if (message.Connection == null)
			{
				Log.Debug($"Internal message type: {message.Type}");
				return;
			}

			// On linux we cannot know if a connection is SSL or not when error occurs
			if (!AllowNonSsl && !message.Connection.DataLink.IsEncrypted && message.Connection.DataLink.IsConnected)
			{
				throw new InvalidDataException("Connection is not secure");
			}

			// No need to check device connect message. They are used to authenticate
			if (!DisableAuthentication && !(message is DeviceConnectMcMsg) && !(message is Dratavo.Comm.Protocol.CommNotifyMsg) && !(message is Dratavo.MobiControl.DataTypes.Messages.RemoteCallMsg))
			{
				// No context means the device never checked in, so the raw connection is dropped;
				// an existing but unvalidated context is disconnected through the context itself.
				var context = DeviceContextManager.FromConnection(message.Connection);
				if (context == null)
				{
					message.Connection.Disconnect();
					throw new InvalidOperationException($"Invalid message received before agent check-in: {message}");
				}

				if (!context.IsValidated)
				{
					context.Disconnect();
					throw new UnauthorizedAccessException($"Invalid message received before agent is authenticated: {message}");
				}
				
				// Only device info, cooked data and smart battery messages carry a device id, and
				// it must match the context's id ignoring case. For example, ABC12 matches abc12;
				// a mismatch disconnects the device, and other types give null and skip the check.
				var deviceId = message is DeviceInfoMcMsg deviceInfo          ? deviceInfo.DeviceId 
				             : message is CookedDataMcMsg cookedData          ? cookedData.DeviceId 
				             : message is SmartBatteryInfoMcMsg smartBatInfo ? smartBatInfo.DeviceId
				             : null;

				if (deviceId != null && !string.Equals(deviceId, context.DeviceId, StringComparison.OrdinalIgnoreCase))
				{
					context.Disconnect();
					throw new UnauthorizedAccessException($"Invalid device id {deviceId} (shoule be {context.DeviceId}): {message}");
				}
			}
		}

		/// <summary>
		/// True only for a non-empty path that exists on disk; the file itself is not opened here.
		/// </summary>
		private static bool HasValidMcAgentCertificate(Configuration config)
		{
			var mcCertPath = config.AppConfiguration["mc_client:mc_server_cert_file"];
			return !string.IsNullOrEmpty(mcCertPath) && File.Exists(mcCertPath);
		}
	} // Server
}
