/*
 * Call modes; video is zero, so an unset value means a video call.
 */
namespace Dratavo.Mellerex.Share.Model.Configuration
{
    public enum CallMode
    {
        VideoCall = 0,
        VoiceCall = 1,
    }
}
