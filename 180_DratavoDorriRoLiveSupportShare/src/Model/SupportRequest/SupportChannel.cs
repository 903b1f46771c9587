/*
 * Support channels. None is 0, so an unset value reads as None.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest
{
    public enum SupportChannel
    {
        None,
        Text,
        Voice,
        Video,
        InApp,
        InBand
    }
}
