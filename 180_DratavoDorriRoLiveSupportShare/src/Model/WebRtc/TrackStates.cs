/*
 * Media track states: Ended 0, Live 1, Muted 2.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc
{
    public enum TrackStates
    {
        Ended,
        Live,
        Muted
    }
}
