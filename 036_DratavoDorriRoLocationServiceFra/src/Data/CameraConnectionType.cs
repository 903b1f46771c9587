/*
 * Camera connection kinds stored as short; RtspConnection is 0, Onvif 3.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Data;

public enum CameraConnectionType : short
{
    RtspConnection,
    OnvifConnectionInfo,
    Rtsp,
    Onvif
}
