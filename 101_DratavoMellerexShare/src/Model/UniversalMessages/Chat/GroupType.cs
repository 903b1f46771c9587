/*
 * Chat group kinds; P2P is 0 and Broadcast is 1.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Chat
{
    public enum GroupType
    {
        P2P = 0,
        Broadcast,
    }
}
