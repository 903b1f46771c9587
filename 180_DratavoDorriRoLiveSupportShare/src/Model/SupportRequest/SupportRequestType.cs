/*
 * Support request kinds: Text 0, AudioCall 1, VideoCall 2.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest
{
    public enum SupportRequestType
    {
        Text,
        AudioCall,
        VideoCall
    }
}
