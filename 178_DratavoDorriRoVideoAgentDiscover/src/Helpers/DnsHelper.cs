using System.Net;

namespace Dratavo.DorriRo.VideoAgent.Discovery.Helpers;

/// <summary>
/// Helper to get DNS information about a device.
/// </summary>
public static class DnsHelper
{
    /// <summary>
    /// Retrieves the fully-qualified domain name (FQDN) of a device from the supplied IP address.
    /// </summary>
    /// <param name="ipAddress">IP address of device to lookup.</param>
    /// <returns>FQDN or null if not found.</returns>
    public static async Task<string?> GetFqdnAsync(string ipAddress)
    {
        if (string.IsNullOrWhiteSpace(ipAddress))
        {
            return null;
        }

        if (!IPAddress.TryParse(ipAddress, out _))
        {
            return null;
        }

        try
        {
            // Any lookup failure, including no reverse record, is reported as null rather than
            // thrown.
            var hostEntry = await Dns.GetHostEntryAsync(ipAddress);
            return hostEntry.HostName;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Retrieves the DNS host name/label from the supplied IP address.
    /// </summary>
    /// <param name="ipAddress">IP address of device to lookup.</param>
    /// <returns>(Partial) DNS host name or null if not found.</returns>
    public static async Task<string?> GetHostNameAsync(string ipAddress)
    {
        if (string.IsNullOrWhiteSpace(ipAddress))
        {
            return null;
        }

        // Check validity
        if (!IPAddress.TryParse(ipAddress, out _))
        {
            return null;
        }

        var fqdn = await GetFqdnAsync(ipAddress);
        fqdn = fqdn?.Trim();
        // Only the first label is kept: "cam1.example.local" gives "cam1".
        return string.IsNullOrEmpty(fqdn) ? null : fqdn.Split('.')[0];
    }
}
