/*
 * Asks to join the call named by the inherited, required CallId.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;

public class CallJoinRequestMessage : CallMessage
{
}
