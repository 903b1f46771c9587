/*
 * One media track with a string id, kind and source type, and an integer state code.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;

public class MediaTrackState
{
    public string Id { get; set; }

    public string Kind { get; set; }

    public string SourceType { get; set; }

    public int State { get; set; }
}
