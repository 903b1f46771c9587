/*
 * Builds media and PTZ service wrappers from the service list a device reports, matching each
 * entry by its ONVIF WSDL namespace. For a match, it asks the SOAP client builder for a typed
 * proxy using the entry's address, the stored certificate flag and time offset, and the caller's
 * credentials. It then awaits the proxy's GetServiceCapabilitiesAsync and maps that answer into
 * the agent's capability records. A missing service or an absent proxy yields null with a warning.
 * Exceptions from the capability call are not caught and reach the caller.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.Media;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.Media.Capabilities;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.PTZ;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.PTZ.Capabilities;
using Dratavo.DorriRo.VideoAgent.ONVIF.SOAP;

namespace Dratavo.DorriRo.VideoAgent.ONVIF.Service;

public sealed class ModernServiceClientFactory : IServiceClientFactory
{
    /// <summary>
    /// These are compared for exact equality with each entry's Namespace. The media value is the
    /// version 1.0 media namespace, and the PTZ value is the version 2.0 PTZ namespace.
    /// </summary>
    internal const string MediaServiceNamespace = "http://www.onvif.org/ver10/media/wsdl";
    internal const string PtzServiceNamespace = "http://www.onvif.org/ver20/ptz/wsdl";

    private readonly ILogger<ModernServiceClientFactory> _logger;
    private readonly ISoapClientBuilder _soapClientBuilder;
    /// <summary>
    /// If several entries share a namespace, only the first one is used.
    /// </summary>
    private readonly SharpOnvifClient.DeviceMgmt.Service[] _services;
    private readonly bool _ignoreCertificateErrors;
    private readonly TimeSpan _legacyAuthenticationOffset;

    public ModernServiceClientFactory(ILogger<ModernServiceClientFactory> logger,
                                      ISoapClientBuilder soapClientBuilder,
                                      SharpOnvifClient.DeviceMgmt.Service[] services,
                                      bool ignoreCertificateErrors,
                                      TimeSpan legacyAuthenticationOffset)
    {
        _logger = logger;
        _soapClientBuilder = soapClientBuilder;
        _services = services;
        _ignoreCertificateErrors = ignoreCertificateErrors;
        _legacyAuthenticationOffset = legacyAuthenticationOffset;
    }

    public async Task<MediaService?> CreateMediaServiceClient(string username, string password)
    {
        // String == is ordinal and case-sensitive, so an entry whose namespace differs only in
        // letter case or by a trailing slash is treated as absent.
        SharpOnvifClient.DeviceMgmt.Service? mediaService = _services.FirstOrDefault(s => s.Namespace == MediaServiceNamespace);
        if (mediaService is null)
        {
            _logger.LogWarning("Could not find media service on device");
            return null;
        }

        _logger.LogInformation("Media service available, creating media client");
        string mediaUrl = mediaService.XAddr;
        SharpOnvifClient.Media.Media mediaClient = _soapClientBuilder.BuildClient<SharpOnvifClient.Media.Media, SharpOnvifClient.Media.MediaClient>(mediaUrl, _ignoreCertificateErrors, _legacyAuthenticationOffset, username, password);
        if (mediaClient is null)
        {
            _logger.LogWarning("Could not create media client");
            return null;
        }

        // This is a call to the media endpoint, so a device that fails here makes the whole method
        // throw rather than return null.
        SharpOnvifClient.Media.Capabilities capabilities = await mediaClient.GetServiceCapabilitiesAsync();
        MediaServiceCapabilities mediaServiceCapabilities = new()
        {
            StreamingCapabilities = new StreamingCapabilities
            {
                RtpTcp = capabilities.StreamingCapabilities.RTP_TCP
            }
        };

        return new MediaService(mediaServiceCapabilities, mediaClient);
    }

    public async Task<PtzService?> CreatePtzServiceClient(string username, string password)
    {
        SharpOnvifClient.DeviceMgmt.Service? ptzService = _services.FirstOrDefault(s => s.Namespace == PtzServiceNamespace);
        if (ptzService is null)
        {
            _logger.LogWarning("Could not find PTZ service on device");
            return null;
        }

        _logger.LogInformation("PTZ service available, creating PTZ client");
        string ptzUrl = ptzService.XAddr;
        SharpOnvifClient.PTZ.PTZ ptzClient = _soapClientBuilder.BuildClient<SharpOnvifClient.PTZ.PTZ, SharpOnvifClient.PTZ.PTZClient>(ptzUrl, _ignoreCertificateErrors, _legacyAuthenticationOffset, username, password);
        if (ptzClient is null)
        {
            _logger.LogWarning("Could not create PTZ client");
            return null;
        }

        SharpOnvifClient.PTZ.Capabilities capabilities = await ptzClient.GetServiceCapabilitiesAsync();
        // The flag counts only when the device marks the optional field as present and sets it
        // true. For example, MoveStatusSpecified false with MoveStatus true yields false.
        PtzServiceCapabilities ptzServiceCapabilities = new()
        {
            MoveStatus = capabilities.MoveStatusSpecified && capabilities.MoveStatus
        };

        return new PtzService(ptzServiceCapabilities, ptzClient);
    }
}
