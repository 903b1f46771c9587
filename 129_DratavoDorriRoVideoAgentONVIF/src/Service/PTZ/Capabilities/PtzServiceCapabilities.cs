/*
 * Mutable record with a single flag for PTZ move status support.
 */
namespace Dratavo.DorriRo.VideoAgent.ONVIF.Service.PTZ.Capabilities;

public sealed record PtzServiceCapabilities
{
    public bool MoveStatus { get; set; }
}
