/*
 * A service profile adding nothing beyond the base service flags.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.Profiles
{
    public class ChatProfile : BaseServiceProfile
    {

    }
}
