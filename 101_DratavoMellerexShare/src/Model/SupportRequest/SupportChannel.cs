/*
 * Support channels; None at 0 means no channel is set.
 */
namespace Dratavo.Mellerex.Share.Model.SupportRequest
{
    public enum SupportChannel
    {
        None = 0,
        Text = 1,
        Voice = 2,
        Video = 3,
    }
}
