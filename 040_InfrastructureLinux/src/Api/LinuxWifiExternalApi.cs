using System.Net.NetworkInformation;
using System.Net.Sockets;
using Application.Abstractions;
using Domain.ValueObjects;

namespace Infrastructure.Linux.Api;

/// <summary>
/// Addresses of the Wi-Fi link: the first wireless interface that is up (one with a
/// /sys/class/net/&lt;name&gt;/wireless folder). Yields nothing when no such interface is up.
/// </summary>
public sealed class LinuxWifiExternalApi : IExternalApi<WifiExternalInfo>
{
    public async IAsyncEnumerable<WifiExternalInfo> Fetch()
    {
        await Task.CompletedTask;

        var wifi = NetworkInterface.GetAllNetworkInterfaces()
            .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up
                                 && Directory.Exists($"/sys/class/net/{n.Name}/wireless"));
        if (wifi is null)
            yield break;

        var internalIp = wifi.GetIPProperties().UnicastAddresses
            .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString();

        yield return new WifiExternalInfo
        {
            PublicIp = "", // Not known to the device itself
            InternalIp = internalIp ?? "",
            Mac = new Bssid(string.Join(":", wifi.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))))
        };
    }
}
