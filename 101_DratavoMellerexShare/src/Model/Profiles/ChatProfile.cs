/*
 * Chat profile; adds nothing to the shared service profile fields.
 */
namespace Dratavo.Mellerex.Share.Model.Profiles
{
    public class ChatProfile : BaseServiceProfile
    {
    }
}
