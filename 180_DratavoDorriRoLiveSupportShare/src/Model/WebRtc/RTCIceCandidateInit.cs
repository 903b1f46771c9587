/*
 * ICE candidate fields that mirror the WebRTC RTCIceCandidateInit dictionary, with a non-nullable
 * line index.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;

public class RTCIceCandidateInit
{
    public string Candidate { get; set; }

    public int SdpMLineIndex { get; set; }

    public string SdpMid { get; set; }

    public string UsernameFragment { get; set; }
}
