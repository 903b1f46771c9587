namespace Dratavo.DorriRo.VideoAgent.Discovery.Zeroconf;

/// <summary>
/// Zeroconf (mDNS) service search result.
/// </summary>
public sealed record ZeroconfService
{
    /// <summary>
    /// IP address of the discovered device.
    /// </summary>
    public required string IpAddress { get; init; }

    /// <summary>
    /// Zeroconf service name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Camera model extracted from the Zeroconf response.
    /// </summary>
    public string? Model { get; set; }

    /// <summary>
    /// Camera serial number extracted from the Zeroconf response.
    /// </summary>
    public string? Serial { get; set; }

    /// <summary>
    /// MAC address extracted from the Zeroconf response.
    /// </summary>
    public string? MacAddress { get; set; }

    /// <summary>
    /// Is HTTPS available for the device.
    /// </summary>
    public bool? IsHttpsAvailable { get; set; }
}
