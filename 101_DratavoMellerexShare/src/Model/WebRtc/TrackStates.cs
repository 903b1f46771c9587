/*
 * Media track states; default(TrackStates) is Ended, because Ended has ordinal 0.
 */
namespace Dratavo.Mellerex.Share.Model.WebRtc
{
    public enum TrackStates
    {
        Ended,
        Live,
        Muted
    }
}
