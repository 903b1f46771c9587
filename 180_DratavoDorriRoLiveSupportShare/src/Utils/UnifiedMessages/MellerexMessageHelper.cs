/*
 * Builds the typed UnifiedMessage envelopes used for live-support signaling, call setup, media
 * negotiation, room transfer and error replies. Each public method runs one chain on the shared
 * UnifiedMessageBuilder.Instance. The chain sets a header, which is either left for the builder to
 * number or given an existing transaction id for responses and explicit requests. It then sets a
 * request, response or event payload carrying the message name and endpoints, then sets content,
 * and finally builds for the body type. The private Build* helpers only fill body objects, and the
 * media helper also sets the offer/answer type on the caller's session description.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.MediaTransfer;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Signaling;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;
using Dratavo.DorriRo.LiveSupport.Share.Model.WebRtc;
using Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages.Builder;
using System;
using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.InternalMessages;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages;

/// <summary>
/// Holds no state of its own. Every method depends only on its arguments and on the builder reached
/// through UnifiedMessageBuilder.Instance, so each message is assembled in a single chained
/// expression from SetupHeader to Build.
/// </summary>
public static class MellerexMessageHelper
{
    /// <summary>
    /// Sends a SETUP request with only a source endpoint and an empty SignalingSetupRequest body.
    /// SetupHeader takes no id here, so numbering is left to the builder.
    /// </summary>
    public static UnifiedMessage<SignalingSetupRequest> GetSignalingSetupRequestMessage(MessageEndPoint src)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupRequestPayload("SETUP", src)
            .SetupContent(new SignalingSetupRequest())
            .Build<SignalingSetupRequest>();
    }

    /// <summary>
    /// Wraps the bare Guid in a MessageEndPoint and sends TEARDOWN as a request with no
    /// destination. No content step is called, unlike GetContentLessRequestMessage, which calls
    /// SetupEmptyContent.
    /// </summary>
    public static UnifiedMessage<ContentLessMessage> GetGoodByeMessage(Guid src)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupRequestPayload("TEARDOWN", new MessageEndPoint(src))
            .Build<ContentLessMessage>();
    }

    /// <summary>
    /// Sends CALL_JOIN from src to dst, and the body carries only the call id.
    /// </summary>
    public static UnifiedMessage<CallJoinRequestMessage> GetJoinCallRequestMessage(MessageEndPoint src, MessageEndPoint dst, Guid callId)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupRequestPayload("CALL_JOIN", src, dst)
            .SetupContent(BuildCallJoinMessage(callId))
            .Build<CallJoinRequestMessage>();
    }

    /// <summary>
    /// Passing transactionId into SetupHeader lets the reply carry the id of the join request it
    /// answers, and status is forwarded unchanged to the response payload.
    /// </summary>
    public static UnifiedMessage<CallJoinResponseMessage> GetJoinCallResponseMessage(int transactionId, MessageEndPoint src, MessageEndPoint dst, int status, Guid callId)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader(transactionId)
            .SetupResponsePayload("CALL_JOIN", src, dst, status)
            .SetupContent(BuildCallJoinResponseMessage(callId))
            .Build<CallJoinResponseMessage>();
    }

    /// <summary>
    /// Forwards the optional arguments unchanged to BuildCallInviteMessage. Called with defaults,
    /// the invite has a null text, SilentInvite false and CallType.Call.
    /// </summary>
    public static UnifiedMessage<CallInviteMessage> GetInviteCallRequestMessage(MessageEndPoint src, MessageEndPoint dst, Guid callId, Guid roomId, string invitationMessage = null, bool silentInvite = false, CallType callType = CallType.Call)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupRequestPayload("CALL_INVITE", src, dst)
            .SetupContent(BuildCallInviteMessage(callId, roomId, invitationMessage, silentInvite, callType))
            .Build<CallInviteMessage>();
    }

    /// <summary>
    /// Answers CALL_INVITE with the same CallInviteMessage body type as the invite. Only CallId and
    /// Accepted are filled, so RoomId, InvitationMessage and the other fields keep their default
    /// values.
    /// </summary>
    public static UnifiedMessage<CallInviteMessage> GetInviteCallResponseMessage(int transactionId, MessageEndPoint src, MessageEndPoint dst, int status, Guid callId, bool accepted)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader(transactionId)
            .SetupResponsePayload("CALL_INVITE", src, dst, status)
            .SetupContent(BuildCallInviteResponseMessage(callId, accepted))
            .Build<CallInviteMessage>();
    }

    /// <summary>
    /// Passing true makes BuildMediaDescriptionMessage set sessionDescription.Type to "offer" on
    /// the object the caller supplied.
    /// </summary>
    public static UnifiedMessage<MediaDescriptionMessage> GetMediaDescriptionRequestMessage(MessageEndPoint src, MessageEndPoint dst, Guid callId, RTCSessionDescription sessionDescription)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupRequestPayload("CALL_MEDIA_DESCRIPTION", src, dst)
            .SetupContent(BuildMediaDescriptionMessage(callId, sessionDescription, true))
            .Build<MediaDescriptionMessage>();
    }

    /// <summary>
    /// Passing false stamps "answer" on the caller's session description. The header reuses
    /// transactionId so the answer is tied to the offer request.
    /// </summary>
    public static UnifiedMessage<MediaDescriptionMessage> GetMediaDescriptionResponseMessage(int transactionId, MessageEndPoint src, MessageEndPoint dst, int status, Guid callId, RTCSessionDescription sessionDescription)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader(transactionId)
            .SetupResponsePayload("CALL_MEDIA_DESCRIPTION", src, dst, status)
            .SetupContent(BuildMediaDescriptionMessage(callId, sessionDescription, false))
            .Build<MediaDescriptionMessage>();
    }

    /// <summary>
    /// Sent as an event payload rather than a request, so no status is involved. The candidate
    /// array is placed in the body as given, without being copied here.
    /// </summary>
    public static UnifiedMessage<IceCandidatesMessage> GetIceCandidatesEventMessage(MessageEndPoint src, MessageEndPoint dst, Guid callId, RTCIceCandidateInit[] iceCandidates)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupEventPayload("CALL_MEDIA_ICE_CANDIDATES", src, dst)
            .SetupContent(BuildIceCandidatesMediaDescriptionMessage(callId, iceCandidates))
            .Build<IceCandidatesMessage>();
    }

    /// <summary>
    /// Sends CALL_USERS from the source only, with no destination. The optional description stays
    /// null when omitted.
    /// </summary>
    public static UnifiedMessage<CallUsersListRequest> GetCallUserListRequestMessage(MessageEndPoint src, Guid callId, string description = null)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupRequestPayload("CALL_USERS", src)
            .SetupContent(BuildCallUsersListRequestMessage(callId, description))
            .Build<CallUsersListRequest>();
    }

    /// <summary>
    /// Sends CALL_DELETE from the source only, and the body holds just the call id.
    /// </summary>
    public static UnifiedMessage<CallDeleteRequestMessage> GetCallDeletionRequestMessage(MessageEndPoint src, Guid callId)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupRequestPayload("CALL_DELETE", src)
            .SetupContent(BuildCallDeleteRequestMessage(callId))
            .Build<CallDeleteRequestMessage>();
    }

    /// <summary>
    /// Sends USER_GET_BY_IDS with a body from BuildMellerexRegisteredUsersRequestMessage, where no
    /// fields are set.
    /// </summary>
    public static UnifiedMessage<MellerexRegisteredUsersRequestMessage> GetMellerexRegisteredUsersRequestMessage(MessageEndPoint src)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupRequestPayload("USER_GET_BY_IDS", src)
            .SetupContent(BuildMellerexRegisteredUsersRequestMessage())
            .Build<MellerexRegisteredUsersRequestMessage>();
    }

    /// <summary>
    /// The header gets a builder-chosen id, while transactionId goes into the body. For example,
    /// cancelling transaction 42 sends a new event whose body says TransactionId = 42 along with
    /// the call id.
    /// </summary>
    public static UnifiedMessage<CallCancelMessage> GetCallCancelEventMessage(MessageEndPoint src, MessageEndPoint dst, int transactionId, Guid callId)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupEventPayload("CALL_CANCEL", src, dst)
            .SetupContent(BuildCallCancelMessage(transactionId, callId))
            .Build<CallCancelMessage>();
    }

    /// <summary>
    /// Follows the same pattern as the call cancel, but the body is built inline with the room id
    /// and the transaction id being cancelled.
    /// </summary>
    public static UnifiedMessage<RoomTransferCancelMessage> GetRoomTransferCancelEventMessage(MessageEndPoint src, MessageEndPoint dst, int transactionId, Guid roomId)
    {
        var body = new RoomTransferCancelMessage { RoomId = roomId, TransactionId = transactionId };
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupEventPayload("ROOM_TRANSFER_CANCEL", src, dst)
            .SetupContent(body)
            .Build<RoomTransferCancelMessage>();
    }

    /// <summary>
    /// Sends CALL_EXIT from src to dst, and the body carries both the room id and the call id.
    /// </summary>
    public static UnifiedMessage<CallExitMessage> GetCallExitRequestMessage(MessageEndPoint src, MessageEndPoint dst, Guid roomId, Guid callId)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupRequestPayload("CALL_EXIT", src, dst)
            .SetupContent(BuildCallExitRequestMessage(roomId, callId))
            .Build<CallExitMessage>();
    }

    /// <summary>
    /// The suppression keeps the parameter typed as UnifiedMessage&lt;CallExitMessage&gt;. The
    /// response reuses sourceMessage.Id as its transaction id and copies RoomId and CallId from the
    /// request body, so a null Body fails when those fields are read.
    /// </summary>
    [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]
    public static UnifiedMessage<CallExitMessage> GetCallExitResponseMessage(MessageEndPoint src, MessageEndPoint dst, UnifiedMessage<CallExitMessage> sourceMessage, int status)
    {
        var body = sourceMessage.Body;
        return UnifiedMessageBuilder.Instance
            .SetupHeader(sourceMessage.Id)
            .SetupResponsePayload("CALL_EXIT", src, dst, status)
            .SetupContent(BuildCallExitRequestMessage(body.RoomId, body.CallId))
            .Build<CallExitMessage>();
    }

    /// <summary>
    /// CALL_LEAVE is an event with only a source endpoint. The reason is optional and stays null
    /// when omitted.
    /// </summary>
    public static UnifiedMessage<CallLeaveMessage> GetCallLeaveEventMessage(MessageEndPoint src, Guid callId, string reason = null)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupEventPayload("CALL_LEAVE", src)
            .SetupContent(BuildCallLeaveEventMessage(callId, reason))
            .Build<CallLeaveMessage>();
    }

    /// <summary>
    /// A null roomId is carried into the body as a null RoomId, and callType defaults to
    /// CallType.Call.
    /// </summary>
    public static UnifiedMessage<CallCreateRequestMessage> GetCallCreateRequestMessage(MessageEndPoint src, Guid? roomId = null, CallType callType = CallType.Call)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupRequestPayload("CALL_CREATE", src)
            .SetupContent(BuildCallCreateMessage(roomId, callType))
            .Build<CallCreateRequestMessage>();
    }

    /// <summary>
    /// The nullable flags go into the body unchanged, so a null leaves OnHold or IsClientRecording
    /// null. Note that isRunningClientRecording maps to IsClientRecording. The source Guid is
    /// wrapped in a MessageEndPoint, and no destination is set.
    /// </summary>
    public static UnifiedMessage<CallParticipantStateChangeMessage> GetCallParticipantStateChangeEventMessage(Guid src, Guid callId, bool? onHold, bool? isRunningClientRecording)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupEventPayload("CALL_PARTICIPANT_STATE_CHANGE", new MessageEndPoint(src))
            .SetupContent(new CallParticipantStateChangeMessage { CallId = callId, OnHold = onHold, IsClientRecording = isRunningClientRecording })
            .Build<CallParticipantStateChangeMessage>();
    }

    /// <summary>
    /// Works as a generic request for any message name. SetupEmptyContent supplies the body, and
    /// dst may be left null.
    /// </summary>
    public static UnifiedMessage<ContentLessMessage> GetContentLessRequestMessage(string messageName, MessageEndPoint src, MessageEndPoint dst = null)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupRequestPayload(messageName, src, dst)
            .SetupEmptyContent()
            .Build<ContentLessMessage>();
    }

    /// <summary>
    /// Response counterpart of GetContentLessRequestMessage. The header reuses transactionId and
    /// the status is passed through unchanged.
    /// </summary>
    public static UnifiedMessage<ContentLessMessage> GetContentLessResponseMessage(string messageName, MessageEndPoint src, MessageEndPoint dst, int transactionId, int status)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader(transactionId)
            .SetupResponsePayload(messageName, src, dst, status)
            .SetupEmptyContent()
            .Build<ContentLessMessage>();
    }

    /// <summary>
    /// Generic event for any RequestBody subtype. The name, endpoints and content come from the
    /// caller, and the header id is left to the builder.
    /// </summary>
    public static UnifiedMessage<T> GetEventMessage<T>(string messageName, MessageEndPoint src, MessageEndPoint dst, T content)
        where T : RequestBody
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader()
            .SetupEventPayload(messageName, src, dst)
            .SetupContent(content)
            .Build<T>();
    }

    /// <summary>
    /// Unlike the other request helpers, this one takes the header id from the caller instead of
    /// letting the builder pick it.
    /// </summary>
    public static UnifiedMessage<T> GetRequestMessage<T>(string messageName, int id, MessageEndPoint src, MessageEndPoint dst, T content)
        where T : RequestBody
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader(id)
            .SetupRequestPayload(messageName, src, dst)
            .SetupContent(content)
            .Build<T>();
    }

    /// <summary>
    /// The status is fixed at 400. The error text and code are wrapped in a new ExceptionMessage,
    /// and id should be the id of the request being rejected so the reply matches it.
    /// </summary>
    public static UnifiedMessage<ExceptionMessage> BuildBadRequestResponse(int id, string messageName, MessageEndPoint srcId, MessageEndPoint dstId, string errorMessage, ErrorCode errorCode)
    {
        const int badRequest = 400;
        var errorContent = new ExceptionMessage(errorMessage, errorCode);
        return UnifiedMessageBuilder.Instance
            .SetupHeader(id)
            .SetupResponsePayload(messageName, srcId, dstId, badRequest)
            .SetupContent(errorContent)
            .Build<ExceptionMessage>();
    }

    /// <summary>
    /// Unlike BuildBadRequestResponse, both the status and the ExceptionMessage content come from
    /// the caller.
    /// </summary>
    public static UnifiedMessage<ExceptionMessage> BuildErrorResponse(int id, string messageName, MessageEndPoint srcId, MessageEndPoint dstId, int status, ExceptionMessage content)
    {
        return UnifiedMessageBuilder.Instance
            .SetupHeader(id)
            .SetupResponsePayload(messageName, srcId, dstId, status)
            .SetupContent(content)
            .Build<ExceptionMessage>();
    }

    private static CallLeaveMessage BuildCallLeaveEventMessage(Guid callId, string reason)
    {
        return new CallLeaveMessage { CallId = callId, Reason = reason };
    }

    /// <summary>
    /// Both defaults match the public caller, so RoomId is null and CallType is Call unless given.
    /// </summary>
    private static CallCreateRequestMessage BuildCallCreateMessage(Guid? roomId = null, CallType callType = CallType.Call)
    {
        return new CallCreateRequestMessage { RoomId = roomId, CallType = callType };
    }

    private static CallUsersListRequest BuildCallUsersListRequestMessage(Guid callId, string description)
    {
        return new CallUsersListRequest { CallId = callId, Description = description };
    }

    private static CallDeleteRequestMessage BuildCallDeleteRequestMessage(Guid callId)
    {
        return new CallDeleteRequestMessage { CallId = callId };
    }

    private static MellerexRegisteredUsersRequestMessage BuildMellerexRegisteredUsersRequestMessage()
    {
        return new MellerexRegisteredUsersRequestMessage();
    }

    private static CallCancelMessage BuildCallCancelMessage(int transactionId, Guid callId)
    {
        return new CallCancelMessage { TransactionId = transactionId, CallId = callId };
    }

    private static CallExitMessage BuildCallExitRequestMessage(Guid roomId, Guid callId)
    {
        return new CallExitMessage { RoomId = roomId, CallId = callId };
    }

    private static IceCandidatesMessage BuildIceCandidatesMediaDescriptionMessage(Guid callId, RTCIceCandidateInit[] iceCandidates)
    {
        return new IceCandidatesMessage { CallId = callId, IceCandidates = iceCandidates };
    }

    /// <summary>
    /// Changes the caller's object before wrapping it. If the same RTCSessionDescription is passed
    /// to both the request and the response builders, it ends up typed by whichever call ran last.
    /// </summary>
    private static MediaDescriptionMessage BuildMediaDescriptionMessage(Guid callId, RTCSessionDescription sessionDescription, bool createOffer)
    {
        // A value of true writes "offer" and false writes "answer", overwriting any Type already
        // set.
        sessionDescription.Type = createOffer ? "offer" : "answer";
        return new MediaDescriptionMessage { MediaDescription = sessionDescription, CallId = callId };
    }

    private static CallJoinRequestMessage BuildCallJoinMessage(Guid callId)
    {
        return new CallJoinRequestMessage { CallId = callId };
    }

    private static CallJoinResponseMessage BuildCallJoinResponseMessage(Guid callId)
    {
        return new CallJoinResponseMessage { CallId = callId };
    }

    /// <summary>
    /// Copies every invite argument into one body, and leaves Accepted at its default for this
    /// request direction.
    /// </summary>
    private static CallInviteMessage BuildCallInviteMessage(Guid callId, Guid roomId, string invitationMessage = null, bool silentInvite = false, CallType callType = CallType.Call)
    {
        return new CallInviteMessage { CallId = callId, RoomId = roomId, InvitationMessage = invitationMessage, SilentInvite = silentInvite, CallType = callType };
    }

    /// <summary>
    /// Reuses the invite body type for the reply, setting only CallId and Accepted.
    /// </summary>
    private static CallInviteMessage BuildCallInviteResponseMessage(Guid callId, bool accepted)
    {
        return new CallInviteMessage { CallId = callId, Accepted = accepted };
    }
}
