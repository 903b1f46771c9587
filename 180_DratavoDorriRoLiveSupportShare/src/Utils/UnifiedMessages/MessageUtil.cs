/*
 * Extension methods that classify a unified message by the runtime type of its body, and for
 * invites and room transfers also by its MessageName. The out-parameter variants hand back the
 * cast body so callers can test and cast in one step.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.Shared;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;
public static class MessageUtil
{
    public static bool IsCallMessage(this IUnifiedMessage unifiedMessage, out CallMessage? callMessage)
    {
        callMessage = unifiedMessage?.GetBody() as CallMessage;
        return callMessage != null;
    }

    public static bool IsCallInviteMessage(this IUnifiedMessage unifiedMessage, out CallInviteMessage? callMessage)
    {
        callMessage = unifiedMessage?.GetBody() as CallInviteMessage;
        // The out value can be non-null even when this returns false, since a mismatched name
        // alone fails the check.
        return unifiedMessage?.MessageName == "CALL_INVITE"
            && callMessage != null;
    }

    public static bool IsRoomTransferMessage(this IUnifiedMessage unifiedMessage, out RoomMessage? roomMessage)
    {
        roomMessage = unifiedMessage?.GetBody() as RoomMessage;
        // The body check runs first, so a null message yields false before MessageName is read.
        return roomMessage != null && unifiedMessage.MessageName == "ROOM_TRANSFER";
    }

    public static bool IsCancelMessage(this IUnifiedMessage unifiedMessage)
    {
        return unifiedMessage.GetBody() is ICancelMessage;
    }

    public static bool IsTimeoutMessage(this IUnifiedMessage unifiedMessage)
    {
        // Only the exception-message wrapper counts; a null body or any other error code yields
        // false.
        if (unifiedMessage is Model.UniversalMessages.InternalMessages.UnifiedMessage<Exceptions.UnifiedMessages.ExceptionMessage> exceptionMessage)
        {
            var body = exceptionMessage.Body;
            if (body != null)
            {
                return body.ErrorCode == Exceptions.UnifiedMessages.ErrorCode.RequestTimeout;
            }
        }
        
        return false;
    }
}
