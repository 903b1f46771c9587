using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Dratavo.DorriRo.Framework.MobiControl.Client
{
    /// <summary>
    /// Looks up the address of a host for the connection log.
    /// </summary>
    internal static class ResolveHostname
    {
        /// <summary>
        /// Returns the first address the host resolves to; a port after the name ("host:port") is
        /// ignored, and a name that does not resolve is returned as it is.
        /// </summary>
        public static string ResolveHostnameToIPAddress(string hostName)
        {
            try
            {
                var host = new Uri("http://" + hostName).Host;
                return Dns.GetHostAddresses(host).FirstOrDefault()?.ToString() ?? hostName;
            }
            catch (Exception e) when (e is SocketException || e is UriFormatException || e is ArgumentException)
            {
                return hostName;
            }
        }
    }
}
