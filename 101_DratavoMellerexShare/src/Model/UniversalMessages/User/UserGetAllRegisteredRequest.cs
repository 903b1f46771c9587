/*
 * Request with no fields; the message type alone asks for all registered users.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.User
{
    public class UserGetAllRegisteredRequest : MellerexMessage
    {
    }
}
