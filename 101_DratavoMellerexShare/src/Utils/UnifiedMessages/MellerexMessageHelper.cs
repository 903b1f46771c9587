/*
 * Builds the unified signaling messages for setup, teardown, calls, media negotiation,
 * room-transfer cancels and error replies. Each method is one fluent chain on the shared
 * UnifiedMessageBuilder.Instance: SetupHeader, then a request, response or event payload with a
 * message name and endpoints, then the content, then Build for the body type. Most requests and
 * events call SetupHeader with no argument. Responses and GetRequestMessage pass an id from the
 * caller instead. Bodies are made by small static local functions, or by the private
 * GetCallExitMessageContent, which serves both directions of CALL_EXIT.
 */
using System;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages;
using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.MediaTransfer;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Room;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Signaling;
using Dratavo.Mellerex.Share.Model.UniversalMessages.User;
using Dratavo.Mellerex.Share.Model.WebRtc;
using Dratavo.Mellerex.Share.Utils.UnifiedMessages.Builder;

namespace Dratavo.Mellerex.Share.Utils.UnifiedMessages
{
    public static class MellerexMessageHelper
    {
        /// <summary>
        /// The SETUP request names only a source endpoint, with no destination, and carries a new
        /// SignalingSetupRequest with no properties set.
        /// </summary>
        public static UnifiedMessage<SignalingSetupRequest> GetSignalingSetupRequestMessage(MessageEndPoint src)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupRequestPayload("SETUP", src)
                .SetupContent(new SignalingSetupRequest())
                .Build<SignalingSetupRequest>();
        }

        /// <summary>
        /// Wraps the given id in a MessageEndPoint as the source of TEARDOWN. It calls neither
        /// SetupContent nor SetupEmptyContent, unlike GetContentLessRequestMessage, so Build
        /// receives no explicit content step.
        /// </summary>
        public static UnifiedMessage<ContentLessMessage> GetGoodByeMessage(Guid src)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupRequestPayload("TEARDOWN", new MessageEndPoint(src))
                .Build<ContentLessMessage>();
        }

        /// <summary>
        /// Asks dst to join a call from src. The body holds only the call id, built by the local
        /// function below.
        /// </summary>
        public static UnifiedMessage<CallJoinRequestMessage> GetJoinCallRequestMessage(MessageEndPoint src, MessageEndPoint dst, Guid callId)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupRequestPayload("CALL_JOIN", src, dst)
                .SetupContent(GetCallJoinRequestContent(callId))
                .Build<CallJoinRequestMessage>();

            static CallJoinRequestMessage GetCallJoinRequestContent(Guid n)
            {
                return new CallJoinRequestMessage
                {
                    CallId = n,
                };
            }
        }

        /// <summary>
        /// The request's transaction id goes to SetupHeader and the status to the response payload.
        /// The body repeats the call id, so the reply names the same call as the CALL_JOIN request.
        /// </summary>
        public static UnifiedMessage<CallJoinResponseMessage> GetJoinCallResponseMessage(int transactionId, MessageEndPoint src, MessageEndPoint dst, int status, Guid callId)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader(transactionId)
                .SetupResponsePayload("CALL_JOIN", src, dst, status)
                .SetupContent(GetCallJoinResponseContent(callId))
                .Build<CallJoinResponseMessage>();

            static CallJoinResponseMessage GetCallJoinResponseContent(Guid n)
            {
                return new CallJoinResponseMessage
                {
                    CallId = n,
                };
            }
        }

        /// <summary>
        /// With only the ids given, the optional arguments produce a body with InvitationMessage
        /// null, SilentInvite false and CallType Call. All five values are copied into the
        /// CallInviteMessage unchanged.
        /// </summary>
        public static UnifiedMessage<CallInviteMessage> GetInviteCallRequestMessage(MessageEndPoint src, MessageEndPoint dst, Guid callId, Guid roomId, string invitationMessage = null,
            bool silentInvite = false, CallType callType = CallType.Call)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
               .SetupRequestPayload("CALL_INVITE", src, dst)
               .SetupContent(GetCallInviteMessageContent(callId, roomId, invitationMessage, silentInvite, callType))
               .Build<CallInviteMessage>();

            static CallInviteMessage GetCallInviteMessageContent(Guid n, Guid o, string p = null, bool q = false, CallType r = CallType.Call)
            {
                return new CallInviteMessage
                {
                    CallId = n,
                    RoomId = o,
                    InvitationMessage = p,
                    SilentInvite = q,
                    CallType = r,
                };

            }

        }

        /// <summary>
        /// The answer to an invite uses the same body type as the request. Only CallId and Accepted
        /// are set here; RoomId, InvitationMessage, SilentInvite and CallType are left unset.
        /// </summary>
        public static UnifiedMessage<CallInviteMessage> GetInviteCallResponseMessage(int transactionId, MessageEndPoint src, MessageEndPoint dst, int status, Guid callId, bool accepted)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader(transactionId)
               .SetupResponsePayload("CALL_INVITE", src, dst, status)
               .SetupContent(GetCallInviteMessageContent(callId, accepted))
               .Build<CallInviteMessage>();

            static CallInviteMessage GetCallInviteMessageContent(Guid n, in bool o)
            {
                return new CallInviteMessage
                {
                    CallId = n,
                    Accepted = o,
                };
            }
        }

        public static UnifiedMessage<MediaDescriptionMessage> GetMediaDescriptionRequestMessage(MessageEndPoint src, MessageEndPoint dst, Guid callId,
            RTCSessionDescription sessionDescription)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupRequestPayload("CALL_MEDIA_DESCRIPTION", src, dst)
                .SetupContent(GetMediaDescriptionContent(callId, sessionDescription))
                .Build<MediaDescriptionMessage>();

            static MediaDescriptionMessage GetMediaDescriptionContent(Guid n, RTCSessionDescription o)
            {
                // Overwrites whatever Type the caller set, so a CALL_MEDIA_DESCRIPTION request
                // always carries an offer.
                o.Type = "offer";

                return new MediaDescriptionMessage
                {
                    MediaDescription = o,
                    CallId = n
                };
            }
        }

        public static UnifiedMessage<MediaDescriptionMessage> GetMediaDescriptionResponseMessage(int transactionId, MessageEndPoint src, MessageEndPoint dst, int status,
           Guid callId, RTCSessionDescription sessionDescription)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader(transactionId)
               .SetupResponsePayload("CALL_MEDIA_DESCRIPTION", src, dst, status)
               .SetupContent(GetMediaDescriptionContent(callId, sessionDescription))
               .Build<MediaDescriptionMessage>();

            static MediaDescriptionMessage GetMediaDescriptionContent(Guid n, RTCSessionDescription o)
            {
                // The response path sets Type to answer, mirroring the offer set on the request
                // path. A description passed in as an offer therefore leaves here marked as an
                // answer.
                o.Type = "answer";

                return new MediaDescriptionMessage
                {
                    MediaDescription = o,
                    CallId = n
                };
            }
        }

        /// <summary>
        /// ICE candidates go out as an event, not a request, so no status or transaction id is
        /// involved. The candidate array is assigned to the body as given.
        /// </summary>
        public static UnifiedMessage<IceCandidatesMessage> GetIceCandidatesEventMessage(MessageEndPoint src, MessageEndPoint dst, Guid callId, RTCIceCandidateInit[] iceCandidates)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupEventPayload("CALL_MEDIA_ICE_CANDIDATES", src, dst)
                .SetupContent(GetIceCandidatesContent(callId, iceCandidates))
                .Build<IceCandidatesMessage>();

            static IceCandidatesMessage GetIceCandidatesContent(Guid n, RTCIceCandidateInit[] o)
            {
                return new IceCandidatesMessage
                {
                    CallId = n,
                    IceCandidates = o
                };
            }
        }

        /// <summary>
        /// Requests the users of a call, with only a source endpoint. Description is optional and
        /// stays null when omitted.
        /// </summary>
        public static UnifiedMessage<CallUsersListRequest> GetCallUserListRequestMessage(MessageEndPoint src, Guid callId, string description = null)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupRequestPayload("CALL_USERS", src)
                .SetupContent(GetCallUserListMessageContent(callId, description))
                .Build<CallUsersListRequest>();

            static CallUsersListRequest GetCallUserListMessageContent(Guid n, string o)
            {
                return new CallUsersListRequest
                {
                    CallId = n,
                    Description = o
                };
            }
        }

        /// <summary>
        /// Asks for a call to be deleted. The request names only the source and carries the call
        /// id.
        /// </summary>
        public static UnifiedMessage<CallDeleteRequestMessage> GetCallDeletionRequestMessage(MessageEndPoint src, Guid callId)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupRequestPayload("CALL_DELETE", src)
                .SetupContent(GetCallDeleteDataMessage(callId))
                .Build<CallDeleteRequestMessage>();

            static CallDeleteRequestMessage GetCallDeleteDataMessage(Guid n)
            {
                return new CallDeleteRequestMessage
                {
                    CallId = n,
                };
            }
        }


        /// <summary>
        /// The USER_GET_BY_IDS body is created with no properties set, so this method fills in no
        /// user ids.
        /// </summary>
        public static UnifiedMessage<MellerexRegisteredUsersRequestMessage> GetMellerexRegisteredUsersRequestMessage(MessageEndPoint src)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupRequestPayload("USER_GET_BY_IDS", src)
                .SetupContent(GetMellerexRegisteredUsersRequestMessageContent())
                .Build<MellerexRegisteredUsersRequestMessage>();

            static MellerexRegisteredUsersRequestMessage GetMellerexRegisteredUsersRequestMessageContent()
            {
                return new MellerexRegisteredUsersRequestMessage();
            }
        }

        /// <summary>
        /// The id of the cancelled transaction travels inside the body, while the header is built
        /// with the parameterless SetupHeader like any new event.
        /// </summary>
        public static UnifiedMessage<CallCancelMessage> GetCallCancelEventMessage(MessageEndPoint src, MessageEndPoint dst, int transactionId, Guid callId)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupEventPayload("CALL_CANCEL", src, dst)
                .SetupContent(GetCallCancelContent(transactionId, callId))
                .Build<CallCancelMessage>();

            static CallCancelMessage GetCallCancelContent(int n, Guid o)
            {
                return new CallCancelMessage
                {
                    TransactionId = n,
                    CallId = o,
                };
            }
        }

        /// <summary>
        /// Same pattern as GetCallCancelEventMessage for a room. The body is built first and holds
        /// the room id and the cancelled transaction id.
        /// </summary>
        public static UnifiedMessage<RoomTransferCancelMessage> GetRoomTransferCancelEventMessage(MessageEndPoint src, MessageEndPoint dst, int transactionId, Guid roomId)
        {
            var message = new RoomTransferCancelMessage
            {
                RoomId = roomId,
                TransactionId = transactionId
            };

            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupEventPayload("ROOM_TRANSFER_CANCEL", src, dst)
                .SetupContent(message)
                .Build<RoomTransferCancelMessage>();
        }

        /// <summary>
        /// The exit request carries both room and call id through the shared
        /// GetCallExitMessageContent.
        /// </summary>
        public static UnifiedMessage<CallExitMessage> GetCallExitRequestMessage(MessageEndPoint src, MessageEndPoint dst, Guid roomId, Guid callId)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupRequestPayload("CALL_EXIT", src, dst)
                .SetupContent(GetCallExitMessageContent(roomId, callId))
                .Build<CallExitMessage>();
        }

        /// <summary>
        /// Builds the reply from the request itself. Its Id becomes the header argument, and its
        /// body's room and call ids are copied back. sourceMessage must be non-null, and reading
        /// RoomId and CallId needs a non-null Body.
        /// </summary>
        public static UnifiedMessage<CallExitMessage> GetCallExitResponseMessage(MessageEndPoint src, MessageEndPoint dst, UnifiedMessage<CallExitMessage> sourceMessage, int status)
        {
            var sourceData = sourceMessage.Body;
            return UnifiedMessageBuilder.Instance.SetupHeader(sourceMessage.Id)
                .SetupResponsePayload("CALL_EXIT", src, dst, status)
                .SetupContent(GetCallExitMessageContent(sourceData.RoomId, sourceData.CallId))
                .Build<CallExitMessage>();
        }

        /// <summary>
        /// The leave event names only the source and no destination. The reason is optional and
        /// null by default.
        /// </summary>
        public static UnifiedMessage<CallLeaveMessage> GetCallLeaveEventMessage(MessageEndPoint src, Guid callId, string reason = null)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupEventPayload("CALL_LEAVE", src)
                .SetupContent(GetCallLeaveMessageContent(callId, reason))
                .Build<CallLeaveMessage>();

            static CallLeaveMessage GetCallLeaveMessageContent(Guid n, string o)
            {
                return new CallLeaveMessage
                {
                    CallId = n,
                    Reason = o
                };
            }
        }

        /// <summary>
        /// roomId defaults to null, and then the body's RoomId stays null. callType defaults to
        /// Call, so a bare call from src yields a plain Call with no room.
        /// </summary>
        public static UnifiedMessage<CallCreateRequestMessage> GetCallCreateRequestMessage(MessageEndPoint src, Guid? roomId = default, CallType callType = CallType.Call)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupRequestPayload("CALL_CREATE", src)
                .SetupContent(GetCallCreateRequestMessageContent(roomId, callType))
                .Build<CallCreateRequestMessage>();

            static CallCreateRequestMessage GetCallCreateRequestMessageContent(in Guid? n = null, CallType o = CallType.Call)
            {
                return new CallCreateRequestMessage
                {
                    RoomId = n,
                    CallType = o
                };
            }
        }

        /// <summary>
        /// Wraps the sender id in a MessageEndPoint. Both nullable flags are copied unchanged, null
        /// included, with isRunningClientRecording stored as IsClientRecording.
        /// </summary>
        public static UnifiedMessage<CallParticipantStateChangeMessage> GetCallParticipantStateChangeEventMessage(Guid src, Guid callId, bool? onHold, bool? isRunningClientRecording)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupEventPayload("CALL_PARTICIPANT_STATE_CHANGE", new MessageEndPoint(src))
                .SetupContent(new CallParticipantStateChangeMessage
                {
                    CallId = callId,
                    OnHold = onHold,
                    IsClientRecording = isRunningClientRecording
                })
                .Build<CallParticipantStateChangeMessage>();
        }

        /// <summary>
        /// A request with a caller-chosen name and an explicitly empty body. dst may be omitted and
        /// then passes null to the payload.
        /// </summary>
        public static UnifiedMessage<ContentLessMessage> GetContentLessRequestMessage(string messageName, MessageEndPoint src, MessageEndPoint dst = null)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupRequestPayload(messageName, src, dst)
                .SetupEmptyContent()
                .Build<ContentLessMessage>();
        }

        /// <summary>
        /// The response counterpart of GetContentLessRequestMessage. The caller supplies the
        /// transaction id for the header and the status for the payload.
        /// </summary>
        public static UnifiedMessage<ContentLessMessage> GetContentLessResponseMessage(string messageName, MessageEndPoint src, MessageEndPoint dst, int transactionId, int status)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader(transactionId)
                .SetupResponsePayload(messageName, src, dst, status)
                .SetupEmptyContent()
                .Build<ContentLessMessage>();
        }

        /// <summary>
        /// Sends any body deriving from RequestBody as an event under the given name, with a fresh
        /// header.
        /// </summary>
        public static UnifiedMessage<T> GetEventMessage<T>(string messageName, MessageEndPoint src, MessageEndPoint dst, T content)
            where T : RequestBody
        {
            return UnifiedMessageBuilder.Instance.SetupHeader()
                .SetupEventPayload(messageName, src, dst)
                .SetupContent(content)
                .Build<T>();
        }

        /// <summary>
        /// Same as GetEventMessage but builds a request, and passes the caller's id to SetupHeader
        /// instead of using the parameterless overload.
        /// </summary>
        public static UnifiedMessage<T> GetRequestMessage<T>(string messageName, int id, MessageEndPoint src, MessageEndPoint dst, T content)
            where T : RequestBody
        {
            return UnifiedMessageBuilder.Instance.SetupHeader(id)
                .SetupRequestPayload(messageName, src, dst)
                .SetupContent(content)
                .Build<T>();
        }

        public static UnifiedMessage<ExceptionMessage> BuildBadRequestResponse(int id, string messageName, MessageEndPoint srcId, MessageEndPoint dstId, string errorMessage, ErrorCode errorCode)
        {
            // The status is fixed at 400, the HTTP Bad Request code. The text and error code are
            // wrapped in a new ExceptionMessage that becomes the body.
            int badRequestStatus = 400;

            var exceptionMessage = new ExceptionMessage(errorMessage, errorCode);

            return UnifiedMessageBuilder.Instance.SetupHeader(id)
                .SetupResponsePayload(messageName, srcId, dstId, badRequestStatus)
                .SetupContent(exceptionMessage)
                .Build<ExceptionMessage>();
        }

        /// <summary>
        /// Unlike BuildBadRequestResponse, both the status and the ExceptionMessage body come
        /// ready-made from the caller.
        /// </summary>
        public static UnifiedMessage<ExceptionMessage> BuildErrorResponse(int id, string messageName, MessageEndPoint srcId, MessageEndPoint dstId, int status, ExceptionMessage content)
        {
            return UnifiedMessageBuilder.Instance.SetupHeader(id)
                .SetupResponsePayload(messageName, srcId, dstId, status)
                .SetupContent(content)
                .Build<ExceptionMessage>();
        }

        /// <summary>
        /// Takes the room id first and the call id second, matching how both CALL_EXIT builders
        /// call it.
        /// </summary>
        private static CallExitMessage GetCallExitMessageContent(Guid n, Guid o)
        {
            return new CallExitMessage
            {
                RoomId = n,
                CallId = o
            };
        }
    }
}
