/*
 * Keeps two static lookup tables that describe the named payloads of a messaging protocol, such as
 * CHAT_MESSAGE or SR_SUBMIT. The first table maps a name to one metadata record holding a body
 * type, a mask of the message kinds allowed for that name, and option flags. The second maps a
 * (name, kind) pair to the body type used for that kind of message. RegisterUnifiedMessages fills
 * both tables and must run before any lookup. GetContentMetadata and IsValidContent read only the
 * metadata table, while GetTypeByName reads only the typed map. The two tables are filled
 * separately and never compared, so one name can be accepted by one lookup and refused or typed
 * differently by the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Acknowledge;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Call.MediaTransfer;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Presence;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Profile;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Search;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Signaling;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.UnifiedMessages
{
    /// <summary>
    /// Content registrar for the unified-messages protocol.
    /// Registers every event/command name together with its body type
    /// and the set of <see cref="MessageType"/> values that can carry it.
    /// </summary>
    public static class UnifiedMessageContentRegistrar
    {
        /// <summary>
        /// Content registration metadata by payload name.
        /// </summary>
        private static Dictionary<string, ContentRegistrationMetadata> ContentMetadata { get; set; }

        /// <summary>Body type map keyed by payload name and message type.</summary>
        private static Dictionary<(string,MessageType), Type> MapByName { get; set; }

        /// <summary>
        /// Entry point that fills both static tables, and it must run before GetTypeByName or
        /// IsValidContent is used. Until it runs, both properties are null. TryGetValue on a null
        /// ContentMetadata throws NullReferenceException, and LINQ's FirstOrDefault on a null
        /// MapByName throws ArgumentNullException. Calling it again builds fresh dictionaries and
        /// assigns them, so it drops anything a caller may have changed in the records returned
        /// earlier. Neither init method reads the other table, so the order of the two calls has no
        /// effect on what either one builds.
        /// </summary>
        public static void RegisterUnifiedMessages()
        {
            // A repeated name in the metadata initializer makes Dictionary.Add throw
            // ArgumentException here. In that case the exception leaves this method before InitMap
            // is reached, so MapByName keeps its previous value, which is null on the first call.
            // Because the property is assigned only after the whole initializer has finished,
            // ContentMetadata also keeps its previous value rather than holding a half-filled
            // table.
            InitMetadata();
            // Builds the per-kind table that GetTypeByName scans. It runs after the metadata table
            // is built, but it does not depend on it, and nothing here checks that a name
            // registered in one table also exists in the other. As a result, an event such as
            // PR_CHANGE can resolve to a body type through GetTypeByName while IsValidContent
            // still returns false for it, because PR_CHANGE has no metadata record.
            InitMap();
        }
        /// <summary>
        /// Gets the content registration metadata for the specified event type.
        /// </summary>
        /// <param name="payloadName"> The name of the content event type. </param>
        /// <returns> The <see cref="ContentRegistrationMetadata"/>, or <c>null</c> if the payload is not registered. </returns>
        public static ContentRegistrationMetadata GetContentMetadata(string payloadName)
        {
            // Null and empty names return null before the dictionary is touched. Because of this,
            // the call does not throw even before registration has run. IsValidContent turns this
            // null into false, so an empty payload name is never reported as valid for any kind.
            if (string.IsNullOrEmpty(payloadName)) return null;

            // TryGetValue uses the dictionary's default string comparer, which is ordinal and
            // case-sensitive, so "ping" does not find the "PING" record. When the name is missing,
            // the out variable is set to its default, which is null, and that value is returned
            // unchanged. A non-empty name looked up before RegisterUnifiedMessages has run throws
            // NullReferenceException, because ContentMetadata is still null.
            ContentMetadata.TryGetValue(payloadName, out ContentRegistrationMetadata result);
            // Returns the instance that is stored in the table, not a copy. Any change made
            // through a settable member of the returned record is therefore visible to every later
            // lookup, and to IsValidContent, until RegisterUnifiedMessages rebuilds the table.
            return result;
        }
        /// <summary>
        /// Resolves the concrete body type for a payload name and a message kind. It reads only
        /// MapByName and ignores the metadata table, so the allowed kinds in a metadata record do
        /// not limit what it returns. The name comparison uses string equality, which is ordinal
        /// and case-sensitive. A null or unknown name matches no key and returns false with type
        /// set to null. Passing the zero value of MessageType makes HasFlag true for every key. The
        /// first entry enumerated with that name is then returned, whichever kind it was registered
        /// for. Each call walks the entries until it finds a match, and it walks all of them when
        /// nothing matches.
        /// </summary>
        public static bool GetTypeByName(string payloadName, MessageType messageType, out Type type)
        {
            // This is a linear scan, not a keyed lookup, because keys registered through Any carry
            // Request | Response | Event. An exact tuple lookup for ("PING", Request) would miss them.
            // HasFlag tests the stored key against the requested kind. For example, a key of
            // Request | Response matches a request for Request and also for Response. If several
            // keys match, FirstOrDefault returns whichever the dictionary enumerates first.
            var result = MapByName.FirstOrDefault(m=>m.Key.Item1 == payloadName && m.Key.Item2.HasFlag(messageType));
            // When no entry matches, FirstOrDefault yields a default KeyValuePair whose Value is
            // null. The out parameter is then null rather than left unassigned, so callers can
            // test it directly.
            type = result.Value;
            // Every value placed in the map is a typeof expression and can never be null. A true
            // result therefore means exactly that some key matched both the name and the requested
            // kind. For example, ("CALL_USERS", Event) returns true with CallUsersListResponse,
            // while ("CALL_USERS", Request) returns CallUsersListRequest.
            return type != null;
        }

        /// <summary>
        /// Checks whether a payload is registered and allowed for the given message type.
        /// </summary>
        /// <param name="payloadName">The name of the payload.</param>
        /// <param name="messageType">The intended message type.</param>
        /// <returns><c>true</c> if the payload and message type combination is valid; otherwise, <c>false</c>.</returns>
        public static bool IsValidContent(string payloadName, MessageType messageType)
        {
            // Reuses GetContentMetadata and so keeps its rules: a null or empty name yields no
            // record, and it throws before registration only when the name is non-empty.
            // Validation here depends only on the metadata table, never on the typed map used by
            // GetTypeByName.
            var meta = GetContentMetadata(payloadName);
            // A name with no metadata record is rejected for every kind. This also applies to
            // names that exist only in MapByName, such as ROOM_REMOVED, CHAT_ROOM_USERS or
            // PROFILE_EVENT, even though GetTypeByName resolves a body type for them.
            if (meta == null) return false;
            // The check passes only when every bit of messageType is also set in ValidTypesFlag,
            // so a combined kind needs all of its parts allowed. Worked example: SR_DASH_USUB
            // stores Request | Response. Asking for Request gives (Request | Response) & Request,
            // which equals Request, so the result is true. The zero value of MessageType makes
            // both sides zero, so it is reported valid for any registered name. Note that PING
            // stores only Request, so IsValidContent("PING", Response) does not pass this test,
            // even though its Any key in MapByName matches a Response lookup.
            return (meta.ValidTypesFlag & messageType) == messageType;
        }

        /// <summary>
        /// Builds the table that maps (name, kind) to a body type. A name may appear once per kind,
        /// with a different type for each kind. An Any key covers Request, Response and Event in a
        /// single entry.
        /// </summary>
        private static void InitMap()
        {
            // The collection initializer calls Add once for each entry, and the finished
            // dictionary is assigned only after every Add has succeeded. Keys are value tuples, so
            // two keys are equal only when both the name and the kind mask are equal. A repeated
            // (name, kind) pair throws ArgumentException. By contrast, ("PING",
            // MessageType.Request) could sit next to Any("PING") without an error, because the
            // masks differ. In that case both keys would match a Request lookup, and the scan in
            // GetTypeByName would pick whichever one it enumerates first.
            MapByName = new Dictionary<(string, MessageType), Type>
            {
                {("SETUP", MessageType.Request), typeof(SignalingSetupRequest)}
                ,{("SETUP", MessageType.Response), typeof(SignalingSetupResponse)}
                ,{Any("TEARDOWN"), typeof(ContentLessMessage)}
                ,{("USER_GET_BY_IDS", MessageType.Request), typeof(MellerexRegisteredUsersRequestMessage)}
                ,{("USER_GET_BY_IDS", MessageType.Response), typeof(MellerexRegisteredUsersListMessage)}

                ,{("CALL_JOIN", MessageType.Request), typeof(CallJoinRequestMessage)}
                ,{("CALL_JOIN", MessageType.Response), typeof(CallJoinResponseMessage)}
                
                ,{("CALL_CREATE", MessageType.Request), typeof(CallCreateRequestMessage)}
                ,{("CALL_CREATE", MessageType.Response), typeof(CallCreateResponseMessage)}
                
                ,{("CALL_GET_BY_ROOM_ID", MessageType.Request), typeof(CallGetByRoomIdRequestMessage)}

                ,{Any("CALL_INVITE"), typeof(CallInviteMessage)}
                ,{("CALL_USERS", MessageType.Request), typeof(CallUsersListRequest)}
                ,{("CALL_USERS", MessageType.Response), typeof(CallUsersListResponse)}
                ,{("CALL_USERS", MessageType.Event), typeof(CallUsersListResponse)}
                
                ,{("CALL_DELETE", MessageType.Request), typeof(CallDeleteRequestMessage)}
                ,{("CALL_DELETE", MessageType.Response), typeof(ContentLessMessage)}

                ,{Any("CALL_LEAVE"), typeof(CallLeaveMessage)}
                ,{Any("CALL_PARTICIPANT_STATE_CHANGE"), typeof(CallParticipantStateChangeMessage)}
                ,{Any("CALL_CANCEL"), typeof(CallCancelMessage)}
                ,{Any("CALL_EXIT"), typeof(CallExitMessage)}
                ,{Any("CALL_MEDIA_DESCRIPTION"), typeof(MediaDescriptionMessage)}
                ,{Any("CALL_PEER_MEDIA_STATE"), typeof(PeerMediaStateMessage)}
                ,{Any("CALL_MEDIA_ICE_CANDIDATES"), typeof(IceCandidatesMessage)}
                ,{("CALL_STATUS_CHANGED", MessageType.Event), typeof(CallStatusChanged)}

                ,{("ROOM_GET_ALL", MessageType.Request), typeof(ContentLessMessage)}
                ,{("ROOM_GET_ALL", MessageType.Response), typeof(RoomGetAllResponse)}
                ,{("ROOM_GET_BY_ID", MessageType.Request), typeof(RoomGetByIdRequest)}
                ,{("ROOM_GET_BY_ID", MessageType.Response), typeof(RoomGetByIdResponse)}
                ,{("ROOM_GET_OR_CREATE", MessageType.Request), typeof(RoomGetOrCreateRequest)}
                ,{("ROOM_GET_OR_CREATE", MessageType.Response), typeof(RoomGetOrCreateResponse)}
                ,{("ROOM_JOIN", MessageType.Request), typeof(RoomJoinRequest)}
                ,{("ROOM_JOIN", MessageType.Response), typeof(ContentLessMessage)}
                ,{("ROOM_TRANSFER", MessageType.Request), typeof(RoomTransferRequest)}
                ,{("ROOM_TRANSFER", MessageType.Response), typeof(RoomTransferResponse)}
                ,{("ROOM_UPDATE_ACTIVITY", MessageType.Request), typeof(RoomUpdateActivityRequest)}
                ,{("ROOM_ADD_PARTICIPANTS", MessageType.Request), typeof(RoomAddParticipantsRequest)}
                ,{("ROOM_ADD_PARTICIPANTS", MessageType.Response), typeof(ContentLessMessage)}
                ,{("ROOM_REMOVE_PARTICIPANT", MessageType.Request), typeof(RoomRemoveParticipantRequest)}
                ,{("ROOM_REMOVE_PARTICIPANT", MessageType.Response), typeof(ContentLessMessage)}
                ,{("ROOM_DELETE", MessageType.Request), typeof(RoomDeleteRequest)}
                ,{("ROOM_DELETE", MessageType.Response), typeof(ContentLessMessage)}
                ,{("ROOM_LEAVE", MessageType.Request), typeof(RoomLeaveRequest)}
                ,{("ROOM_INACTIVITY", MessageType.Event), typeof(RoomInactivityEvent)}
                ,{("ROOM_REMOVED", MessageType.Event), typeof(RoomRemovedEvent)}
                ,{("ROOM_PARTICIPANT_ADDED", MessageType.Event), typeof(RoomParticipantAddedEvent)}
                ,{("ROOM_PARTICIPANT_REMOVED", MessageType.Event), typeof(RoomParticipantRemovedEvent)}
                ,{("ROOM_OWNER_UPDATE", MessageType.Request), typeof(RoomOwnerUpdateRequest)}
                ,{("ROOM_OWNER_UPDATED", MessageType.Event), typeof(RoomOwnerChangedEvent)}
                ,{Any("ROOM_TRANSFER_CANCEL"), typeof(RoomTransferCancelMessage)}

                ,{("CHAT_CREATE_ROOM", MessageType.Request), typeof(ChatCreateRoomRequest)}
                ,{("CHAT_CREATE_ROOM", MessageType.Response), typeof(ChatCreateRoomResponse)}
                ,{("CHAT_CLOSE_ROOM", MessageType.Request), typeof(ChatCloseRoomRequest)}
                ,{("CHAT_CLOSE_ROOM", MessageType.Response), typeof(ContentLessMessage)}
                ,{("CHAT_CLOSE_ROOM", MessageType.Event), typeof(ChatCloseRoomEvent)}
                ,{("CHAT_INVITE", MessageType.Request), typeof(ChatInviteRequest)}
                ,{("CHAT_INVITE", MessageType.Response), typeof(ChatInviteResponse)}
                ,{("CHAT_INVITE", MessageType.Event), typeof(ChatInviteEvent)}
                ,{("CHAT_JOIN_ROOM", MessageType.Request), typeof(ChatJoinRoomRequest)}
                ,{("CHAT_JOIN_ROOM", MessageType.Response), typeof(ChatJoinRoomResponse)}
                ,{("CHAT_ROOM_USERS", MessageType.Event), typeof(ChatRoomUsersEvent)}
                ,{("CHAT_GET_ROOM_HISTORY", MessageType.Request), typeof(ContentLessMessage)}
                ,{("CHAT_GET_ROOM_HISTORY", MessageType.Response), typeof(ChatGetRoomHistoryResponse)}
                ,{("CHAT_GET_ROOM_MESSAGES", MessageType.Request), typeof(ChatGetRoomMessagesRequest)}
                ,{("CHAT_GET_ROOM_MESSAGES", MessageType.Response), typeof(ChatGetRoomMessagesResponse)}
                ,{("CHAT_MESSAGE", MessageType.Request), typeof(ChatMessageRequest)}
                ,{("CHAT_MESSAGE", MessageType.Response), typeof(ContentLessMessage)}
                ,{("CHAT_MESSAGE", MessageType.Event), typeof(ChatMessageEvent)}
                ,{("CHAT_MESSAGE_ACK", MessageType.Request), typeof(ChatMessageAckRequest)}
                ,{("CHAT_MESSAGE_ACK", MessageType.Response), typeof(ContentLessMessage)}
                ,{("CHAT_MESSAGE_ACK", MessageType.Event), typeof(ChatMessageAckEvent)}
                ,{("CHAT_TYPING", MessageType.Request), typeof(ChatTypingNotification)}
                ,{("CHAT_TYPING", MessageType.Response), typeof(ContentLessMessage)}
                ,{("CHAT_TYPING", MessageType.Event), typeof(ChatTypingNotification)}
                ,{("CHAT_ARCH_GET_ALL", MessageType.Request), typeof(ChatArchiveGetAllRequest)}
                ,{("CHAT_ARCH_GET_ALL", MessageType.Response), typeof(ChatArchiveGetAllResponse)}
                ,{("CHAT_ARCH_GET", MessageType.Request), typeof(ChatArchiveGetRequest)}
                ,{("CHAT_ARCH_GET", MessageType.Response), typeof(ChatArchiveGetResponse)}

                ,{("PR_CHANGE", MessageType.Event), typeof(PresenceStates)}
                ,{("PR_SUB", MessageType.Request), typeof(PresenceSubscribeRequest)}
                ,{("PR_SUB", MessageType.Response), typeof(PresenceStates)}
                ,{("PR_USUB", MessageType.Request), typeof(PresenceUnsubscribeRequest)}
                ,{("PR_USUB", MessageType.Response), typeof(ContentLessMessage)}
                ,{("PR_SET", MessageType.Request), typeof(PresenceSetStatusRequest)}
                ,{("PR_SET", MessageType.Response), typeof(ContentLessMessage)}
                ,{("PR_GET", MessageType.Request), typeof(PresenceGetStatesRequest)}
                ,{("PR_GET", MessageType.Response), typeof(PresenceStates)}

                ,{("USER_GET_ENTITY", MessageType.Request), typeof(UserGetEntityRequest)}
                ,{("USER_GET_ENTITY", MessageType.Response), typeof(UserGetEntityResponse)}
                ,{("USER_GET_ID", MessageType.Request), typeof(UserGetIdRequest)}
                ,{("USER_GET_ID", MessageType.Response), typeof(UserGetIdResponse)}
                ,{("USER_GET_ALL", MessageType.Request), typeof(UserGetAllRegisteredRequest)}
                ,{("USER_GET_ALL", MessageType.Response), typeof(UserGetAllRegisteredResponse)}
                ,{("USER_SEARCH", MessageType.Request), typeof(UserSearchRequest)}
                ,{("USER_SEARCH", MessageType.Response), typeof(UserSearchResponse)}
                ,{("PROFILE_EVENT", MessageType.Event), typeof(ProfileEvent)}

                ,{("SR_SUBMIT", MessageType.Request), typeof(SupportRequestSubmitRequest)}
                ,{("SR_SUBMIT", MessageType.Response), typeof(SupportRequestSubmitResponse)}
                ,{("SR_CANCEL", MessageType.Request), typeof(SupportRequestCancelRequest)}
                ,{("SR_CANCEL", MessageType.Response), typeof(ContentLessMessage)}
                ,{("SR_ACCEPT", MessageType.Request), typeof(SupportRequestAcceptRequest)}
                ,{("SR_ACCEPT", MessageType.Response), typeof(ContentLessMessage)}
                ,{("SR_RESOLVE", MessageType.Request), typeof(SupportRequestResolveRequest)}
                ,{("SR_RESOLVE", MessageType.Response), typeof(ContentLessMessage)}
                ,{("SR_GET", MessageType.Request), typeof(ContentLessMessage)}
                ,{("SR_GET", MessageType.Response), typeof(SupportRequestGetByIdResponse)}
                ,{("SR_DASH_SUB", MessageType.Request), typeof(SupportRequestSubscribeRequest)}
                ,{("SR_DASH_SUB", MessageType.Response), typeof(SupportRequestFetchResponse)}
                ,{("SR_DASH_FETCH", MessageType.Request), typeof(ContentLessMessage)}
                ,{("SR_DASH_FETCH", MessageType.Response), typeof(SupportRequestFetchResponse)}
                ,{("SR_DASH_USUB", MessageType.Request), typeof(ContentLessMessage)}
                ,{("SR_DASH_USUB", MessageType.Response), typeof(ContentLessMessage)}
                ,{("SR_CHANGE", MessageType.Event), typeof(SupportRequestChangedEvent)}
                ,{("SR_DASH_CHANGE", MessageType.Event), typeof(SupportRequestDashChangedEvent)}
                ,{("SR_GET_ACTIVE_BY_ROOMS", MessageType.Request), typeof(SupportRequestGetActiveByRoomRequest)}

                ,{("FILE_UPLOAD", MessageType.Request), typeof(FileUploadRequest)}
                ,{("FILE_UPLOAD", MessageType.Response), typeof(FileUploadResponse)}
                ,{("FILE_DOWNLOAD", MessageType.Request), typeof(FileDownloadRequest)}
                ,{("FILE_DOWNLOAD", MessageType.Response), typeof(FileDownloadResponse)}
                ,{("FILE_PROGRESS", MessageType.Event), typeof(FileTransferProgress)}
                ,{("FILE_CANCEL", MessageType.Request), typeof(FileTransferCancelRequest)}
                ,{("FILE_CANCEL", MessageType.Response), typeof(ContentLessMessage)}
                ,{("FILE_TRANSFER_SESSIONS", MessageType.Request), typeof(ContentLessMessage)}
                ,{("FILE_TRANSFER_SESSIONS", MessageType.Response), typeof(FileTransferSessionsResponse)}

                ,{("SEARCH", MessageType.Request), typeof(SearchAllRequest)}
                ,{("SEARCH", MessageType.Response), typeof(ContentLessMessage)}

                ,{Any("PING"), typeof(ContentLessMessage)}
                ,{Any("PONG"), typeof(ContentLessMessage)}

                ,{("PEER_ACK", MessageType.Event), typeof(PeerAcknowledgeMessage) },
            };
        }

        /// <summary>
        /// Packs a name and a kind mask into the tuple shape used for MapByName keys. The mask is
        /// stored as given, so a combined value, such as the one Any passes, becomes a single key.
        /// GetTypeByName's HasFlag test then matches that key for each kind contained in the mask.
        /// </summary>
        private static (string, MessageType) AnyVT(string payloadName, MessageType messageType) => (payloadName, messageType);
        /// <summary>
        /// Produces a single key with the Request, Response and Event bits set, so GetTypeByName's
        /// HasFlag test matches any of these kinds; the call events (ICE candidates, leave, cancel)
        /// are sent as events.
        /// </summary>
        private static (string, MessageType) Any(string payloadName) => AnyVT(payloadName, MessageType.Request | MessageType.Response | MessageType.Event);


        /// <summary>
        /// Builds one record per payload name. For most names the record describes the request
        /// side: BodyType is the request body and ValidTypesFlag names a single kind. SR_DASH_USUB
        /// is the one record that allows two kinds, Request | Response, and sets both content-less
        /// options. Some records use different types or kinds than the typed map. CALL_INVITE, for
        /// example, is limited to Response here, while its Any key in MapByName matches all three
        /// kinds. Options combine MetadataOptions flags, such as TargetUser | TargetServer on
        /// CALL_INVITE.
        /// </summary>
        private static void InitMetadata()
        {
            // Keys use the default string comparer, so names are case-sensitive and each one may
            // appear only once. A second entry with the same name throws ArgumentException while
            // the initializer runs, and ContentMetadata then keeps its previous value. A name
            // added only here is accepted by IsValidContent but cannot be resolved by
            // GetTypeByName until a matching key is also added in InitMap. A name added only in
            // InitMap has the opposite problem.
            ContentMetadata = new Dictionary<string, ContentRegistrationMetadata>
            {
                // ----- session-level -----
                {
                    "PING", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ContentLessMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.RequestContentLess
                    }
                },
                {
                    "PONG", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ContentLessMessage),
                        ValidTypesFlag = MessageType.Response,
                        Options = MetadataOptions.ResponseContentLess
                    }
                },
                {
                    "SETUP", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(SignalingSetupRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "TEARDOWN", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ContentLessMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.RequestContentLess
                    }
                },
                {
                    "USER_GET_BY_IDS", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(MellerexRegisteredUsersRequestMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CALL_CREATE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(CallCreateRequestMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.RequestContentLess
                    }
                },
                {
                    "CALL_GET_BY_ROOM_ID", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(CallGetByRoomIdRequestMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CALL_JOIN", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(CallJoinRequestMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CALL_INVITE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(CallInviteMessage),
                        ValidTypesFlag = MessageType.Response,
                        Options = MetadataOptions.TargetUser | MetadataOptions.TargetServer
                    }
                },
                {
                    "CALL_USERS", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(CallUsersListRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },                
                {
                    "CALL_DELETE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(CallDeleteRequestMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },                
                {
                    "CALL_LEAVE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(CallLeaveMessage),
                        ValidTypesFlag = MessageType.Event,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CALL_PARTICIPANT_STATE_CHANGE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(CallParticipantStateChangeMessage),
                        ValidTypesFlag = MessageType.Event,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CALL_CANCEL", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(CallCancelMessage),
                        ValidTypesFlag = MessageType.Event,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CALL_EXIT", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(CallExitMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CALL_MEDIA_DESCRIPTION", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(MediaDescriptionMessage),
                        ValidTypesFlag = MessageType.Response,
                        Options = MetadataOptions.TargetUser
                    }
                },
                {
                    "CALL_MEDIA_ICE_CANDIDATES", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(IceCandidatesMessage),
                        ValidTypesFlag = MessageType.Event,
                        Options = MetadataOptions.TargetUser
                    }
                },
                {
                    "CALL_STATUS_CHANGED", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(CallStatusChanged),
                        ValidTypesFlag = MessageType.Event,
                        Options = MetadataOptions.TargetUser
                    }
                },  
                {
                    "CALL_PEER_MEDIA_STATE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(PeerMediaStateMessage),
                        ValidTypesFlag = MessageType.Event,
                        Options = MetadataOptions.None
                    }
                },

                // ----- chat -----
                {
                    "CHAT_CREATE_ROOM", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ChatCreateRoomRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CHAT_CLOSE_ROOM", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ChatCloseRoomRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CHAT_JOIN_ROOM", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ChatJoinRoomRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CHAT_INVITE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ChatInviteRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CHAT_GET_ROOM_HISTORY", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ContentLessMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.RequestContentLess
                    }
                },
                {
                    "CHAT_GET_ROOM_MESSAGES", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ChatGetRoomMessagesRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CHAT_MESSAGE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ChatMessageRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CHAT_MESSAGE_ACK", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ChatMessageAckRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CHAT_TYPING", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ChatTypingNotification),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CHAT_ARCH_GET_ALL", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ChatArchiveGetAllRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "CHAT_ARCH_GET", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ChatArchiveGetRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },

                // ----- presence -----
                {
                    "PR_GET", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(PresenceGetStatesRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "PR_SUB", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(PresenceSubscribeRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "PR_USUB", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(PresenceUnsubscribeRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "PR_SET", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(PresenceSetStatusRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },

                // ----- user -----
                {
                    "USER_GET_ENTITY", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(UserGetEntityRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "USER_GET_ID", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(UserGetIdRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "USER_GET_ALL", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(UserGetAllRegisteredRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "USER_SEARCH", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(UserSearchRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },

                // ----- room -----
                {
                    "ROOM_GET_ALL", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ContentLessMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.RequestContentLess
                    }
                },
                {
                    "ROOM_GET_BY_ID", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(RoomGetByIdRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "ROOM_GET_OR_CREATE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(RoomGetOrCreateRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "ROOM_TRANSFER", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(RoomTransferRequest),
                        ValidTypesFlag = MessageType.Response,
                        Options = MetadataOptions.TargetUser
                    }
                },
                {
                    "ROOM_TRANSFER_CANCEL", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(RoomTransferCancelMessage),
                        ValidTypesFlag = MessageType.Event,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "ROOM_JOIN", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(RoomJoinRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },                                
                {
                    "ROOM_UPDATE_ACTIVITY", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(RoomUpdateActivityRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "ROOM_ADD_PARTICIPANTS", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(RoomAddParticipantsRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "ROOM_REMOVE_PARTICIPANT", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(RoomRemoveParticipantRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "ROOM_DELETE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(RoomDeleteRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "ROOM_LEAVE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(RoomLeaveRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "ROOM_OWNER_UPDATE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(RoomOwnerUpdateRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "ROOM_OWNER_UPDATED", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(RoomOwnerChangedEvent),
                        ValidTypesFlag = MessageType.Event,
                        Options = MetadataOptions.None
                    }
                },

                // ----- support request -----
                {
                    "SR_SUBMIT", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(SupportRequestSubmitRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "SR_CANCEL", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(SupportRequestCancelRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "SR_ACCEPT", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(SupportRequestAcceptRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "SR_RESOLVE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(SupportRequestResolveRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "SR_GET_ACTIVE_BY_ROOMS", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(SupportRequestGetActiveByRoomRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "SR_DASH_USUB", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ContentLessMessage),
                        ValidTypesFlag = MessageType.Request | MessageType.Response,
                        Options = MetadataOptions.RequestContentLess | MetadataOptions.ResponseContentLess
                    }
                },
                {
                    "SR_DASH_SUB", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(SupportRequestSubscribeRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "SR_DASH_FETCH", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ContentLessMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.RequestContentLess
                    }
                },
                {
                    "SR_GET", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ContentLessMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.RequestContentLess
                    }
                },
                {
                    "SR_CHANGE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(SupportRequestChangedEvent),
                        ValidTypesFlag = MessageType.Event,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "SR_DASH_CHANGE", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(SupportRequestDashChangedEvent),
                        ValidTypesFlag = MessageType.Event,
                        Options = MetadataOptions.None
                    }
                },

                // ----- file transfer -----
                {
                    "FILE_UPLOAD", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(FileUploadRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "FILE_DOWNLOAD", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(FileDownloadRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "FILE_PROGRESS", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(FileTransferProgress),
                        ValidTypesFlag = MessageType.Event,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "FILE_CANCEL", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(FileTransferCancelRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },
                {
                    "FILE_TRANSFER_SESSIONS", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(ContentLessMessage),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.RequestContentLess
                    }
                },

                // ----- search -----
                {
                    "SEARCH", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(SearchAllRequest),
                        ValidTypesFlag = MessageType.Request,
                        Options = MetadataOptions.None
                    }
                },

                // ----- acknowledgement -----
                {
                    "PEER_ACK", new ContentRegistrationMetadata
                    {
                        BodyType = typeof(PeerAcknowledgeMessage),
                        ValidTypesFlag = MessageType.Event,
                        Options = MetadataOptions.None
                    }
                },
            };
        }
    }
}
