/*
 * Immutable record with one init-only flag for RTP-over-TCP streaming.
 */
namespace Dratavo.DorriRo.VideoAgent.ONVIF.Service.Media.Capabilities;

public sealed record StreamingCapabilities
{
    public bool RtpTcp { get; init; }
}
