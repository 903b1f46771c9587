// Stands for the OnvifDiscovery package (not served): sends a WS-Discovery Probe for ONVIF network
// video transmitters over UDP (multicast 239.255.255.250:3702 unless ProbeEndpoint is set) and
// yields the devices whose ProbeMatches arrive before the timeout.
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using OnvifDiscovery.Models;

namespace OnvifDiscovery
{
    public class Discovery
    {
        private static readonly XNamespace Wsd = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
        private static readonly XNamespace Wsa = "http://schemas.xmlsoap.org/ws/2004/08/addressing";

        /// <summary>
        /// Where the probe is sent; the WS-Discovery multicast group by default.
        /// </summary>
        public static IPEndPoint ProbeEndpoint { get; set; } = new(IPAddress.Parse("239.255.255.250"), 3702);

        public async IAsyncEnumerable<DiscoveryDevice> DiscoverAsync(int timeout, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            using var client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            var messageId = Guid.NewGuid().ToString();
            var probe = $"""
                <?xml version="1.0" encoding="utf-8"?>
                <s:Envelope xmlns:s="http://www.w3.org/2003/05/soap-envelope" xmlns:a="{Wsa}" xmlns:d="{Wsd}" xmlns:dn="http://www.onvif.org/ver10/network/wsdl">
                <s:Header><a:Action s:mustUnderstand="1">{Wsd}/Probe</a:Action><a:MessageID>uuid:{messageId}</a:MessageID>
                <a:ReplyTo><a:Address>{Wsa}/role/anonymous</a:Address></a:ReplyTo><a:To s:mustUnderstand="1">urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To></s:Header>
                <s:Body><d:Probe><d:Types>dn:NetworkVideoTransmitter</d:Types></d:Probe></s:Body></s:Envelope>
                """;
            var bytes = Encoding.UTF8.GetBytes(probe);
            await client.SendAsync(bytes, bytes.Length, ProbeEndpoint);

            using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutSource.CancelAfter(TimeSpan.FromSeconds(timeout));
            var seen = new HashSet<string>();
            while (true)
            {
                UdpReceiveResult result;
                try
                {
                    result = await client.ReceiveAsync(timeoutSource.Token);
                }
                catch (OperationCanceledException)
                {
                    yield break;
                }

                var device = Parse(result, messageId);
                if (device is not null && seen.Add(string.Join(" ", device.XAddresses)))
                {
                    yield return device;
                }
            }
        }

        private static DiscoveryDevice Parse(UdpReceiveResult result, string messageId)
        {
            try
            {
                var document = XDocument.Parse(Encoding.UTF8.GetString(result.Buffer));
                var relatesTo = document.Descendants(Wsa + "RelatesTo").FirstOrDefault()?.Value;
                if (relatesTo is not null && !relatesTo.EndsWith(messageId, StringComparison.Ordinal))
                {
                    return null;
                }

                var match = document.Descendants(Wsd + "ProbeMatch").FirstOrDefault();
                if (match is null)
                {
                    return null;
                }

                var scopes = (match.Element(Wsd + "Scopes")?.Value ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                return new DiscoveryDevice
                {
                    Address = result.RemoteEndPoint.Address.ToString(),
                    Types = (match.Element(Wsd + "Types")?.Value ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries),
                    XAddresses = (match.Element(Wsd + "XAddrs")?.Value ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries),
                    Model = Scope(scopes, "hardware"),
                    Name = Scope(scopes, "name"),
                    Mfr = Scope(scopes, "mfr") ?? Scope(scopes, "manufacturer")
                };
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        private static string Scope(IEnumerable<string> scopes, string key)
        {
            var prefix = "onvif://www.onvif.org/" + key + "/";
            var scope = scopes.FirstOrDefault(s => s.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
            return scope is null ? null : Uri.UnescapeDataString(scope[prefix.Length..]);
        }
    }
}
