/*
 * Session description made of a type string and SDP text, as in WebRTC.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;

public class RTCSessionDescription
{
    public string Type { get; set; }

    public string Sdp { get; set; }
}
