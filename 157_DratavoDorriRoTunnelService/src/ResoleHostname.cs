/*
 * Resolves a host name through DNS and returns its addresses as a single string, or the exception
 * text if resolution fails.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using Dratavo.Comm;

namespace Dratavo.DorriRo.Tunnel.Service
{
    public static class ResoleHostname
    {
        public static string ResolveHostnameToIpAddress(string hostname)
        {
            try
            {
                var response = Dns.GetHostAddresses(hostname);

                var IpList = response.ToList()
                    .Select(ipaddress => $"{ipaddress.AddressFamily}:{ipaddress}"); 

                return String.Join("/",IpList);

            }
            catch (SocketException ex)
            {
                Log.Event("Unable to resolve the hostname {0}", hostname);
                // On a socket error the exception message is returned in place of addresses.
                return ex.Message;
            }
        }

    }
}
