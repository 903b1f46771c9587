/*
 * Builds media and PTZ service wrappers from a device capabilities object supplied at
 * construction, without querying the service endpoints. Each method reads the endpoint address
 * from that object and asks the SOAP client builder for a typed proxy. The request carries the
 * stored certificate flag and time offset plus the caller's credentials, and the result is
 * wrapped. Nothing is awaited: results come back as completed tasks. Null stands for a missing
 * capability or a proxy the builder did not produce, and each of these cases is logged as a
 * warning.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.Media;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.Media.Capabilities;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.PTZ;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.PTZ.Capabilities;
using Dratavo.DorriRo.VideoAgent.ONVIF.SOAP;

namespace Dratavo.DorriRo.VideoAgent.ONVIF.Service;

public sealed class LegacyServiceClientFactory : IServiceClientFactory
{
    private readonly ILogger<LegacyServiceClientFactory> _logger;
    private readonly ISoapClientBuilder _soapClientBuilder;
    /// <summary>
    /// The object itself is dereferenced on every call, but its Media and PTZ entries may each be
    /// null and are checked separately.
    /// </summary>
    private readonly SharpOnvifClient.DeviceMgmt.Capabilities _capabilities;
    private readonly bool _ignoreCertificateErrors;
    /// <summary>
    /// Passed to every BuildClient call here, so the optional offset parameter of the builder is
    /// never left at null by this factory.
    /// </summary>
    private readonly TimeSpan _legacyAuthenticationOffset;

    public LegacyServiceClientFactory(ILogger<LegacyServiceClientFactory> logger,
                                      ISoapClientBuilder soapClientBuilder,
                                      SharpOnvifClient.DeviceMgmt.Capabilities capabilities,
                                      bool ignoreCertificateErrors,
                                      TimeSpan legacyAuthenticationOffset)
    {
        _logger = logger;
        _soapClientBuilder = soapClientBuilder;
        _capabilities = capabilities;
        _ignoreCertificateErrors = ignoreCertificateErrors;
        _legacyAuthenticationOffset = legacyAuthenticationOffset;
    }

    public Task<MediaService?> CreateMediaServiceClient(string username, string password)
    {
        if (_capabilities.Media is null)
        {
            _logger.LogWarning("Could not find media service on device");
            return Task.FromResult((MediaService?)null);
        }

        _logger.LogInformation("Media service available, creating media client");
        string mediaUrl = _capabilities.Media.XAddr;
        // RTP over TCP is the only streaming flag carried over, and it comes from the capabilities
        // object given at construction rather than from the media endpoint.
        MediaServiceCapabilities mediaServiceCapabilities = new()
        {
            StreamingCapabilities = new StreamingCapabilities
            {
                RtpTcp = _capabilities.Media.StreamingCapabilities.RTP_TCP
            }
        };

        SharpOnvifClient.Media.Media media = _soapClientBuilder.BuildClient<SharpOnvifClient.Media.Media, SharpOnvifClient.Media.MediaClient>(mediaUrl, _ignoreCertificateErrors, _legacyAuthenticationOffset, username, password);
        if (media is null)
        {
            _logger.LogWarning("Could not create media client");
            return Task.FromResult((MediaService?)null);
        }

        // The null-forgiving operator only reconciles Task<MediaService> with the declared
        // nullable result type; the value is never null on this path.
        return Task.FromResult(new MediaService(mediaServiceCapabilities, media))!;
    }

    public Task<PtzService?> CreatePtzServiceClient(string username, string password)
    {
        if (_capabilities.PTZ is null)
        {
            _logger.LogWarning("Could not find PTZ service on device");
            return Task.FromResult((PtzService?)null);
        }

        _logger.LogInformation("PTZ service available, creating PTZ client");
        string ptzUrl = _capabilities.PTZ.XAddr;
        SharpOnvifClient.PTZ.PTZ ptz = _soapClientBuilder.BuildClient<SharpOnvifClient.PTZ.PTZ, SharpOnvifClient.PTZ.PTZClient>(ptzUrl, _ignoreCertificateErrors, _legacyAuthenticationOffset, username, password);
        if (ptz is null)
        {
            _logger.LogWarning("Could not create PTZ client");
            return Task.FromResult((PtzService?)null);
        }

        // MoveStatus is fixed at true on this path, whereas the modern factory reads it from the
        // device's PTZ capabilities answer.
        PtzServiceCapabilities ptzServiceCapabilities = new()
        {
            MoveStatus = true
        };

        return Task.FromResult(new PtzService(ptzServiceCapabilities, ptz))!;
    }
}
