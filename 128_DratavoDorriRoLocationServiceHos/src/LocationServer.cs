/*
 * Runs the comm server as a hosted background service. On start it records this server instance
 * offline, configures the server, hooks certificate checks into message preprocessing, registers
 * the queued comm handlers, opens the ports and makes the instance primary. It then writes an
 * online status every configured number of seconds until cancelled. Stopping closes the server
 * first, waits for the loop to end, then records the instance offline. Every status write goes
 * through one helper that logs and swallows failures, so a failed database write does not end the
 * loop.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Core.Certificates;
using Dratavo.DorriRo.LocationService.Framework.Core.Configuration;
using Dratavo.DorriRo.LocationService.Hosting.Server.Comm;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.DorriRo.LocationService.Hosting.Server
{
    [ExcludeFromCodeCoverage(Justification = "Startup Code")]
    public sealed class LocationServer : BackgroundService
    {
        /// <summary>
        /// Read from the options on each use; the same number sets the loop delay and is passed
        /// with every status write.
        /// </summary>
        private int UpdateFrequency => _config.Value.StatusUpdateFrequencySeconds;

        private readonly IOptions<CommConfiguration> _config;
        private readonly IServiceInstanceRepository _serviceInstanceRepository;
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger<LocationServer> _logger;
        private readonly ICommServer _server;
        private readonly int[] _ports;

        public LocationServer(
            IOptions<CommConfiguration> config,
            ICommServer server,
            IServiceInstanceRepository serviceInstanceRepository,
            IServiceProvider serviceProvider,
            ILogger<LocationServer> logger)
        {
            _config = config;
            // An empty port list falls back to the single port 9450, and the ports are checked
            // against 1024 to 65535 while the service is being constructed, before the server is
            // started.
            _ports = [.. _config.Value.Ports.DefaultIfEmpty(9450)];
            ConfigSettingsValidator.Validate(_ports, 1024, 65535);
            _serviceInstanceRepository = serviceInstanceRepository;
            _serviceProvider = serviceProvider;
            _logger = logger;
            _server = server;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Starting Comm server on ports {Ports}", _ports);

            // Only the loop below writes an online status, so until the ports are open the
            // instance stays recorded as offline.
            await UpdateServiceStatus(false, stoppingToken);

            _server.Configure(_config.Value);
            // Attached before Start, so the validator is already in place when the first port
            // opens.
            _server.MessagePreprocessor += MessageValidator;

            // Replays the handler registrations collected while services were added; they need
            // this built provider to resolve their services.
            ServerDependencies.RegisterCommHandlers(_serviceProvider);

            _server.Start(_ports);

            _logger.LogInformation("Comm server started.");

            await _serviceInstanceRepository.MakeServiceInstancePrimary(_config.Value.ServerId, stoppingToken);

            // Task.Delay throws on cancellation, which ends this method. With
            // StatusUpdateFrequencySeconds set to 30, a status write happens about every 30
            // seconds plus the time the write takes.
            while (!stoppingToken.IsCancellationRequested)
            {
                await UpdateServiceStatus(true, stoppingToken);
                await Task.Delay(TimeSpan.FromSeconds(UpdateFrequency), stoppingToken);
            }
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            // base.StopAsync cancels ExecuteAsync and waits for it, so the offline write that
            // follows cannot be overwritten by a last online write from the loop.
            _server.Stop();
            await base.StopAsync(cancellationToken);
            await UpdateServiceStatus(false, cancellationToken);

            _logger.LogInformation("Comm server stopped.");
        }

        /// <summary>
        /// Registration calls are matched by their exact CallId string and are exempt from the
        /// certificate check.
        /// </summary>
        internal static bool IsRegistrationMessage(Message message) =>
            message is RemoteCallMsg messageCall &&
            messageCall.CallId == "IChannelManager.Register.LocationServiceClientId";

        private async Task UpdateServiceStatus(bool isOnline, CancellationToken cancellationToken)
        {
            try
            {
                await _serviceInstanceRepository.UpdateStatus(_config.Value.ServerId, isOnline, UpdateFrequency, cancellationToken);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failure while the updating of the LocationServer status.");
            }
        }

        /// <summary>
        /// Responses, notify messages and registration calls pass unchecked. Any other message has
        /// its remote certificate checked against the configured filter; on failure the connection
        /// is disconnected and a SecurityException is thrown back to the server that raised the
        /// preprocessor event.
        /// </summary>
        private void MessageValidator(object sender, Message message)
        {
            if (ShouldSkipValidation(message))
            {
                return;
            }

            X509Certificate? remoteCertificate = message.Connection.DataLink.RemoteCertificate;
            // Remote calls are named by their CallId and other messages by their runtime type
            // name; the name is used only in the log scope.
            string messageType = message is RemoteCallMsg messageCall ? messageCall.CallId : message.GetType().Name;

            using IDisposable? scope = _logger.BeginScope("Validating {MessageType}", messageType);

            if (!CertificateValidator.Validate(_config.Value.ClientCertificateFilter, remoteCertificate, _logger))
            {
                message.Connection.Disconnect();
                throw new SecurityException("Invalid certificate provided by client");
            }
        }

        private static bool ShouldSkipValidation(Message message) => message.IsResponse || message is CommNotifyMsg || IsRegistrationMessage(message);

    }
}
