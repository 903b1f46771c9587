/*
 * Pairs a media capabilities record with the typed SOAP media proxy. Both are fixed at
 * construction and exposed read-only for callers.
 */
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.Media.Capabilities;

namespace Dratavo.DorriRo.VideoAgent.ONVIF.Service.Media;

public sealed class MediaService
{
    public MediaServiceCapabilities Capabilities { get; }
    public SharpOnvifClient.Media.Media MediaClient { get; }

    public MediaService(MediaServiceCapabilities capabilities, SharpOnvifClient.Media.Media mediaClient)
    {
        Capabilities = capabilities;
        MediaClient = mediaClient;
    }
}
