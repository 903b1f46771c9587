/*
 * Holds a WebRTC session description's type string and its SDP text.
 */
namespace Dratavo.Mellerex.Share.Model.WebRtc
{
    public class RTCSessionDescription
    {
        public string Type { get; set; }

        public string Sdp { get; set; }
    }
}
