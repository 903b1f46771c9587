/*
 * Support request kinds; Text is zero and so the default.
 */
namespace Dratavo.Mellerex.Share.Model.SupportRequest
{
    public enum SupportRequestType
    {
        Text = 0,
        AudioCall = 1,
        VideoCall = 2,
    }
}
