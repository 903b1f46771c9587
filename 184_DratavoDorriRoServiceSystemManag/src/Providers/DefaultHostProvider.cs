/*
 * Records the running process's own host in the host table and keeps that record current through
 * startup, ping and stop. RegisterStartup looks for the host flagged current in the read-only
 * provider. If there is none, it inserts a new row built from the "system" service config and the
 * machine name. Either way it remembers the host's id in a static field. Ping and RegisterStop
 * rely only on that static id, so they change no row until RegisterStartup has run in this
 * process, and the id is shared by every instance. Each change is written to the database, passed
 * to IHostEvents so an in-memory host cache can follow it, and announced as a Host.* message.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using log4net;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.SelfHost.Configuration;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Models;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    public class DefaultHostProvider : IHostProvider
    {
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(DefaultHostProvider));
        /// <summary>
        /// Internal id of this process's host, set by RegisterStartup. It is static, so all
        /// instances share it, and it stays null until startup is registered.
        /// </summary>
        private static int? s_currentHostId;

        public DefaultHostProvider(IHostDataProviderEx hostDataProvider, IReadOnlyHostProvider readOnlyHostProvider,
            IHostEvents hostEvents, IConfigurationManager configurationManager, HostConfig hostConfig, IMessenger messenger)
        {
            HostDataProvider = hostDataProvider ?? throw new ArgumentNullException(nameof(hostDataProvider));
            ReadOnlyHostProvider = readOnlyHostProvider ?? throw new ArgumentNullException(nameof(readOnlyHostProvider));
            HostEvents = hostEvents ?? throw new ArgumentNullException(nameof(hostEvents));
            ConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            HostConfig = hostConfig ?? throw new ArgumentNullException(nameof(hostConfig));
            Messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
        }

        private IHostDataProvider HostDataProvider { get; }

        private IReadOnlyHostProvider ReadOnlyHostProvider { get; }

        private IHostEvents HostEvents { get; }

        private IMessenger Messenger { get; }

        private IConfigurationManager ConfigurationManager { get; }

        private HostConfig HostConfig { get; }

        /// <summary>
        /// Re-read from configuration on every access rather than stored.
        /// </summary>
        private ServiceConfigCollection ServicesConfig => ConfigurationManager.GetSection<ServiceConfigCollection>("services");

        public void RegisterStartup()
        {
            s_logger.TraceBegin();
            var startupDate = DateTime.UtcNow;
            // An existing host marked current in the read-only provider is reused; otherwise a new
            // row is inserted in the else branch.
            var currentHost = ReadOnlyHostProvider.GetHosts().FirstOrDefault(host => host.IsCurrent);

            if (currentHost != null)
            {
                currentHost.LastStartupDate = startupDate;
                currentHost.LastPingDate = startupDate;
                // Expiry is recomputed from the new ping time before the model is written back.
                currentHost.CalculateHostExpiry(HostConfig);
                currentHost.Status = HostStatus.Started;
                // The column argument is the bitwise complement of the startup, ping and status
                // columns, the three fields just set; the model's other fields go through ToData
                // unchanged.
                HostDataProvider.Update(currentHost.ToData(), ~(HostDataColumns.LastStartupDate | HostDataColumns.LastPingDate | HostDataColumns.Status));
            }
            else
            {
                var serviceConfig = ServicesConfig.GetConfig("system");
                // Path is the system endpoint with every "/system" removed, ignoring case: an
                // endpoint of "/dorriro/system" gives "/dorriro". The host name comes from
                // BuildHost and the public id from the services section.
                var hostData = new HostData
                {
                    HostPublicId = ServicesConfig.HostId,
                    Transport = serviceConfig.Scheme,
                    Host = BuildHost(),
                    Port = serviceConfig.Port,
                    Path = serviceConfig.EndPoint.Replace("/system", string.Empty, StringComparison.OrdinalIgnoreCase),
                    LastStartupDate = startupDate,
                    LastPingDate = startupDate,
                    Status = (int)HostStatus.Started
                };

                HostDataProvider.Insert(hostData);
                // The inserted data is converted back to a model for the event and the message;
                // only this branch raises OnHostStarted.
                currentHost = hostData.ToModel(ServicesConfig, HostConfig);

                HostEvents.OnHostStarted(currentHost);
            }

            // Setting the static id is what lets Ping and RegisterStop act later.
            s_currentHostId = currentHost.HostId;
            // Not awaited: startup continues without waiting for the message to be sent.
            Messenger.PublishAsync("Host.Started", currentHost);
            s_logger.TraceEnd();
        }

        public void Ping()
        {
            s_logger.TraceBegin();

            if (s_currentHostId.HasValue)
            {
                // Writes only a new ping time for the remembered id, then tells the host cache.
                HostDataProvider.Update(new HostData
                {
                    Id = s_currentHostId.Value,
                    LastPingDate = DateTime.UtcNow
                }, ~HostDataColumns.LastPingDate);

                HostEvents.OnHostPing(s_currentHostId.Value);
            }
            else
            {
                s_logger.Warn("Cannot ping. No current host");
            }

            // Published even when no host is registered, in which case the payload is null.
            Messenger.PublishAsync("Host.Ping", s_currentHostId);
            s_logger.TraceEnd();
        }

        public void RegisterStop()
        {
            s_logger.TraceBegin();

            if (s_currentHostId.HasValue)
            {
                HostDataProvider.Update(new HostData
                {
                    Id = s_currentHostId.Value,
                    Status = (int)HostStatus.Stopped
                }, ~HostDataColumns.Status);

                HostEvents.OnHostStopped(s_currentHostId.Value);
                // Unlike the other messages, this one is waited on, but only for
                // HostStoppedMessageTimeoutInSeconds: a value of 5 gives Wait(5000). On timeout,
                // stopping carries on after a warning.
                if (!Messenger.PublishAsync("Host.Stopped", s_currentHostId)
                    .Wait(HostConfig.HostStoppedMessageTimeoutInSeconds * 1000))
                {
                    s_logger.WarnFormat("Timed out while sending {0} message. Continuing to stop service.", "Host.Stopped");
                }
            }
            else
            {
                s_logger.Warn("Cannot register stop. No current host.");
            }

            s_logger.TraceEnd();
        }

        public async Task<HostModel> UpdateOverrideValraNixUrl(Guid publicId, bool overrideValraNixUrl)
        {
            s_logger.TraceBegin();
            // The lookup is by public Guid, so this can change any host's row, not only the
            // current one.
            var host = await HostDataProvider.GetByHostPublicIdAsync(publicId);

            if (host == null)
            {
                s_logger.ErrorFormat("Host '{0}' is not found.", publicId);
                throw new NotFoundException();
            }

            host.OverrideValraNixUrl = overrideValraNixUrl;
            // Only the override flag is changed. The updated model then refreshes the cache
            // through OnHostUpdated before the Host.Updated message is awaited.
            await HostDataProvider.UpdateAsync(host, ~HostDataColumns.OverrideValraNixUrl);

            var model = host.ToModel(ServicesConfig, HostConfig);
            HostEvents.OnHostUpdated(model);
            await Messenger.PublishAsync("Host.Updated", model);
            s_logger.TraceEnd();
            return model;
        }

        /// <summary>
        /// Builds a fully qualified name when the machine reports a DNS domain: machine "node1"
        /// with domain "lan" gives "node1.lan". With no domain, the bare machine name is returned.
        /// </summary>
        private static string BuildHost()
        {
            var host = Environment.MachineName;
            var domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;

            if (!string.IsNullOrEmpty(domainName))
            {
                host += '.' + domainName;
            }

            return host;
        }
    }
}
