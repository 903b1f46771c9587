/*
 * Keeps two static lookup tables for named message payloads and answers queries against them once
 * RegisterUnifiedMessages has filled them. ContentMetadata maps each payload name to one
 * ContentRegistrationMetadata record holding a body type, the MessageType flags the name is valid
 * for, and option flags; GetContentMetadata and IsValidContent read it. MapByName maps a (name,
 * MessageType) pair to the concrete type for that direction, and GetTypeByName searches it by flag
 * containment rather than by exact key. Both tables start out null, so every lookup method depends
 * on the registration call having run first. The two tables are built separately and no query
 * consults both.
 */
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Acknowledge;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Call.MediaTransfer;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;
using Dratavo.Mellerex.Share.Model.UniversalMessages.FileTransfer;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Presence;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Room;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Search;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Signaling;
using Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest;
using Dratavo.Mellerex.Share.Model.UniversalMessages.User;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Profile;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Mellerex.Share.Utils.UnifiedMessages;

/// <summary>
/// All state is static and shared by every caller in the process. The two tables are assigned only
/// by the private Register methods, and each assignment replaces the whole dictionary. A second
/// call to RegisterUnifiedMessages therefore swaps in freshly built tables rather than merging new
/// entries into the old ones, and nothing in this class adds or removes entries after construction.
/// </summary>
public static class UnifiedMessageContentRegistrar
{
    /// <summary>
    /// Name-keyed table of body type, valid MessageType flags and options. It stays null until
    /// RegisterContent runs. Keys use the default string comparison, which is ordinal and
    /// case-sensitive, so a lookup for "ping" does not find the "PING" entry.
    /// </summary>
    static Dictionary<string, ContentRegistrationMetadata> ContentMetadata { get; set; }

    /// <summary>
    /// This must run before any lookup. GetContentMetadata dereferences ContentMetadata and
    /// GetTypeByName enumerates MapByName, and both are null beforehand. An early call therefore
    /// throws rather than reporting a miss: a NullReferenceException from TryGetValue, or an
    /// ArgumentNullException from FirstOrDefault on a null source.
    /// </summary>
    public static void RegisterUnifiedMessages()
    {
        // Builds the name-only metadata table. Neither register step reads the other's table, so
        // swapping these two calls would not change any lookup result.
        RegisterContent();
        // Builds the (name, MessageType) to type table that GetTypeByName scans. Each step assigns
        // a brand-new dictionary. Repeating the registration therefore never leaves stale or
        // duplicated entries from an earlier call.
        RegisterTypeMapByName();
    }

    /// <summary>
    /// Get content metadata
    /// </summary>
    /// <param name="payloadName"></param>
    /// <returns></returns>
    public static ContentRegistrationMetadata? GetContentMetadata(string payloadName)
    {
        // Null or empty names short-circuit to null before the dictionary is touched. This also
        // keeps a null key away from TryGetValue, which would throw ArgumentNullException for it.
        if (string.IsNullOrEmpty(payloadName)) return null;
        // The bool result of TryGetValue is ignored on purpose. On a miss it sets metadata to the
        // default value of its type, and that value becomes the miss result returned below. An
        // unregistered or wrongly cased name is reported the same way as an empty one, without an
        // exception.
        ContentMetadata.TryGetValue(payloadName, out var metadata);
        return metadata;
    }

    /// <summary>
    /// Get type by name
    /// </summary>
    /// <param name="payloadName"></param>
    /// <param name="messageType"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    public static bool GetTypeByName(string payloadName, MessageType messageType, out Type? type)
    {
        // This scans the entries one by one instead of indexing the dictionary. Keys built by F
        // carry a combined flag such as Request | Response, which an exact-key lookup with Request
        // alone would never hit. HasFlag(messageType) is true when every bit of messageType is
        // also set in the key's flag. For example, ("PING", Response) matches the F("PING") entry
        // and yields ContentLessMessage, while ("CALL_USERS", Event) matches only the Event entry
        // and yields CallUsersListResponse. A zero messageType would match the first entry
        // carrying that name, since HasFlag of zero is always true.
        var res = MapByName.FirstOrDefault(m => m.Key.Item1 == payloadName && m.Key.Item2.HasFlag(messageType));
        // On a miss, FirstOrDefault returns a default KeyValuePair whose Value is null, so type
        // becomes null here and no exception is thrown. A null payloadName simply matches nothing,
        // because no registered key holds a null name.
        type = res.Value;
        // The result only mirrors whether a type was found, giving callers the usual Try pattern.
        // When this is false, the out parameter is null and must not be used to build a body.
        return type != null;
    }

    /// <summary>
    /// Is valid content
    /// </summary>
    /// <param name="payloadName"></param>
    /// <param name="messageType"></param>
    /// <returns></returns>
    public static bool IsValidContent(string payloadName, MessageType messageType)
    {
        // This reads only ContentMetadata; the per-direction types in MapByName play no part here.
        // A name can have a type for some direction in MapByName and still be rejected by this
        // check, because the two tables are not cross-checked.
        var metadata = GetContentMetadata(payloadName);
        // Null, empty and unregistered names are all rejected here, before any flag test, since
        // GetContentMetadata maps each of them to the miss result.
        if (metadata is null) return false;
        // This returns true only when every bit of messageType is present in ValidTypesFlag. For
        // SR_DASH_USUB, registered as Request | Response, a query for Request computes (Request |
        // Response) & Request, which equals Request, so it passes. A query for Request | Response
        // passes as well. A messageType of zero passes for any registered name, because zero
        // masked by anything is still zero.
        return (metadata.ValidTypesFlag & messageType) == messageType;
    }

    // Message types map by name
    static Dictionary<(string, MessageType), Type> MapByName { get; set; }
    /// <summary>
    /// Builds the per-direction type table. Most names get one entry for each MessageType that
    /// carries its own body type, for example CHAT_INVITE with separate Request, Response and Event
    /// types. The F helper folds Request and Response into a single key when both directions share
    /// the same type. Some names have only a single direction listed, and GetTypeByName reports a
    /// miss for the others.
    /// </summary>
    private static void RegisterTypeMapByName()
    {
        // The collection initializer calls Add for each pair, so a repeated (name, MessageType)
        // key would throw ArgumentException during registration. In that case MapByName keeps its
        // previous value, which is null on the first run. Different flag values for the same name,
        // such as F("X") next to ("X", MessageType.Request), count as distinct keys and are both
        // stored. GetTypeByName then returns whichever of them it enumerates first.
        MapByName = new Dictionary<(string, MessageType), Type>
        {
            // Signaling
            {("SETUP", MessageType.Request), typeof(SignalingSetupRequest)},
            {("SETUP", MessageType.Response), typeof(SignalingSetupResponse)},
            {F("TEARDOWN"), typeof(ContentLessMessage)},

            // User
            {("USER_GET_BY_IDS", MessageType.Request), typeof(MellerexRegisteredUsersRequestMessage)},
            {("USER_GET_BY_IDS", MessageType.Response), typeof(MellerexRegisteredUsersListMessage)},


            // Call
            {("CALL_JOIN", MessageType.Request), typeof(CallJoinRequestMessage)},

            {("CALL_JOIN", MessageType.Response), typeof(CallJoinResponseMessage)},

            {("CALL_CREATE", MessageType.Request), typeof(CallCreateRequestMessage)},
            {("CALL_CREATE", MessageType.Response), typeof(CallCreateResponseMessage)},
            {("CALL_GET_BY_ROOM_ID", MessageType.Request), typeof(CallGetByRoomIdRequestMessage)},


            {F("CALL_INVITE"), typeof(CallInviteMessage)},

            {("CALL_USERS", MessageType.Request), typeof(CallUsersListRequest)},
            {("CALL_USERS", MessageType.Response), typeof(CallUsersListResponse)},
            {("CALL_USERS", MessageType.Event), typeof(CallUsersListResponse)},


            {("CALL_DELETE", MessageType.Request), typeof(CallDeleteRequestMessage)},
            {("CALL_DELETE", MessageType.Response), typeof(ContentLessMessage)},

            {F("CALL_LEAVE"), typeof(CallLeaveMessage)},

            {F("CALL_PARTICIPANT_STATE_CHANGE"), typeof(CallParticipantStateChangeMessage)},

            {F("CALL_CANCEL"), typeof(CallCancelMessage)},

            {F("CALL_EXIT"), typeof(CallExitMessage)},

            {F("CALL_MEDIA_DESCRIPTION"), typeof(MediaDescriptionMessage)},

            {F("CALL_PEER_MEDIA_STATE"), typeof(PeerMediaStateMessage)},

            {F("CALL_MEDIA_ICE_CANDIDATES"), typeof(IceCandidatesMessage)},

            {("CALL_STATUS_CHANGED", MessageType.Event), typeof(CallStatusChanged)},

            // Room
            {("ROOM_GET_ALL", MessageType.Request), typeof(ContentLessMessage)},
            {("ROOM_GET_ALL", MessageType.Response), typeof(RoomGetAllResponse)},

            {("ROOM_GET_BY_ID", MessageType.Request), typeof(RoomGetByIdRequest)},
            {("ROOM_GET_BY_ID", MessageType.Response), typeof(RoomGetByIdResponse)},

            {("ROOM_GET_OR_CREATE", MessageType.Request), typeof(RoomGetOrCreateRequest)},
            {("ROOM_GET_OR_CREATE", MessageType.Response), typeof(RoomGetOrCreateResponse)},

            {("ROOM_JOIN", MessageType.Request), typeof(RoomJoinRequest)},
            {("ROOM_JOIN", MessageType.Response), typeof(ContentLessMessage)},

            {("ROOM_TRANSFER", MessageType.Request), typeof(RoomTransferRequest)},
            {("ROOM_TRANSFER", MessageType.Response), typeof(RoomTransferResponse)},

            {("ROOM_UPDATE_ACTIVITY", MessageType.Request), typeof(RoomUpdateActivityRequest)},

            {("ROOM_ADD_PARTICIPANTS", MessageType.Request), typeof(RoomAddParticipantsRequest)},
            {("ROOM_ADD_PARTICIPANTS", MessageType.Response), typeof(ContentLessMessage)},

            {("ROOM_REMOVE_PARTICIPANT", MessageType.Request), typeof(RoomRemoveParticipantRequest)},
            {("ROOM_REMOVE_PARTICIPANT", MessageType.Response), typeof(ContentLessMessage)},

            {("ROOM_DELETE", MessageType.Request), typeof(RoomDeleteRequest)},
            {("ROOM_DELETE", MessageType.Response), typeof(ContentLessMessage)},

            {("ROOM_LEAVE", MessageType.Request), typeof(RoomLeaveRequest)},

            {("ROOM_INACTIVITY", MessageType.Event), typeof(RoomInactivityEvent)},
            {("ROOM_REMOVED", MessageType.Event), typeof(RoomRemovedEvent)},
            {("ROOM_PARTICIPANT_ADDED", MessageType.Event), typeof(RoomParticipantAddedEvent)},
            {("ROOM_PARTICIPANT_REMOVED", MessageType.Event), typeof(RoomParticipantRemovedEvent)},

            {("ROOM_OWNER_UPDATE", MessageType.Request), typeof(RoomOwnerUpdateRequest)},
            {("ROOM_OWNER_UPDATED", MessageType.Event),  typeof(RoomOwnerChangedEvent)},
            {F("ROOM_TRANSFER_CANCEL"), typeof(RoomTransferCancelMessage)},

            // Chat

            {("CHAT_CREATE_ROOM", MessageType.Request), typeof(ChatCreateRoomRequest)},
            {("CHAT_CREATE_ROOM", MessageType.Response), typeof(ChatCreateRoomResponse)},

            {("CHAT_CLOSE_ROOM", MessageType.Request), typeof(ChatCloseRoomRequest)},
            {("CHAT_CLOSE_ROOM", MessageType.Response), typeof(ContentLessMessage)},
            {("CHAT_CLOSE_ROOM", MessageType.Event), typeof(ChatCloseRoomEvent)},

            {("CHAT_INVITE", MessageType.Request), typeof(ChatInviteRequest)},
            {("CHAT_INVITE", MessageType.Response), typeof(ChatInviteResponse)},
            {("CHAT_INVITE", MessageType.Event), typeof(ChatInviteEvent)},

            {("CHAT_JOIN_ROOM", MessageType.Request), typeof(ChatJoinRoomRequest)},
            {("CHAT_JOIN_ROOM", MessageType.Response), typeof(ChatJoinRoomResponse)},

            {("CHAT_ROOM_USERS", MessageType.Event), typeof(ChatRoomUsersEvent)},

            {("CHAT_GET_ROOM_HISTORY", MessageType.Request), typeof(ContentLessMessage)},
            {("CHAT_GET_ROOM_HISTORY", MessageType.Response), typeof(ChatGetRoomHistoryResponse)},
            {("CHAT_GET_ROOM_MESSAGES", MessageType.Request), typeof(ChatGetRoomMessagesRequest)},
            {("CHAT_GET_ROOM_MESSAGES", MessageType.Response), typeof(ChatGetRoomMessagesResponse)},

            {("CHAT_MESSAGE", MessageType.Request), typeof(ChatMessageRequest)},
            {("CHAT_MESSAGE", MessageType.Response), typeof(ContentLessMessage)},
            {("CHAT_MESSAGE", MessageType.Event), typeof(ChatMessageEvent)},

            {("CHAT_MESSAGE_ACK", MessageType.Request), typeof(ChatMessageAckRequest)},
            {("CHAT_MESSAGE_ACK", MessageType.Response), typeof(ContentLessMessage)},
            {("CHAT_MESSAGE_ACK", MessageType.Event), typeof(ChatMessageAckEvent)},

            {("CHAT_TYPING", MessageType.Request), typeof(ChatTypingNotification)},
            {("CHAT_TYPING", MessageType.Response), typeof(ContentLessMessage)},
            {("CHAT_TYPING", MessageType.Event), typeof(ChatTypingNotification)},

            {("CHAT_ARCH_GET_ALL", MessageType.Request), typeof(ChatArchiveGetAllRequest)},
            {("CHAT_ARCH_GET_ALL", MessageType.Response), typeof(ChatArchiveGetAllResponse)},

            {("CHAT_ARCH_GET", MessageType.Request), typeof(ChatArchiveGetRequest)},
            {("CHAT_ARCH_GET", MessageType.Response), typeof(ChatArchiveGetResponse)},

            // Presence
            {("PR_CHANGE", MessageType.Event), typeof(PresenceStates)},

            {("PR_SUB", MessageType.Request), typeof(PresenceSubscribeRequest)},
            {("PR_SUB", MessageType.Response), typeof(PresenceStates)},

            {("PR_USUB", MessageType.Request), typeof(PresenceUnsubscribeRequest)},
            {("PR_USUB", MessageType.Response), typeof(ContentLessMessage)},

            {("PR_SET", MessageType.Request), typeof(PresenceSetStatusRequest)},
            {("PR_SET", MessageType.Response), typeof(ContentLessMessage)},

            {("PR_GET", MessageType.Request), typeof(PresenceGetStatesRequest)},
            {("PR_GET", MessageType.Response), typeof(PresenceStates)},

            // User
            {("USER_GET_ENTITY", MessageType.Request), typeof(UserGetEntityRequest)},
            {("USER_GET_ENTITY", MessageType.Response), typeof(UserGetEntityResponse)},

            {("USER_GET_ID", MessageType.Request), typeof(UserGetIdRequest)},
            {("USER_GET_ID", MessageType.Response), typeof(UserGetIdResponse)},

            {("USER_GET_ALL", MessageType.Request), typeof(UserGetAllRegisteredRequest)},
            {("USER_GET_ALL", MessageType.Response), typeof(UserGetAllRegisteredResponse)},

            {("USER_SEARCH", MessageType.Request), typeof(UserSearchRequest)},
            {("USER_SEARCH", MessageType.Response), typeof(UserSearchResponse)},

            // Profile
            {("PROFILE_EVENT", MessageType.Event), typeof(ProfileEvent)},

            // Support Request
            {("SR_SUBMIT", MessageType.Request), typeof(SupportRequestSubmitRequest)},
            {("SR_SUBMIT", MessageType.Response), typeof(SupportRequestSubmitResponse)},
            {("SR_CANCEL", MessageType.Request), typeof(SupportRequestCancelRequest)},
            {("SR_CANCEL", MessageType.Response), typeof(ContentLessMessage)},
            {("SR_ACCEPT", MessageType.Request), typeof(SupportRequestAcceptRequest)},
            {("SR_ACCEPT", MessageType.Response), typeof(ContentLessMessage)},
            {("SR_RESOLVE", MessageType.Request), typeof(SupportRequestResolveRequest)},
            {("SR_RESOLVE", MessageType.Response), typeof(ContentLessMessage)},
            {("SR_GET", MessageType.Request), typeof(ContentLessMessage)},
            {("SR_GET", MessageType.Response), typeof(SupportRequestGetByIdResponse)},

            {("SR_DASH_SUB", MessageType.Request), typeof(SupportRequestSubscribeRequest)},
            {("SR_DASH_SUB", MessageType.Response), typeof(SupportRequestFetchResponse)},
            {("SR_DASH_FETCH", MessageType.Request), typeof(ContentLessMessage)},
            {("SR_DASH_FETCH", MessageType.Response), typeof(SupportRequestFetchResponse)},
            {("SR_DASH_USUB", MessageType.Request), typeof(ContentLessMessage)},
            {("SR_DASH_USUB", MessageType.Response), typeof(ContentLessMessage)},

            {("SR_CHANGE", MessageType.Event), typeof(SupportRequestChangedEvent)},
            {("SR_DASH_CHANGE", MessageType.Event), typeof(SupportRequestDashChangedEvent)},

            {("SR_GET_ACTIVE_BY_ROOMS", MessageType.Request), typeof(SupportRequestGetActiveByRoomRequest)},


            // File Transfer
            {("FILE_UPLOAD", MessageType.Request), typeof(FileUploadRequest)},
            {("FILE_UPLOAD", MessageType.Response), typeof(FileUploadResponse)},
            {("FILE_DOWNLOAD", MessageType.Request), typeof(FileDownloadRequest)},
            {("FILE_DOWNLOAD", MessageType.Response), typeof(FileDownloadResponse)},

            // Search
            {("SEARCH", MessageType.Request), typeof(SearchAllMessage)},

            // Ping-Pong Messages
            {F("PING"), typeof(ContentLessMessage)},
            {F("PONG"), typeof(ContentLessMessage)},

            // Peer ACK
            {("PEER_ACK", MessageType.Event), typeof(PeerAcknowledgeMessage)},
        };
    }

    /// <summary>
    /// Pairs a name with an explicit MessageType to form a MapByName key. The one-argument overload
    /// calls it with a fixed default flag, so both overloads build keys in one place.
    /// </summary>
    private static (string, MessageType) F(string str, MessageType msgType) => (str, msgType);
    /// <summary>
    /// The default key flag is Request | Response, so F("PING") becomes the single key ("PING",
    /// Request | Response) rather than two separate keys. The HasFlag test in GetTypeByName is what
    /// lets a query for just Request, or just Response, reach such an entry.
    /// </summary>
    private static (string, MessageType) F(string str) => F(str, MessageType.Request | MessageType.Response);
    /// <summary>
    /// Builds the name-only table. Each payload name appears once, with a single BodyType, the
    /// MessageType flags it is valid for, and MetadataOptions flags combined with |, such as
    /// TargetUser | TargetServer on CALL_INVITE.
    /// </summary>
    private static void RegisterContent()
    {
        // The initializer uses Add, so a duplicate name would throw ArgumentException and leave
        // ContentMetadata at its previous value. Only one BodyType fits each name; the
        // type-per-direction detail lives in MapByName instead. For example, CHAT_MESSAGE lists
        // ChatMessageRequest here, while MapByName also holds ContentLessMessage for its Response
        // and ChatMessageEvent for its Event. SR_DASH_USUB is the only entry here valid for two
        // directions at once, and it sets both RequestContentLess and ResponseContentLess to
        // match.
        ContentMetadata = new Dictionary<string, ContentRegistrationMetadata>
        {
            // Ping-Pong
            { "PING", new ContentRegistrationMetadata { BodyType = typeof(ContentLessMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.RequestContentLess } },
            { "PONG", new ContentRegistrationMetadata { BodyType = typeof(ContentLessMessage), ValidTypesFlag = MessageType.Response, Options = MetadataOptions.ResponseContentLess } },

            // Signaling
            { "SETUP", new ContentRegistrationMetadata { BodyType = typeof(SignalingSetupRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "TEARDOWN", new ContentRegistrationMetadata { BodyType = typeof(ContentLessMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.RequestContentLess } },

            // User 
            { "USER_GET_BY_IDS", new ContentRegistrationMetadata { BodyType = typeof(MellerexRegisteredUsersRequestMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },

            // Call
            { "CALL_CREATE", new ContentRegistrationMetadata { BodyType = typeof(CallCreateRequestMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.RequestContentLess } },
            { "CALL_GET_BY_ROOM_ID", new ContentRegistrationMetadata { BodyType = typeof(CallGetByRoomIdRequestMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "CALL_JOIN", new ContentRegistrationMetadata { BodyType = typeof(CallJoinRequestMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "CALL_INVITE", new ContentRegistrationMetadata { BodyType = typeof(CallInviteMessage), ValidTypesFlag = MessageType.Response, Options = MetadataOptions.TargetUser | MetadataOptions.TargetServer} },
            
            { "CALL_USERS", new ContentRegistrationMetadata { BodyType = typeof(CallUsersListRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "CALL_DELETE", new ContentRegistrationMetadata { BodyType = typeof(CallDeleteRequestMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None} },
            { "CALL_LEAVE", new ContentRegistrationMetadata { BodyType = typeof(CallLeaveMessage), ValidTypesFlag = MessageType.Event, Options = MetadataOptions.None} },
            { "CALL_PARTICIPANT_STATE_CHANGE", new ContentRegistrationMetadata { BodyType = typeof(CallParticipantStateChangeMessage), ValidTypesFlag = MessageType.Event, Options = MetadataOptions.None} },
            { "CALL_CANCEL", new ContentRegistrationMetadata { BodyType = typeof(CallCancelMessage), ValidTypesFlag = MessageType.Event, Options = MetadataOptions.None} },
            { "CALL_EXIT", new ContentRegistrationMetadata { BodyType = typeof(CallExitMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None} },
            
            // Media Transfer
            { "CALL_MEDIA_DESCRIPTION", new ContentRegistrationMetadata { BodyType = typeof(MediaDescriptionMessage), ValidTypesFlag = MessageType.Response, Options = MetadataOptions.TargetUser} },
            { "CALL_MEDIA_ICE_CANDIDATES", new ContentRegistrationMetadata { BodyType = typeof(IceCandidatesMessage), ValidTypesFlag = MessageType.Event, Options = MetadataOptions.TargetUser} },
            { "CALL_STATUS_CHANGED", new ContentRegistrationMetadata { BodyType = typeof(CallStatusChanged), ValidTypesFlag = MessageType.Event, Options = MetadataOptions.TargetUser } },
            { "CALL_PEER_MEDIA_STATE", new ContentRegistrationMetadata { BodyType = typeof(PeerMediaStateMessage), ValidTypesFlag = MessageType.Event, Options = MetadataOptions.None } },


            // Chat
            { "CHAT_CREATE_ROOM", new ContentRegistrationMetadata { BodyType = typeof(ChatCreateRoomRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "CHAT_CLOSE_ROOM", new ContentRegistrationMetadata { BodyType = typeof(ChatCloseRoomRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "CHAT_JOIN_ROOM", new ContentRegistrationMetadata { BodyType = typeof(ChatJoinRoomRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "CHAT_INVITE", new ContentRegistrationMetadata { BodyType = typeof(ChatInviteRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "CHAT_GET_ROOM_HISTORY", new ContentRegistrationMetadata { BodyType = typeof(ContentLessMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.RequestContentLess } },
            { "CHAT_GET_ROOM_MESSAGES", new ContentRegistrationMetadata { BodyType = typeof(ChatGetRoomMessagesRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "CHAT_MESSAGE", new ContentRegistrationMetadata { BodyType = typeof(ChatMessageRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "CHAT_MESSAGE_ACK", new ContentRegistrationMetadata { BodyType = typeof(ChatMessageAckRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "CHAT_TYPING", new ContentRegistrationMetadata { BodyType = typeof(ChatTypingNotification), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "CHAT_ARCH_GET_ALL", new ContentRegistrationMetadata { BodyType = typeof(ChatArchiveGetAllRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "CHAT_ARCH_GET", new ContentRegistrationMetadata { BodyType = typeof(ChatArchiveGetRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },

            // Presence
            { "PR_GET", new ContentRegistrationMetadata { BodyType = typeof(PresenceGetStatesRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "PR_SUB", new ContentRegistrationMetadata { BodyType = typeof(PresenceSubscribeRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "PR_USUB", new ContentRegistrationMetadata { BodyType = typeof(PresenceUnsubscribeRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "PR_SET", new ContentRegistrationMetadata { BodyType = typeof(PresenceSetStatusRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
    
            // User
            { "USER_GET_ENTITY", new ContentRegistrationMetadata { BodyType = typeof(UserGetEntityRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "USER_GET_ID", new ContentRegistrationMetadata { BodyType = typeof(UserGetIdRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "USER_GET_ALL", new ContentRegistrationMetadata { BodyType = typeof(UserGetAllRegisteredRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "USER_SEARCH", new ContentRegistrationMetadata { BodyType = typeof(UserSearchRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },

            // Rooms handling
            { "ROOM_GET_ALL", new ContentRegistrationMetadata { BodyType = typeof(ContentLessMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.RequestContentLess } },
            { "ROOM_GET_BY_ID", new ContentRegistrationMetadata { BodyType = typeof(RoomGetByIdRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "ROOM_GET_OR_CREATE", new ContentRegistrationMetadata { BodyType = typeof(RoomGetOrCreateRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "ROOM_TRANSFER", new ContentRegistrationMetadata { BodyType = typeof(RoomTransferRequest), ValidTypesFlag = MessageType.Response, Options = MetadataOptions.TargetUser } },
            { "ROOM_TRANSFER_CANCEL", new ContentRegistrationMetadata { BodyType = typeof(RoomTransferCancelMessage), ValidTypesFlag = MessageType.Event, Options = MetadataOptions.None} },

            { "ROOM_JOIN", new ContentRegistrationMetadata { BodyType = typeof(RoomJoinRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "ROOM_UPDATE_ACTIVITY", new ContentRegistrationMetadata { BodyType = typeof(RoomUpdateActivityRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "ROOM_ADD_PARTICIPANTS", new ContentRegistrationMetadata { BodyType = typeof(RoomAddParticipantsRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "ROOM_REMOVE_PARTICIPANT", new ContentRegistrationMetadata { BodyType = typeof(RoomRemoveParticipantRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "ROOM_DELETE", new ContentRegistrationMetadata { BodyType = typeof(RoomDeleteRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "ROOM_LEAVE", new ContentRegistrationMetadata { BodyType = typeof(RoomLeaveRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "ROOM_OWNER_UPDATE", new ContentRegistrationMetadata { BodyType = typeof(RoomOwnerUpdateRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "ROOM_OWNER_UPDATED", new ContentRegistrationMetadata { BodyType = typeof(RoomOwnerChangedEvent), ValidTypesFlag = MessageType.Event, Options = MetadataOptions.None } },

            // Support Requests
            { "SR_SUBMIT", new ContentRegistrationMetadata { BodyType = typeof(SupportRequestSubmitRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "SR_CANCEL", new ContentRegistrationMetadata { BodyType = typeof(SupportRequestCancelRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "SR_ACCEPT", new ContentRegistrationMetadata { BodyType = typeof(SupportRequestAcceptRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "SR_RESOLVE", new ContentRegistrationMetadata { BodyType = typeof(SupportRequestResolveRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "SR_GET_ACTIVE_BY_ROOMS", new ContentRegistrationMetadata { BodyType = typeof(SupportRequestGetActiveByRoomRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            
            { "SR_DASH_USUB", new ContentRegistrationMetadata { BodyType = typeof(ContentLessMessage), ValidTypesFlag = MessageType.Request | MessageType.Response, Options = MetadataOptions.RequestContentLess | MetadataOptions.ResponseContentLess } },
            { "SR_DASH_SUB", new ContentRegistrationMetadata { BodyType = typeof(SupportRequestSubscribeRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "SR_DASH_FETCH", new ContentRegistrationMetadata { BodyType = typeof(ContentLessMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.RequestContentLess } },
            { "SR_GET", new ContentRegistrationMetadata { BodyType = typeof(ContentLessMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.RequestContentLess } },

            { "SR_CHANGE", new ContentRegistrationMetadata { BodyType = typeof(SupportRequestChangedEvent), ValidTypesFlag = MessageType.Event, Options =  MetadataOptions.None } },
            { "SR_DASH_CHANGE", new ContentRegistrationMetadata { BodyType = typeof(SupportRequestDashChangedEvent), ValidTypesFlag = MessageType.Event, Options =  MetadataOptions.None} },

            // File Transfer
            { "FILE_UPLOAD", new ContentRegistrationMetadata { BodyType = typeof(FileUploadRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },
            { "FILE_DOWNLOAD", new ContentRegistrationMetadata { BodyType = typeof(FileDownloadRequest), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },

            // Search
            { "SEARCH", new ContentRegistrationMetadata { BodyType = typeof(SearchAllMessage), ValidTypesFlag = MessageType.Request, Options = MetadataOptions.None } },

            // Acknowledgements
            { "PEER_ACK", new ContentRegistrationMetadata { BodyType = typeof(PeerAcknowledgeMessage), ValidTypesFlag = MessageType.Event, Options = MetadataOptions.None } },
        };
    }
}
