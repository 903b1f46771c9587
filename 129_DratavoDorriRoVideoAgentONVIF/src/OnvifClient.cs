/*
 * Holds the device-management SOAP client together with the optional media and PTZ service
 * wrappers that the factory fills in after construction.
 */
using SharpOnvifClient.DeviceMgmt;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.Media;
using Dratavo.DorriRo.VideoAgent.ONVIF.Service.PTZ;

namespace Dratavo.DorriRo.VideoAgent.ONVIF;

public sealed class OnvifClient(Device deviceClient)
{
    public Device DeviceClient { get; set; } = deviceClient;

    public MediaService? MediaService { get; set; }

    public PtzService? PtzService { get; set; }
}
