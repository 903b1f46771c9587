/*
 * Keeps an in-memory cache of host models keyed by internal host id, loaded from the database in
 * the constructor. The cache holds only hosts whose path matches the configured ValraNix path.
 * Reads go straight to the concurrent dictionary without the lock. The IHostEvents callbacks,
 * which DefaultHostProvider calls after its database writes, update cached models in place under
 * m_hostsLock. When a pinged or stopped host is unknown, they reload the whole cache instead.
 * Expiry is recalculated from HostConfig on reads and on most changes, so the cache follows
 * startup, ping, stop and override changes without re-querying the database.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.DataProviders;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Framework.SelfHost.Configuration;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Models;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers
{
    public class ReadOnlyHostProvider : IReadOnlyHostProvider, IHostEvents
    {
        private static readonly ILog s_logger = LogManager.GetLogger(typeof(ReadOnlyHostProvider));

        /// <summary>
        /// Serialises writers to Hosts and its models. C# locks are re-entrant, so LoadHosts can
        /// take this lock again from inside the ping and stop handlers.
        /// </summary>
        private readonly object m_hostsLock = new object();

        public ReadOnlyHostProvider(Database.Interface.IHostDataProviderEx hostDataProvider, IConfigurationManager configurationManager, HostConfig hostConfig, IConfigurationProvider configurationProvider)
        {
            HostDataProvider = hostDataProvider;
            ConfigurationManager = configurationManager;
            HostConfig = hostConfig;
            ConfigurationProvider = configurationProvider;
            // Must run before the log line that follows, which reads Hosts.Count.
            LoadHosts();
            s_logger.InfoFormat("ReadOnlyHostProvider is instantiated with {0} hosts", Hosts.Count);
        }

        protected Database.Interface.IHostDataProviderEx HostDataProvider { get; }

        protected HostConfig HostConfig { get; }

        private IConfigurationManager ConfigurationManager { get; }

        private IConfigurationProvider ConfigurationProvider { get; }

        /// <summary>
        /// LoadHosts replaces the whole dictionary rather than clearing it.
        /// </summary>
        private ConcurrentDictionary<int, HostModel> Hosts { get; set; }

        protected ServiceConfigCollection ServicesConfig => ConfigurationManager.GetSection<ServiceConfigCollection>("services");

        /// <summary>
        /// Single throws when the cache holds no host marked current or more than one. The event
        /// handlers' log lines read this property, so they throw in that case too.
        /// </summary>
        public HostModel CurrentHost => GetHosts(excludeCurrent: false, excludeInactive: false).Single(host => host.IsCurrent);

        public IEnumerable<HostModel> GetHosts()
        {
            return GetHosts(excludeCurrent: false, excludeInactive: false);
        }

        public IEnumerable<HostModel> GetHosts(bool excludeCurrent, bool excludeInactive)
        {
            s_logger.TraceBegin();
            // This is a deferred LINQ query, so the filtering and expiry recalculation run each
            // time the caller enumerates, after TraceEnd has logged and outside the lock.
            // excludeCurrent drops the IsCurrent host; excludeInactive keeps only active hosts.
            var result = Hosts.Values.Select(host => host.CalculateHostExpiry(HostConfig)).Where(host => (!excludeCurrent || !host.IsCurrent) && (!excludeInactive || host.IsActive));

            s_logger.TraceEnd();
            return result;
        }

        public HostModel GetHost(Guid id)
        {
            // Converts the public Guid to the internal id with a database call, then reads the
            // cache, which throws NotFoundException if the host is not cached.
            var hostId = HostDataProvider.ResolveInternalId(id);
            return GetHost(hostId);
        }

        public void OnHostStarted(HostModel host)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            lock (m_hostsLock)
            {
                // A host not yet cached is added. An existing one keeps its instance and only
                // copies startup time, ping time and status from the event before expiry is
                // recomputed.
                Hosts.AddOrUpdate(host.HostId, (hostId) => host.CalculateHostExpiry(HostConfig), (hostId, currentHost) =>
                {
                    currentHost.LastStartupDate = host.LastStartupDate;
                    currentHost.LastPingDate = host.LastPingDate;
                    currentHost.Status = host.Status;
                    return currentHost.CalculateHostExpiry(HostConfig);
                });
            }

            s_logger.DebugFormat("Host {0} registered as started on host {1}", host.HostId, CurrentHost.HostId);
        }

        public void OnHostPing(int hostId)
        {
            lock (m_hostsLock)
            {
                // Changes the shared cached object in place; readers of the model's fields do not
                // take the lock.
                if (Hosts.TryGetValue(hostId, out var host))
                {
                    host.LastPingDate = DateTime.UtcNow;
                    host.CalculateHostExpiry(HostConfig);
                    s_logger.DebugFormat("Updated LastPingDate for host {0} on host {1}", hostId, CurrentHost.HostId);
                }
                else
                {
                    s_logger.WarnFormat("Failed to find host {0}. Currently on host {1}. Reloading hosts from database.", hostId, CurrentHost.HostId);
                    // The ping is not applied after the reload; the host's ping time is whatever
                    // the database returned.
                    LoadHosts();
                }
            }
        }

        public void OnHostStopped(int hostId)
        {
            lock (m_hostsLock)
            {
                if (Hosts.TryGetValue(hostId, out var host))
                {
                    // Only Status changes here; expiry is not recalculated.
                    host.Status = HostStatus.Stopped;
                    s_logger.DebugFormat("Updated Status to Stopped for host {0} on host {1}", hostId, CurrentHost.HostId);
                }
                else
                {
                    s_logger.WarnFormat("Failed to find host {0}. Currently on host {1}. Reloading hosts from database.", hostId, CurrentHost.HostId);
                    LoadHosts();
                }
            }
        }

        public void OnHostUpdated(HostModel host)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            lock (m_hostsLock)
            {
                // Only the override flag is copied into an existing cached host.
                Hosts.AddOrUpdate(host.HostId, (hostId) => host.CalculateHostExpiry(HostConfig), (hostId, currentHost) =>
                {
                    currentHost.OverrideValraNixUrl = host.OverrideValraNixUrl;
                    return currentHost.CalculateHostExpiry(HostConfig);
                });
            }

            s_logger.DebugFormat("Host {0} registered as updated on host {1}", host.HostId, CurrentHost.HostId);
        }

        public ValraNixUri GetValraNixUri()
        {
            string url;
            // The current host's own Url is used only when its override flag is set; otherwise the
            // URL from the ValraNixUriParts configuration is returned.
            if (CurrentHost != null && CurrentHost.OverrideValraNixUrl)
            {
                url = CurrentHost.Url;
            }
            else
            {
                url = ConfigurationProvider.ReadConfiguration<ValraNixUriParts>().Url;
            }

            return new ValraNixUri { Uri = url };
        }

        private HostModel GetHost(int hostId)
        {
            s_logger.TraceBegin();
            Hosts.TryGetValue(hostId, out var host);

            if (host == null)
            {
                throw new NotFoundException();
            }

            // Recomputes expiry on the cached instance itself before returning it.
            host.CalculateHostExpiry(HostConfig);
            s_logger.TraceEnd();
            return host;
        }

        private void LoadHosts()
        {
            lock (m_hostsLock)
            {
                var configuredPath = GetConfiguredPath();
                // Only hosts whose path matches the configured path, after trimming slashes on both
                // sides, are kept. For example, "/dorriro/" and "dorriro" match.
                var hosts = HostDataProvider.GetAll().Select(host => host.ToModel(ServicesConfig, HostConfig)).Where(host => host.Path.Trim('/') == configuredPath);

                // ToDictionary throws if two loaded rows share a HostId. The new dictionary is
                // swapped in whole, so a reader already enumerating the old one keeps seeing the
                // old hosts.
                Hosts = new ConcurrentDictionary<int, HostModel>(hosts.ToDictionary(host => host.HostId, host => host));
            }
        }

        private string GetConfiguredPath()
        {
            // Both this path and each host path in LoadHosts are trimmed of slashes before they
            // are compared.
            return ConfigurationProvider.ReadConfiguration<ValraNixUriParts>().Path.Trim('/');
        }
    }
}
