using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;

namespace Dratavo.DorriRo.VideoAgent.Discovery.Helpers;

/// <summary>
/// Helper to get external information about a device using the ARP table.
/// </summary>
public static class ArpHelper
{
    /// <summary>
    /// Sends an ARP request to obtain the physical address of the destination IPv4 address.
    /// </summary>
    /// <remarks>Does not work on Linux.</remarks>
    [DllImport("iphlpapi.dll", ExactSpelling = true)]
    private static extern int SendARP(int destIp, int srcIp, byte[] macAddr, ref uint physicalAddrLen);

    /// <summary>
    /// Retrieves the MAC address of a device from a hardware IP address using the ARP table.
    /// </summary>
    /// <param name="ipAddressString">IP address of device to retrieve MAC address for.</param>
    /// <returns>Hardware (MAC) address.</returns>
    public static string? GetMacAddress(string ipAddressString)
    {
        // Throws on a string that is not an IP address.
        var remoteIp = IPAddress.Parse(ipAddressString);
        var macAddress = new byte[6];
        var macAddressLength = (uint)macAddress.Length;

        // The address bytes are packed in network order into an int as the native call expects;
        // source 0 lets the system pick the interface. A nonzero result means no MAC was found.
        var result = SendARP(BitConverter.ToInt32(remoteIp.GetAddressBytes(), 0), 0, macAddress, ref macAddressLength);
        if (result != 0)
        {
            return null;
        }

        // The length returned by the call, not the buffer size, sets how many bytes are formatted,
        // e.g. "00-40-8c-12-34-56".
        var macAddressStrings = new string[macAddressLength];
        for (var i = 0; i < macAddressLength; i++)
        {
            macAddressStrings[i] = macAddress[i].ToString("x2", CultureInfo.InvariantCulture);
        }

        return string.Join("-", macAddressStrings);
    }
}
