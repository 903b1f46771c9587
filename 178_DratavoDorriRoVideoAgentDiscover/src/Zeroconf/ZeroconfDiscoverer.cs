using Microsoft.Extensions.Logging;
using Zeroconf;

namespace Dratavo.DorriRo.VideoAgent.Discovery.Zeroconf;

/// <summary>
/// Discovery method using multi-cast DNS (Zeroconf).
/// </summary>
/// <param name="logger">Logger.</param>
public class ZeroconfDiscoverer(ILogger<ZeroconfDiscoverer> logger) : IZeroconfDiscoverer
{
    internal const string AxisVideoServiceName = "_axis-video._tcp.local.";
    internal const string VapixHttpServiceName = "_vapix-http._tcp.local.";
    internal const string VapixHttpsServiceName = "_vapix-https._tcp.local.";
    internal const string HanwhaServiceName = "_svnp._tcp.local.";

    private readonly ILogger<ZeroconfDiscoverer> _logger = logger;

    /// <summary>
    /// Sends a device discovery request using Multi-cast DNS (Zeroconf) service browsing.
    /// </summary>
    /// <param name="serviceTypes">List of service types to search.</param>
    /// <param name="timeoutSeconds">Timeout in seconds.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Collection of discovered Zeroconf device search results.</returns>
    public async Task<List<ZeroconfService>> DiscoverZeroconfServicesAsync(
        string[] serviceTypes,
        int timeoutSeconds,
        CancellationToken cancellationToken = default
    )
    {
        try
        {
            // All service types are queried in one resolve call, so one host can come back with
            // several of them.
            var responses = await ZeroconfResolver.ResolveAsync(
                serviceTypes,
                TimeSpan.FromSeconds(timeoutSeconds),
                cancellationToken: cancellationToken
            );

            var zeroconfServices = new List<ZeroconfService>();

            foreach (var host in responses)
            {
                // Ignore duplicates (based on IP address)
                if (zeroconfServices.Any(c => c.IpAddress == host.IPAddress))
                {
                    continue;
                }

                var zeroconfService = new ZeroconfService { IpAddress = host.IPAddress, Name = host.DisplayName };
                foreach (var (_, service) in host.Services)
                {
                    switch (service.Name)
                    {
                        case AxisVideoServiceName:
                        case HanwhaServiceName:
                            ProcessAxisAndHanhwa(zeroconfService, host, service);
                            break;

                        case VapixHttpsServiceName:
                            // The HTTPS flag is set only for the VAPIX HTTPS service, never
                            // cleared.
                            zeroconfService.IsHttpsAvailable = true;
                            ProcessVapixHttp(zeroconfService, host, service);
                            break;

                        case VapixHttpServiceName:
                            ProcessVapixHttp(zeroconfService, host, service);
                            break;
                    }
                }

                zeroconfServices.Add(zeroconfService);
            }

            return zeroconfServices;
        }
        catch (Exception)
        {
            // Any failure, including cancellation, yields an empty list so the ONVIF results still
            // return.
            return [];
        }
    }

    private void ProcessAxisAndHanhwa(ZeroconfService zeroconfService, IZeroconfHost host, IService service)
    {
        // Only the first TXT record set is read, and an existing MAC address is kept.
        zeroconfService.MacAddress ??= service.Properties.FirstOrDefault()?.GetValueOrDefault("macaddress");

        // Skip parsing if the Zeroconf response already contains camera information
        if (!string.IsNullOrEmpty(zeroconfService.Model) && !string.IsNullOrEmpty(zeroconfService.Serial))
        {
            _logger.LogDebug("Zeroconf response already contains model and serial, no processing required");
            return;
        }

        // Get some useful of info by parsing the response
        if (!TryExtractAxisOrHanwhaCameraModel(host.DisplayName, out var model, out var serial))
        {
            _logger.LogDebug("Failed to extract data from AXIS/Hanwha zerconf response");
            return;
        }

        _logger.LogDebug("Successfully extracted data from zeroconf response for AXIS/Hanwha camera");
        zeroconfService.Model ??= model;
        // Serial is never null once extraction succeeds.
        zeroconfService.Serial ??= serial!;
    }

    private void ProcessVapixHttp(ZeroconfService zeroconfService, IZeroconfHost host, IService service)
    {
        // VAPIX zeroconf responses also contain serial number
        var serial = service.Properties.FirstOrDefault()?.GetValueOrDefault("sn");
        if (serial != null)
        {
            // A serial from the "sn" property overwrites any serial parsed earlier from the
            // display name.
            zeroconfService.Serial = serial;
        }

        // Skip parsing if the Zeroconf response already contains camera information
        if (!string.IsNullOrEmpty(zeroconfService.Model))
        {
            _logger.LogDebug("VAPIX zeroconf response already contains model, no processing required");
            return;
        }

        // Get some useful of info by parsing the response
        if (!TryExtractAxisOrHanwhaCameraModel(host.DisplayName, out var model, out _))
        {
            _logger.LogDebug("Failed to extract data from AXIS VAPIX zerconf response.");
            return;
        }

        _logger.LogDebug("Successfully extracted data from zeroconf response from VAPIX");
        zeroconfService.Model ??= model!;
    }

    /// <summary>
    /// Try to extract the camera model and serial from a string response returned by an Axis or Hanwha camera using multi-cast DNS.
    /// Example format: AXIS Q6075E PTZ Dome Network Camera - 09761D
    /// </summary>
    /// <param name="value">Value to try and extract camera information from.</param>
    /// <param name="model">Camera model.</param>
    /// <param name="serial">Camera serial.</param>
    /// <returns>Returns true if the extraction is successful, otherwise returns false.</returns>
    private static bool TryExtractAxisOrHanwhaCameraModel(string value, out string? model, out string? serial)
    {
        model = null;
        serial = null;
        if (string.IsNullOrEmpty(value))
        {
            return false;
        }

        // If the response doesn't contain the expected result, bail
        if (!value.Contains('-'))
        {
            return false;
        }

        // The last hyphen splits, so hyphens inside the model survive: "AXIS Q6075E PTZ Dome
        // Network Camera - 09761D" gives model "AXIS Q6075E PTZ Dome Network Camera" and serial
        // "09761D".
        var lastDelimiterIndex = value.LastIndexOf('-');
        model = value[0..lastDelimiterIndex].Trim();
        serial = value[(lastDelimiterIndex + 1)..value.Length].Trim();

        return true;
    }
}
