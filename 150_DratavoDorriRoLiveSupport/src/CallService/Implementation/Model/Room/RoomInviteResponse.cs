/*
 * The outcome of a room invite: whether it was accepted, the optional invite message sent back,
 * and a FailureReason. FailureReason is not nullable, so it holds its default value when nothing
 * sets it.
 */
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model.Room;

[ExcludeFromCodeCoverage]
public class RoomInviteResponse
{
    public bool HasAccepted { get; set; }
    public UnifiedMessage<CallInviteMessage>? ResponseMessage { get; set; }
    public FailureReason FailureReason { get; set; }
}
