/*
 * Shared string table for unified messaging. It holds feature names, stream message types grouped
 * by prefixes such as CALL_, ROOM_, PR_, USER_, CHAT_ and SR_, and fixed error texts. Ordinary
 * string equality is case-sensitive, so any match against these values must get case, underscores
 * and punctuation exactly right. Because the members are const, each value is copied into
 * referencing assemblies at build time, so a change reaches them only after they are rebuilt.
 * ISocketServerWrapper uses ClosedByConnectionManagerMessage as its default close description.
 */
namespace Dratavo.Mellerex.Share.Utils.Constants
{
    public static class UnifiedMessageConstants
    {
        // Features
        public const string ChatCoreFeature = "ChatCore";
        /// <summary>
        /// Feature names are PascalCase words, unlike the uppercase, underscore-separated stream
        /// types below.
        /// </summary>
        public const string ChatAdhocFeature = "ChatAdhoc";
        public const string SupportRequestFeature = "SupportRequest";

        // Inner health monitoring ping for our websocket client
        public const string HealthCheckPing = "PING";
        /// <summary>
        /// This is the reply text to HealthCheckPing. Neither value carries a prefix, and no stream
        /// type below has the same text.
        /// </summary>
        public const string HealthCheckPong = "PONG";

        // Streams
        public const string CallCreate = "CALL_CREATE";
        public const string CallGetByRoomId = "CALL_GET_BY_ROOM_ID";
        public const string CallJoin = "CALL_JOIN";
        public const string CallInvite = "CALL_INVITE";
        public const string CallUsers = "CALL_USERS";
        public const string CallDelete = "CALL_DELETE";
        public const string CallLeave = "CALL_LEAVE";
        public const string CallCancel = "CALL_CANCEL";
        public const string CallParticipantStateChange = "CALL_PARTICIPANT_STATE_CHANGE";
        public const string CallPeerMediaState = "CALL_PEER_MEDIA_STATE";
        public const string CallExit = "CALL_EXIT";
        public const string CallMediaDescription = "CALL_MEDIA_DESCRIPTION";
        /// <summary>
        /// The value adds MEDIA_, which the constant name lacks, so searching by the value and
        /// searching by the name give different hits.
        /// </summary>
        public const string CallIceCandidates = "CALL_MEDIA_ICE_CANDIDATES";
        public const string CallStatusChanged = "CALL_STATUS_CHANGED";

        public const string RoomGetOrCreate = "ROOM_GET_OR_CREATE";
        public const string RoomGetAll = "ROOM_GET_ALL";
        public const string RoomGetById = "ROOM_GET_BY_ID";
        public const string RoomJoin = "ROOM_JOIN";
        public const string RoomUpdateActivity = "ROOM_UPDATE_ACTIVITY";
        public const string RoomAddParticipants = "ROOM_ADD_PARTICIPANTS";
        public const string RoomRemoveParticipant = "ROOM_REMOVE_PARTICIPANT";
        public const string RoomDelete = "ROOM_DELETE";
        public const string RoomLeave = "ROOM_LEAVE";
        public const string RoomRemoved = "ROOM_REMOVED";
        public const string RoomInactivity = "ROOM_INACTIVITY";
        public const string RoomParticipantAdded = "ROOM_PARTICIPANT_ADDED";
        public const string RoomParticipantRemoved = "ROOM_PARTICIPANT_REMOVED";
        public const string RoomOwnerUpdate = "ROOM_OWNER_UPDATE";
        /// <summary>
        /// This differs from RoomOwnerUpdate only by the trailing D, so a one-letter slip quietly
        /// selects the other message type.
        /// </summary>
        public const string RoomOwnerUpdated = "ROOM_OWNER_UPDATED";
        public const string RoomTransfer = "ROOM_TRANSFER";
        public const string RoomTransferCancel = "ROOM_TRANSFER_CANCEL";

        /// <summary>
        /// Presence types use the shortened PR_ prefix. PR_USUB abbreviates unsubscribe, just as
        /// SR_DASH_USUB does below.
        /// </summary>
        public const string PresenceChange = "PR_CHANGE";
        public const string PresenceSubscribe = "PR_SUB";
        public const string PresenceUnsubscribe = "PR_USUB";
        public const string PresenceSetStatus = "PR_SET";
        public const string PresenceGetStates = "PR_GET";

        public const string UserGetByIds = "USER_GET_BY_IDS";
        public const string UserGetEntity = "USER_GET_ENTITY";
        public const string UserGetId = "USER_GET_ID";
        /// <summary>
        /// The value is USER_GET_ALL; the word Registered appears only in the constant name.
        /// </summary>
        public const string UserGetAllRegistered = "USER_GET_ALL";
        public const string UserSearch = "USER_SEARCH";

        public const string UserPreferenceChangeEvent = "USER_PREF_CHANGE";

        public const string ChatCreateRoom = "CHAT_CREATE_ROOM";
        public const string ChatCloseRoom = "CHAT_CLOSE_ROOM";
        public const string ChatInvite = "CHAT_INVITE";
        public const string ChatJoinRoom = "CHAT_JOIN_ROOM";
        public const string ChatRoomUsers = "CHAT_ROOM_USERS";
        public const string ChatGetRoomHistory = "CHAT_GET_ROOM_HISTORY";
        public const string ChatGetRoomMessages = "CHAT_GET_ROOM_MESSAGES";
        public const string ChatMessage = "CHAT_MESSAGE";
        public const string ChatMessageAck = "CHAT_MESSAGE_ACK";
        /// <summary>
        /// The value is CHAT_TYPING, without the Notification suffix that the name has.
        /// </summary>
        public const string ChatTypingNotification = "CHAT_TYPING";
        public const string ChatArchiveGetAll = "CHAT_ARCH_GET_ALL";
        public const string ChatArchiveGet = "CHAT_ARCH_GET";

        #region Profile

        public const string ProfileEvent = "PROFILE_EVENT";

        #endregion

        #region SupportRequest

        /// <summary>
        /// Support request types use the SR_ prefix, and these four constants hold the submit,
        /// cancel, accept and resolve codes.
        /// </summary>
        public const string SrSubmit = "SR_SUBMIT";
        public const string SrCancel = "SR_CANCEL";
        public const string SrAccept = "SR_ACCEPT";
        public const string SrResolve = "SR_RESOLVE";

        /// <summary>
        /// Dashboard types add DASH_ after SR_. SR_DASH_SUB pairs with SR_DASH_USUB further down as
        /// subscribe and unsubscribe.
        /// </summary>
        public const string SrDashSub = "SR_DASH_SUB";
        public const string SrDashFetch = "SR_DASH_FETCH";

        public const string SrGet = "SR_GET";
        public const string SrChange = "SR_CHANGE";
        public const string SrDashChange = "SR_DASH_CHANGE";
        public const string SrDashUsub = "SR_DASH_USUB";
        public const string SrGetActiveByRooms = "SR_GET_ACTIVE_BY_ROOMS";

        #endregion

        /// <summary>
        /// These values carry no feature prefix. SETUP and TEARDOWN are bare words, like PING and
        /// PONG.
        /// </summary>
        public const string FileUpload = "FILE_UPLOAD";
        public const string FileDownload = "FILE_DOWNLOAD";
        public const string Search = "SEARCH";
        public const string PeerAcknowledge = "PEER_ACK";
        public const string SignalingSetup = "SETUP";
        public const string SignalingTearDown = "TEARDOWN";

        // Generic error messages
        public const string NotFoundMessage = "Not found";
        /// <summary>
        /// Generic error texts are short phrases with no trailing period.
        /// </summary>
        public const string UnauthorizedUserMessage = "Unauthorized user";
        public const string ForbiddenMessage = "Forbidden";
        public const string InternalServerErrorMessage = "Internal Server Error";

        // Signaling Error messages
        public const string ClosedByConnectionManagerMessage = "Closed by the ConnectionManager";
        /// <summary>
        /// Signaling error texts differ in style. Some end with a period, and the prefixes differ
        /// in case, as in Invalid Request versus Bad request, so copy them exactly when matching.
        /// </summary>
        public const string InvalidMessageType = "Invalid Message type";
        public const string MessageValidationFailed = "Invalid Request: Message validation failed.";
        public const string SignalingConnectionMissing = "Bad request: Signaling connection missing.";
        public const string SignalingRequestTimeout = "Request timeout.";
        public const string SignalingRequestCancelled = "Request Cancelled.";
    }
}
