/*
 * String constants shared across the code: feature names, message names grouped by area, and error
 * message texts. Because each one is a compile-time const, assemblies that use a value embed it
 * when they are built, so changing a value requires rebuilding those assemblies.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Constants
{
    // Name of the messages and constant strings used in Messages
    public static class UnifiedMessageConstants
    {
        #region Messages

        /// <summary>
        /// Feature names use PascalCase, unlike the upper snake case message names below.
        /// </summary>
        public const string ChatCoreFeature = "ChatCore";
        public const string ChatAdhocFeature = "ChatAdhoc";
        public const string SupportRequestFeature = "SupportRequest";

        /// <summary>
        /// Health check message names, a PING and PONG pair.
        /// </summary>
        public const string HealthCheckPing = "PING";
        public const string HealthCheckPong = "PONG";

        //Call
        public const string CallCreate = "CALL_CREATE";
        /// <summary>
        /// Call message names are CALL_ followed by an upper-case action.
        /// </summary>
        public const string CallGetByRoomId = "CALL_GET_BY_ROOM_ID";
        public const string CallJoin = "CALL_JOIN";
        public const string CallInvite = "CALL_INVITE";
        public const string CallUsers = "CALL_USERS";
        public const string CallDelete = "CALL_DELETE";
        public const string CallLeave = "CALL_LEAVE";
        public const string CallCancel = "CALL_CANCEL";
        public const string CallParticipantStateChange = "CALL_PARTICIPANT_STATE_CHANGE";
        public const string CallPeerMediaState = "CALL_PEER_MEDIA_STATE";
        /// <summary>
        /// CALL_EXIT and CALL_LEAVE are distinct strings, not aliases.
        /// </summary>
        public const string CallExit = "CALL_EXIT";
        public const string CallMediaDescription = "CALL_MEDIA_DESCRIPTION";
        /// <summary>
        /// The value is CALL_MEDIA_ICE_CANDIDATES, which has a MEDIA segment that the constant name
        /// lacks.
        /// </summary>
        public const string CallIceCandidates = "CALL_MEDIA_ICE_CANDIDATES";
        public const string CallStatusChanged = "CALL_STATUS_CHANGED";

        //Room
        public const string RoomGetOrCreate = "ROOM_GET_OR_CREATE";
        /// <summary>
        /// Room message names carry the ROOM_ prefix.
        /// </summary>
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
        /// <summary>
        /// ROOM_OWNER_UPDATE and ROOM_OWNER_UPDATED are separate strings that differ only by the
        /// trailing D.
        /// </summary>
        public const string RoomOwnerUpdate = "ROOM_OWNER_UPDATE";
        public const string RoomOwnerUpdated = "ROOM_OWNER_UPDATED";
        public const string RoomTransfer = "ROOM_TRANSFER";
        public const string RoomTransferCancel = "ROOM_TRANSFER_CANCEL";

        //Presence
        public const string PresenceChange = "PR_CHANGE";
        /// <summary>
        /// Presence names use the short PR_ prefix. PR_SUB and PR_USUB differ by one letter, so
        /// exact matching matters.
        /// </summary>
        public const string PresenceSubscribe = "PR_SUB";
        public const string PresenceUnsubscribe = "PR_USUB";
        public const string PresenceSetStatus = "PR_SET";
        public const string PresenceGetStates = "PR_GET";

        //User
        public const string UserGetByIds = "USER_GET_BY_IDS";
        public const string UserGetEntity = "USER_GET_ENTITY";
        public const string UserGetId = "USER_GET_ID";
        /// <summary>
        /// UserGetAllRegistered maps to the shorter USER_GET_ALL.
        /// </summary>
        public const string UserGetAllRegistered = "USER_GET_ALL";
        public const string UserSearch = "USER_SEARCH";
        /// <summary>
        /// The value is USER_PREF_CHANGE, shorter than the constant name.
        /// </summary>
        public const string UserPreferenceChangeEvent = "USER_PREF_CHANGE";

        //Chat
        public const string ChatCreateRoom = "CHAT_CREATE_ROOM";
        /// <summary>
        /// Chat message names carry the CHAT_ prefix.
        /// </summary>
        public const string ChatCloseRoom = "CHAT_CLOSE_ROOM";
        public const string ChatInvite = "CHAT_INVITE";
        public const string ChatJoinRoom = "CHAT_JOIN_ROOM";
        public const string ChatRoomUsers = "CHAT_ROOM_USERS";
        public const string ChatGetRoomHistory = "CHAT_GET_ROOM_HISTORY";
        public const string ChatGetRoomMessages = "CHAT_GET_ROOM_MESSAGES";
        public const string ChatMessage = "CHAT_MESSAGE";
        public const string ChatMessageAck = "CHAT_MESSAGE_ACK";
        /// <summary>
        /// The value is CHAT_TYPING, without the word notification.
        /// </summary>
        public const string ChatTypingNotification = "CHAT_TYPING";
        /// <summary>
        /// The archive names use the ARCH segment: CHAT_ARCH_GET_ALL and CHAT_ARCH_GET.
        /// </summary>
        public const string ChatArchiveGetAll = "CHAT_ARCH_GET_ALL";
        public const string ChatArchiveGet = "CHAT_ARCH_GET";

        //Profiles
        public const string ProfileEvent = "PROFILE_EVENT";

        //Support Request
        public const string SrSubmit = "SR_SUBMIT";
        /// <summary>
        /// Support request names all use the SR_ prefix. The dashboard ones add DASH_.
        /// </summary>
        public const string SrCancel = "SR_CANCEL";
        public const string SrAccept = "SR_ACCEPT";
        public const string SrResolve = "SR_RESOLVE";
        public const string SrDashSub = "SR_DASH_SUB";
        public const string SrDashFetch = "SR_DASH_FETCH";
        public const string SrGet = "SR_GET";
        public const string SrChange = "SR_CHANGE";
        public const string SrDashChange = "SR_DASH_CHANGE";
        /// <summary>
        /// SR_DASH_USUB sits beside SR_DASH_SUB, again differing by one letter.
        /// </summary>
        public const string SrDashUsub = "SR_DASH_USUB";
        public const string SrGetActiveByRooms = "SR_GET_ACTIVE_BY_ROOMS";

        //File Transfer
        public const string FileUpload = "FILE_UPLOAD";
        /// <summary>
        /// File transfer names use the FILE_ prefix.
        /// </summary>
        public const string FileDownload = "FILE_DOWNLOAD";
        /// <summary>
        /// The value is FILE_PROGRESS, shorter than the constant name.
        /// </summary>
        public const string FileTransferProgress = "FILE_PROGRESS";
        public const string FileTransferCancel = "FILE_CANCEL";
        public const string FileTransferSessions = "FILE_TRANSFER_SESSIONS";

        //Search
        public const string Search = "SEARCH";

        //Peer
        public const string PeerAcknowledge = "PEER_ACK";

        // Signaling
        public const string SignalingSetup = "SETUP";

        /// <summary>
        /// TEARDOWN pairs with SETUP and, like it, has no area prefix.
        /// </summary>
        public const string SignalingTearDown = "TEARDOWN";

        #endregion

        #region Exception Messages

        /// <summary>
        /// Error texts are written as sentences, unlike the message names above.
        /// </summary>
        public const string NotFoundMessage = "Not found";
        public const string UnauthorizedUserMessage = "Unauthorized user";
        public const string ForbiddenMessage = "Forbidden";

        public const string InternalServerErrorMessage = "Internal Server Error";
        /// <summary>
        /// ISocketServerWrapper.CloseAsync uses this text as its default close status description.
        /// </summary>
        public const string ClosedByConnectionManagerMessage = "Closed by the ConnectionManager";
        public const string InvalidMessageType = "Invalid Message type";
        /// <summary>
        /// These two texts begin with a failure category, Invalid Request and Bad request.
        /// </summary>
        public const string MessageValidationFailed = "Invalid Request: Message validation failed.";
        public const string SignalingConnectionMissing = "Bad request: Signaling connection missing.";
        /// <summary>
        /// Texts for a signaling request that timed out or was cancelled.
        /// </summary>
        public const string SignalingRequestTimeout = "Request timeout.";
        public const string SignalingRequestCancelled = "Request Cancelled.";

        #endregion
    }
}
