/*
 * WebRTC ICE candidate data; SdpMLineIndex is a plain int, so an absent value reads as 0.
 */
namespace Dratavo.Mellerex.Share.Model.WebRtc
{
    public class RTCIceCandidateInit
    {
        public string Candidate { get; set; }

        public int SdpMLineIndex { get; set; }

        public string SdpMid { get; set; }

        public string UsernameFragment { get; set; }
    }
}
