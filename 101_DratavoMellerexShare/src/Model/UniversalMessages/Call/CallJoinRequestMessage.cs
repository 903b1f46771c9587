/*
 * Join request that adds no fields; all it carries comes from CallMessage.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call
{
    public class CallJoinRequestMessage : CallMessage
    {
    }
}
