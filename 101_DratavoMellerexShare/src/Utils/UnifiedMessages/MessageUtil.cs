/*
 * Extension methods that classify a received unified message by the runtime type of its body and,
 * for some checks, its message name. They are used as try-style tests: the out parameter holds the
 * cast body, and the bool says whether it matched.
 */
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages;
using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.MediaTransfer;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Room;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Signaling;
using Dratavo.Mellerex.Share.Model.UniversalMessages.User;
using Dratavo.Mellerex.Share.Model.WebRtc;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages.Builder;

namespace Dratavo.Mellerex.Share.Utils.UnifiedMessages
{
    public static class MessageUtil
    {
        public static bool IsCallMessage(this IUnifiedMessage unifiedMessage, out CallMessage callMessage)
        {
            // A null message gives a null body through the null-conditional operator, so the
            // result is false with no exception.
            callMessage = unifiedMessage?.GetBody() as CallMessage;

            return callMessage != null;
        }

        public static bool IsCallInviteMessage(this IUnifiedMessage unifiedMessage, out CallInviteMessage callMessage)
        {
            callMessage = unifiedMessage?.GetBody() as CallInviteMessage;

            // The out value can be non-null even when this returns false, when the body is a
            // CallInviteMessage but the name is not CALL_INVITE.
            return callMessage != null
                   && unifiedMessage.MessageName == "CALL_INVITE";
        }

        public static bool IsRoomTransferMessage(this IUnifiedMessage unifiedMessage, out RoomMessage roomMessage)
        {
            roomMessage = unifiedMessage?.GetBody() as RoomMessage;

            return roomMessage != null && unifiedMessage.MessageName == "ROOM_TRANSFER";
        }

        public static bool IsCancelMessage(this IUnifiedMessage unifiedMessage)
        {
            // Unlike the checks above, this calls GetBody directly, so the message must not be
            // null.
            return unifiedMessage.GetBody() is ICancelMessage;
        }

        public static bool IsTimeoutMessage(this IUnifiedMessage unifiedMessage)
        {
            // Matches only the exact type UnifiedMessage<ExceptionMessage>. A null message or a
            // null body both return false, as does any error code other than RequestTimeout.
            if (unifiedMessage is UnifiedMessage<ExceptionMessage> exceptionMessage )
            {
                var exception = exceptionMessage.Body;

                if (exception != null)
                {
                    return exception.ErrorCode == ErrorCode.RequestTimeout;
                }
            }

            return false;
        }
    }
}
