using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Discovery.Helpers;
using Dratavo.DorriRo.VideoAgent.Discovery.Zeroconf;

namespace Dratavo.DorriRo.VideoAgent.Discovery;

/// <summary>
/// Performs device searches and obtains device information.
/// </summary>
/// <param name="logger">Diagnostics message logging service.</param>
/// <param name="onvifDiscoverer">ONVIF WS-Discovery service.</param>
/// <param name="zeroconfDiscoverer">mDNS Zeroconf discovery service.</param>
public sealed class CameraDiscoverer(
    ILogger<CameraDiscoverer> logger,
    IOnvifDiscoveryClient onvifDiscoverer,
    IZeroconfDiscoverer zeroconfDiscoverer
) : ICameraDiscoverer
{
    private const int ZeroconfTimeoutSeconds = 2;
    private const int OnvifTimeoutSeconds = 2;

    private readonly ILogger<ICameraDiscoverer> _logger = logger;
    private readonly IOnvifDiscoveryClient _onvifDiscoverer = onvifDiscoverer;
    private readonly IZeroconfDiscoverer _zeroconfDiscoverer = zeroconfDiscoverer;

    /// <summary>
    /// Makes a camera search request and waits for responses before returning a list of camera search results.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of camera search results.</returns>
    public async Task<List<CameraInfo>> DiscoverCamerasAsync(CancellationToken cancellationToken)
    {
        // A concurrent bag because both searches run at once and each may add to it; the mDNS
        // search also reads it to merge by IP address.
        var discoveredCameras = new ConcurrentBag<CameraInfo>();

        // Both searches start before either is awaited, so they run side by side and the whole
        // search takes about the longer of the two two-second windows rather than the sum.
        Task onvifSearchTask = DiscoverOnvifDevices(discoveredCameras, cancellationToken);
        // The mDNS results are merged only once the ONVIF search has added its cameras, so a
        // device that answers both searches ends up as one entry.
        Task zeroconfSearchTask = DiscoverZeroconfDevices(discoveredCameras, onvifSearchTask, cancellationToken);

        // Wait for both searches to complete before proceeding
        await Task.WhenAll(onvifSearchTask, zeroconfSearchTask);

        // Add/update each device with DNS information
        await Task.WhenAll(discoveredCameras.Select(AddDnsInfo));

        // Add MAC addresses and manufacturers to discovered cameras
        foreach (var discoveredCamera in discoveredCameras)
        {
            // The ARP lookup must come before the OUI lookup, which needs a MAC address and skips
            // the device when there is none.
            AddMacAddressFromArp(discoveredCamera);
            AddManufacturerFromOui(discoveredCamera);
        }

        foreach (var discoveredCamera in discoveredCameras)
        {
            _logger.LogDebug("Discovered camera: {DiscoveredCamera}", discoveredCamera);
        }

        // The result order follows the bag's enumeration, not discovery order.
        return [.. discoveredCameras];
    }

    /// <summary>
    /// Performs a ONVIF WS-Discovery search for devices and saves the results.
    /// </summary>
    /// <param name="discoveredCameras">Collection of already discovered cameras.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    private async Task DiscoverOnvifDevices(
        ConcurrentBag<CameraInfo> discoveredCameras,
        CancellationToken cancellationToken
    )
    {
        _logger.LogDebug("Discovering devices using ONVIF WS-Discovery");

        var onvifResults = await _onvifDiscoverer.SearchWithProbeAsync(OnvifTimeoutSeconds, cancellationToken);
        _logger.LogInformation("Found {Count} ONVIF devices using WS-Discovery", onvifResults.Count);

        foreach (var onvifResult in onvifResults)
        {
            // A device may advertise several XAddresses; the list is copied so it can be counted
            // and filtered.
            var deviceServiceUrls = onvifResult.XAddresses.ToList();
            var deviceServiceUrl = await GetBestDeviceServiceUrl(deviceServiceUrls);

            var cameraInfo = new CameraInfo
            {
                Details = new CameraDetails
                {
                    IpAddress = onvifResult.Address,
                    Model = onvifResult.Model,
                    Manufacturer = onvifResult.Mfr,
                },
                ConnectionInfo = new CameraConnectionInfo
                {
                    OnvifConnectionInfo = new OnvifConnectionInfo { Enabled = true, Url = deviceServiceUrl },
                },
            };

            // The URL is empty when the device gave no XAddresses, and parsing an empty string as
            // a Uri would throw.
            if (!string.IsNullOrWhiteSpace(deviceServiceUrl))
            {
                // If URL is using HTTPS with DNS, certificate errors can be respected
                var uri = new Uri(deviceServiceUrl);
                // Certificates are only checked for HTTPS URLs with a DNS host name, since a
                // certificate is normally issued for a name, not an IP address; in every other
                // case errors are ignored.
                var shouldValidateCert = uri.Scheme == Uri.UriSchemeHttps && uri.HostNameType == UriHostNameType.Dns;
                cameraInfo.ConnectionInfo.OnvifConnectionInfo.IgnoreCertificateErrors = !shouldValidateCert;
            }

            discoveredCameras.Add(cameraInfo);
        }
    }

    /// <summary>
    /// Processes a list of device service URLs and tries to find the best one that matches specific criteria.
    /// </summary>
    /// <param name="deviceServiceUrls">List of device service URLs.</param>
    /// <returns>Best device service URL or an empty string if none found.</returns>
    private async Task<string> GetBestDeviceServiceUrl(IList<string> deviceServiceUrls)
    {
        if (deviceServiceUrls.Count == 0)
        {
            _logger.LogDebug("No XAddresses found");
            return "";
        }

        var httpsUrls = deviceServiceUrls.Where(url => url.StartsWith("https://", StringComparison.InvariantCulture))
            .ToList();

        string deviceServiceUrl;

        // Try to select HTTPS XAddress first
        if (httpsUrls.Count > 0)
        {
            var httpsUrl = GetDnsPreferredUrl(httpsUrls);
            var httpsUri = new Uri(httpsUrl);

            // If it's already an HTTPS DNS URL, return it
            if (httpsUri.HostNameType == UriHostNameType.Dns)
            {
                _logger.LogDebug("DNS URL found: {DnsUrl}", httpsUri);
                return httpsUrl;
            }

            // Otherwise, try and build an FQDN
            _logger.LogDebug("HTTPS URL that was supplied is not a DNS URL, attempting to build one using FQDN");
            // Reverse lookup of the IP host so the URL can carry a name a certificate can match.
            var fqdn = await DnsHelper.GetFqdnAsync(httpsUri.Host);
            if (fqdn == null)
            {
                // Fall back to original URL
                _logger.LogDebug("FQDN not found, returning non-DNS URL {DeviceServiceUrl}", httpsUri);
                return httpsUrl;
            }

            // Otherwise, build the FQDN HTTPS URL from the supplied HTTPS URL
            var port = httpsUri.IsDefaultPort ? "" : $":{httpsUri.Port}";
            var fqdnHttpsUrl = $"https://{fqdn}{port}{httpsUri.PathAndQuery}";
            _logger.LogDebug("Successfully built HTTPS device service URL from FQDN: {DeviceServiceUrl}", fqdnHttpsUrl);
            return fqdnHttpsUrl;
        }

        // Otherwise, uses the HTTP XAddress if possible, otherwise uses the first XAddress
        deviceServiceUrl = GetDnsPreferredUrl(deviceServiceUrls);
        _logger.LogDebug("Using HTTP device service URL: {DeviceServiceUrl}", deviceServiceUrl);
        return deviceServiceUrl;
    }

    /// <summary>
    /// Processes a list of URLs and selects the first URL it finds that is a DNS URL.
    /// </summary>
    /// <param name="urls">List of URLs.</param>
    /// <returns>First URL with DNS host name, otherwise the first URL if none match the criteria, or an empty string if the list is empty.</returns>
    private static string GetDnsPreferredUrl(IList<string> urls)
    {
        // Every entry is parsed as an absolute Uri, so a malformed XAddress throws here.
        return urls.FirstOrDefault(url => new Uri(url).HostNameType == UriHostNameType.Dns)
            ?? urls.FirstOrDefault()
            ?? "";
    }

    /// <summary>
    /// Performs a device search using Zeroconf and saves the results.
    /// </summary>
    /// <param name="alreadyDiscoveredCameras">Collection of cameras that were already found by the other searches.</param>
    /// <param name="onvifSearchTask">The ONVIF search, awaited before the results are merged.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    private async Task DiscoverZeroconfDevices(
        ConcurrentBag<CameraInfo> alreadyDiscoveredCameras,
        Task onvifSearchTask,
        CancellationToken cancellationToken
    )
    {
        _logger.LogDebug("Discovering devices using mDNS");

        string[] serviceTypes =
        [
            ZeroconfDiscoverer.AxisVideoServiceName,
            ZeroconfDiscoverer.HanwhaServiceName,
            ZeroconfDiscoverer.VapixHttpServiceName,
            ZeroconfDiscoverer.VapixHttpsServiceName,
        ];

        var zeroconfResults = await _zeroconfDiscoverer.DiscoverZeroconfServicesAsync(
            serviceTypes,
            ZeroconfTimeoutSeconds,
            cancellationToken
        );
        _logger.LogInformation("Found {Count} devices using Zeroconf", zeroconfResults.Count);
        await onvifSearchTask;

        foreach (var zeroconfResult in zeroconfResults)
        {
            // Check if the device is already in the results from ONVIF search
            var cameraInfo = alreadyDiscoveredCameras.FirstOrDefault(c =>
                c.Details.IpAddress == zeroconfResult.IpAddress
            );
            if (cameraInfo == null)
            {
                // If it's not already there, create it and save
                cameraInfo = new CameraInfo { Details = new CameraDetails { IpAddress = zeroconfResult.IpAddress } };

                alreadyDiscoveredCameras.Add(cameraInfo);
            }

            // Enrich the postion of already discovered cameras found with ONVIF search.
            if (zeroconfResult.Serial != null)
            {
                cameraInfo.Details.Serial = zeroconfResult.Serial;
            }

            if (zeroconfResult.MacAddress != null)
            {
                cameraInfo.Details.MacAddress = zeroconfResult.MacAddress;
            }

            if (zeroconfResult.Model != null)
            {
                cameraInfo.Details.Model = zeroconfResult.Model;
            }
        }
    }

    /// <summary>
    /// Adds a device's MAC address (if it isn't already available) from the system ARP table.
    /// </summary>
    /// <param name="cameraInfo">Discovered device information object.</param>
    private void AddMacAddressFromArp(CameraInfo cameraInfo)
    {
        // A MAC address already taken from mDNS is not replaced.
        if (cameraInfo.Details.MacAddress != null)
        {
            return;
        }

        _logger.LogDebug("Attempting to get MAC address for {IP} using ARP", cameraInfo.Details.IpAddress);
        // The IP address is never null here: both searches set it on every entry.
        var macAddress = ArpHelper.GetMacAddress(cameraInfo.Details.IpAddress!);
        _logger.LogDebug("Found MAC address for device: {MacAddress}", macAddress);
        cameraInfo.Details.MacAddress = macAddress;
    }

    /// <summary>
    /// Adds a device's manufacturer (if it isn't already available) using a database of MAC address manufacturers (OUI).
    /// </summary>
    /// <param name="cameraInfo">Discovered device information object.</param>
    private void AddManufacturerFromOui(CameraInfo cameraInfo)
    {
        // Only attempt lookup if we have a MAC address and not already set from ONVIF search
        if (cameraInfo.Details.Manufacturer != null || cameraInfo.Details.MacAddress == null)
        {
            return;
        }

        _logger.LogDebug("Attempting to get manufacturer using OUI lookup");
        var manufacturer = OuiLookup.GetManufacturer(cameraInfo.Details.MacAddress);
        _logger.LogDebug("Found manufacturer for device: {Manufacturer}", manufacturer);
        cameraInfo.Details.Manufacturer = manufacturer;
    }

    /// <summary>
    /// Adds DNS host name and fully-qualified domain name (FQDN) to a device's information (if it isn't already available).
    /// </summary>
    /// <param name="cameraInfo">Discovered device information object.</param>
    private async Task AddDnsInfo(CameraInfo cameraInfo)
    {
        var ipAddress = cameraInfo.Details.IpAddress;

        if (cameraInfo.Details.Fqdn == null)
        {
            _logger.LogDebug("Attempting to lookup FQDN for {IP} using DNS", ipAddress);
            var fqdn = await DnsHelper.GetFqdnAsync(ipAddress!);
            if (fqdn == null)
            {
                _logger.LogDebug("Unable to retrieve FQDN for {IP}", ipAddress);
                // Without an FQDN the host name lookup is skipped too, since it is derived from
                // the same reverse lookup.
                return;
            }

            _logger.LogDebug("Found FQDN via DNS: {FQDN}", fqdn);
            cameraInfo.Details.Fqdn = fqdn;
        }

        if (cameraInfo.Details.HostName == null)
        {
            _logger.LogDebug("Attempting to lookup hostname for {IP} using DNS", ipAddress);
            // This repeats the reverse DNS query; the result is the first label of the FQDN.
            var hostname = await DnsHelper.GetHostNameAsync(ipAddress!);
            if (hostname == null)
            {
                _logger.LogDebug("Unable to retrieve hostname for {IP}", ipAddress);
                return;
            }

            _logger.LogDebug("Found hostname via DNS: {Hostname}", hostname);
            cameraInfo.Details.HostName = hostname;
        }
    }
}
