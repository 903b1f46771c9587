using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Model;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Backend.Tests.FrameworkClient
{
    /// <summary>
    /// One active current host on 127.0.0.1, plus the hosts given.
    /// </summary>
    internal sealed class FakeHostProvider : IReadOnlyHostProvider
    {
        private readonly List<HostModel> _hosts;

        public FakeHostProvider(params HostModel[] otherHosts)
        {
            _hosts = new List<HostModel> { NewHost(1, isCurrent: true) };
            _hosts.AddRange(otherHosts);
        }

        public HostModel CurrentHost => _hosts[0];

        public static HostModel NewHost(int hostId, bool isCurrent = false, HostStatus status = HostStatus.Started) => new HostModel
        {
            HostId = hostId,
            Host = "127.0.0.1",
            IsCurrent = isCurrent,
            Status = status,
            ActiveUntilDate = DateTime.UtcNow.AddMinutes(5)
        };

        public IEnumerable<HostModel> GetHosts() => _hosts;

        public IEnumerable<HostModel> GetHosts(bool excludeCurrent, bool excludeInactive) =>
            _hosts.Where(h => (!excludeCurrent || !h.IsCurrent) && (!excludeInactive || h.IsActive));

        public HostModel GetHost(Guid id) => throw new NotSupportedException();

        public ValraNixUri GetValraNixUri() => throw new NotSupportedException();
    }

    /// <summary>
    /// A "services" section naming the given services, all on one http port under "dorriro/".
    /// </summary>
    internal sealed class FakeServicesConfigurationManager : IConfigurationManager
    {
        private readonly ServiceConfigCollection _services = new ServiceConfigCollection();

        public FakeServicesConfigurationManager(int port, params string[] serviceNames)
        {
            foreach (var name in serviceNames)
            {
                _services.Services.Add(new ServiceConfigSection { Name = name, Scheme = "http", Port = port, EndPoint = "dorriro/" + name });
            }
        }

        public NameValueCollection AppSettings => new NameValueCollection();

        public ConnectionStringSettingsCollection ConnectionStrings => new ConnectionStringSettingsCollection();

        public string GetConnectionString(string connectionStringName) => null;

        public object GetSection(string sectionName) => sectionName == "services" ? _services : null;

        public T GetSection<T>(string sectionName) where T : class => GetSection(sectionName) as T;
    }
}
