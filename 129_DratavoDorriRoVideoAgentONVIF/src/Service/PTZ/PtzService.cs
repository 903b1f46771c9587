/*
 * Pairs a PTZ capabilities record with the typed SOAP PTZ proxy. Both are fixed at construction
 * and exposed read-only.
 */
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.PTZ.Capabilities;

namespace Dratavo.DorriRo.VideoAgent.ONVIF.Service.PTZ;

public sealed class PtzService
{
    public PtzServiceCapabilities Capabilities { get; }
    public SharpOnvifClient.PTZ.PTZ PtzClient { get; }

    public PtzService(PtzServiceCapabilities capabilities, SharpOnvifClient.PTZ.PTZ ptzClient)
    {
        Capabilities = capabilities;
        PtzClient = ptzClient;
    }
}
