// Stands for the Zeroconf package (not served): ResolveAsync browses the given mDNS service types
// with the served Makaretu.Dns.Multicast and returns one host per responding address, with the
// service instances (name and TXT properties) it announced.
using System.Net;
using Makaretu.Dns;

namespace Zeroconf
{
    public interface IService
    {
        string Name { get; }
        int Port { get; }
        IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
    }

    public interface IZeroconfHost
    {
        string DisplayName { get; }
        string IPAddress { get; }
        IReadOnlyDictionary<string, IService> Services { get; }
    }

    internal sealed class Service : IService
    {
        public string Name { get; init; }
        public int Port { get; init; }
        public IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; init; }
    }

    internal sealed class ZeroconfHost : IZeroconfHost
    {
        public string DisplayName { get; init; }
        public string IPAddress { get; init; }
        public Dictionary<string, IService> ServiceMap { get; } = new();
        public IReadOnlyDictionary<string, IService> Services => ServiceMap;
    }

    public static class ZeroconfResolver
    {
        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(IEnumerable<string> protocols, TimeSpan scanTime = default,
            int retries = 2, int retryDelayMilliseconds = 2000, Action<IZeroconfHost> callback = null,
            CancellationToken cancellationToken = default, System.Net.NetworkInformation.NetworkInterface[] netInterfacesToSendRequestOn = null)
        {
            var wanted = protocols.Select(p => p.TrimEnd('.')).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var hosts = new Dictionary<string, ZeroconfHost>();
            using var mdns = new MulticastService();
            mdns.AnswerReceived += (_, e) =>
            {
                var records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();
                foreach (var srv in records.OfType<SRVRecord>())
                {
                    var instance = srv.Name.ToString();
                    var serviceType = wanted.FirstOrDefault(w => instance.EndsWith("." + w, StringComparison.OrdinalIgnoreCase));
                    if (serviceType is null)
                    {
                        continue;
                    }

                    var address = records.OfType<AddressRecord>().FirstOrDefault(a => a.Name == srv.Target)?.Address
                                  ?? e.RemoteEndPoint.Address;
                    var txt = records.OfType<TXTRecord>().Where(t => t.Name == srv.Name)
                        .Select(t => (IReadOnlyDictionary<string, string>)t.Strings
                            .Select(s => s.Split('=', 2))
                            .GroupBy(kv => kv[0])
                            .ToDictionary(g => g.Key, g => g.First().Length > 1 ? g.First()[1] : ""))
                        .ToList();
                    lock (hosts)
                    {
                        var key = address.ToString();
                        if (!hosts.TryGetValue(key, out var host))
                        {
                            var displayName = srv.Name.Labels[0];
                            hosts[key] = host = new ZeroconfHost { DisplayName = displayName, IPAddress = key };
                        }

                        host.ServiceMap[serviceType + "."] = new Service { Name = serviceType + ".", Port = srv.Port, Properties = txt };
                        callback?.Invoke(host);
                    }
                }
            };
            mdns.Start();
            foreach (var protocol in wanted)
            {
                mdns.SendQuery(protocol, type: DnsType.PTR);
            }

            await Task.Delay(scanTime == default ? TimeSpan.FromSeconds(2) : scanTime, cancellationToken);
            mdns.Stop();
            lock (hosts)
            {
                return hosts.Values.ToList<IZeroconfHost>();
            }
        }
    }
}
