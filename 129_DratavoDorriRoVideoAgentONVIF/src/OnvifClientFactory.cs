/*
 * Builds an OnvifClient for one device URL in a fixed sequence. It first asks the device for its
 * clock without credentials to compute a time offset, then builds an authenticated device client
 * with that offset and the credentials. Service discovery tries GetServices and, if that yields
 * null, falls back to GetCapabilities; whichever succeeds selects a modern or a legacy
 * service-client factory. That factory gets the same SOAP builder, certificate flag and offset,
 * and creates the media and PTZ service wrappers stored on the returned client.
 */
using Microsoft.Extensions.Logging;
using SharpOnvifClient.DeviceMgmt;
using System.ServiceModel;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.Media;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.PTZ;
using Dratavo.DorriRo.VideoAgent.ONVIF.SOAP;

namespace Dratavo.DorriRo.VideoAgent.ONVIF;

public sealed class OnvifClientFactory(
    ILogger<OnvifClientFactory> logger,
    ILoggerFactory loggerFactory,
    ISoapClientBuilder soapClientBuilder) : IOnvifClientFactory
{
    private readonly ILogger<OnvifClientFactory> _logger = logger;
    private readonly ILoggerFactory _loggerFactory = loggerFactory;
    private readonly ISoapClientBuilder _soapClientBuilder = soapClientBuilder;

    public async Task<OnvifClient> CreateOnvifClientAsync(string url, string username, string password, bool ignoreCertificateErrors)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(url);
        _logger.LogInformation("Creating ONVIF clients for {Url}", url);

        // The offset must be known before the authenticated client is built, because it is passed
        // into BuildClient with the credentials and later into whichever service factory is
        // chosen.
        var legacyAuthenticationOffset = await GetLegacyAuthenticationOffsetAsync(url, ignoreCertificateErrors);
        var deviceClient = _soapClientBuilder.BuildClient<Device, DeviceClient>(url, ignoreCertificateErrors, legacyAuthenticationOffset, username, password);
        if (deviceClient is null)
        {
            _logger.LogWarning("Could not create device client for {Url}", url);
            throw new InvalidOperationException("Error creating ONVIF client");
        }

        var client = new OnvifClient(deviceClient);
        var servicesResponse = await GetServicesAsync(deviceClient);
        IServiceClientFactory serviceClientFactory;
        // A null here means either a CommunicationException from GetServices or a response with no
        // Service array; both route to the legacy path.
        if (servicesResponse is not null)
        {
            _logger.LogDebug("Populating ONVIF services with GetServices");
            var logger = _loggerFactory.CreateLogger<ModernServiceClientFactory>();
            serviceClientFactory = new ModernServiceClientFactory(logger, _soapClientBuilder, servicesResponse, ignoreCertificateErrors, legacyAuthenticationOffset);
        }
        else
        {
            _logger.LogDebug("Could not query ONVIF services using GetServices, trying with legacy GetCapabilities");
            var capabilities = await GetCapabilitiesAsync(deviceClient);
            // Both discovery calls failed, so no service endpoints are known and client creation
            // stops here.
            if (capabilities is null)
            {
                _logger.LogError("Failed to get services and capabilities from device");
                throw new InvalidOperationException("Failed to get services and capabilities from device");
            }

            _logger.LogDebug("Successfully populated ONVIF services with legacy GetCapabilities");
            var logger = _loggerFactory.CreateLogger<LegacyServiceClientFactory>();
            serviceClientFactory = new LegacyServiceClientFactory(logger, _soapClientBuilder, capabilities, ignoreCertificateErrors, legacyAuthenticationOffset);
        }

        // Media is created before PTZ, and both use the same credentials as the device client.
        client.MediaService = await serviceClientFactory.CreateMediaServiceClient(username, password);
        client.PtzService = await serviceClientFactory.CreatePtzServiceClient(username, password);
        return client;
    }

    /// <summary>
    /// Computes device clock minus local clock. Example: the device reports 10:00:05 UTC while the
    /// local clock reads 10:00:00 UTC, giving +5 seconds. Only whole seconds come from the device,
    /// so the result also carries the local fraction of a second.
    /// </summary>
    private async Task<TimeSpan> GetLegacyAuthenticationOffsetAsync(string url, bool ignoreCertificateErrors)
    {
        // Built without credentials, because GetSystemDateAndTime is queried before the offset
        // needed by the authenticated client exists.
        var unauthenticatedDeviceClient = _soapClientBuilder.BuildClient<Device, DeviceClient>(url, ignoreCertificateErrors);
        if (unauthenticatedDeviceClient is null)
        {
            _logger.LogError("Could not create unauthenticated device client for {Url}", url);
            throw new InvalidOperationException("Could not create unauthenticated device client");
        }

        // Exceptions from this call are not caught, so a device that fails here fails the whole
        // CreateOnvifClientAsync.
        var systemDate = await unauthenticatedDeviceClient.GetSystemDateAndTimeAsync();
        // Rebuilt as a UTC DateTime so the subtraction below compares like kinds; an out-of-range
        // field from the device makes this constructor throw.
        var deviceTime = new DateTime(
            systemDate.UTCDateTime.Date.Year,
            systemDate.UTCDateTime.Date.Month,
            systemDate.UTCDateTime.Date.Day,
            systemDate.UTCDateTime.Time.Hour,
            systemDate.UTCDateTime.Time.Minute,
            systemDate.UTCDateTime.Time.Second,
            DateTimeKind.Utc);
        return deviceTime.Subtract(DateTime.UtcNow);
    }

    private async Task<SharpOnvifClient.DeviceMgmt.Service[]?> GetServicesAsync(Device deviceClient)
    {
        try
        {
            _logger.LogDebug("Querying what ONVIF services are available");
            // IncludeCapability is false, so only service namespaces and addresses are requested,
            // not per-service capability details.
            var servicesResponse = await deviceClient.GetServicesAsync(
                new GetServicesRequest
                {
                    IncludeCapability = false
                });

            return servicesResponse.Service;
        }
        catch (CommunicationException communicationException)
        {
            // Only CommunicationException becomes null; any other exception propagates to the
            // caller.
            _logger.LogDebug(communicationException, "Could not query ONVIF services using GetServices");
            return null;
        }
    }

    private async Task<Capabilities?> GetCapabilitiesAsync(Device deviceClient)
    {
        try
        {
            var serviceRequest = new GetCapabilitiesRequest();

            var response = await deviceClient.GetCapabilitiesAsync(serviceRequest);
            return response.Capabilities;
        }
        catch (CommunicationException communicationException)
        {
            // Logged as a warning because, unlike GetServices, there is no further fallback after
            // this call.
            _logger.LogWarning(communicationException, "Could not query ONVIF capabilities");
            return null;
        }
    }
}
