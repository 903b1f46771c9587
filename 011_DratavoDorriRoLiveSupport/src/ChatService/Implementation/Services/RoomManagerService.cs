/*
 * Coordinates chat rooms between the remote room service, the chat data store and the connection
 * manager. Room creation, participant changes and removal are delegated to the room service
 * client, while history and archiving go to the data provider. Invitations and participant lists
 * are pushed to users as events. GetRoom acts as the access gate: it returns the room only to the
 * owner, to a participant, to any caller when the room profile allows public join, or when the
 * check is skipped. PublishRoomParticipants calls it with no caller in order to read the room
 * unchecked.
 */
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Services
{
    public class RoomManagerService: IRoomManagerService
    {
        private IRoomServiceClient _roomServiceClient;
        private IConnectionManager _connectionManager;
        private IChatServiceDataProvider _chatServiceDataProvider;
        private ILogger<RoomManagerService> _logger;

        public RoomManagerService(
            IRoomServiceClient roomServiceClient,
            IConnectionManager connectionManager,
            IChatServiceDataProvider chatServiceDataProvider,
            ILogger<RoomManagerService> logger)
        {
            _roomServiceClient = roomServiceClient;
            _connectionManager = connectionManager;
            _chatServiceDataProvider = chatServiceDataProvider;
            _logger = logger;
        }

        /// <summary>
        /// The caller becomes the owner and the room starts with an empty participant list; the
        /// result is whatever the room service returns from creation.
        /// </summary>
        public async Task<Room?> AddRoom(Guid caller, RoomConstraints? roomConstraints)
        {
            Room room = new Room()
            {
                OwnerId = caller,
                Participants = new List<RoomParticipant>()
            };
            
            return await _roomServiceClient.CreateAsync(room);
        }

        public async Task<List<ChatRoomHistory>> GetUserHistory(Guid userId)
        {
            return await _chatServiceDataProvider.GetUserHistory(userId);
        }

        public bool AddParticipants(Guid roomId, IEnumerable<Guid> participants, Guid? requesterId = null)
        {
            // Waits synchronously on the room service call and returns its result.
            return _roomServiceClient.AddParticipantsAsync(roomId, participants, requesterId).Result;
        }

        public async Task<Room?> GetRoom(Guid? callerId, Guid roomId, bool ignoreAccessCheck = false)
        {
            Room? room = await _roomServiceClient.GetAsync(roomId);

            if (room == null)
            {
                return null;
            }

            // get only
            if (callerId == null)
            {
                // A null caller skips every access check.
                return room;
            }

            IEnumerable<Guid> allParticipants = room.Participants.Select(p => p.UserId);
            
            // Checks run from cheapest to costliest: ignoreAccessCheck, then owner or participant,
            // and only then the remote profile lookup, so an owner or participant never triggers
            // that request.
            bool bAllowAccess = ignoreAccessCheck;
            if (!bAllowAccess)
            {
                bAllowAccess = room.OwnerId == callerId || IsUserInRoom(callerId.Value, allParticipants);

                if (!bAllowAccess)
                {
                    bAllowAccess = await IsRoomAllowsPublicJoin(room);
                }
            }

            if (bAllowAccess)
            {
                return room;
            }

            return null;
        }

        private async Task<bool> IsRoomAllowsPublicJoin(Room room)
        {
            // A room without a profile is never publicly joinable; a profile id that the room
            // service cannot resolve also yields false through the pattern below.
            Guid? profileId = room.Configurations.RoomProfileId;
            if (profileId == null)
            {
                return false;
            }

            RoomProfile? roomProfile = await _roomServiceClient.GetProfileByIdAsync(profileId.Value);

            return roomProfile is { AllowPublicJoin: true };
        }

        public async Task<bool> CloseRoom(Guid roomId)
        {
            return await _roomServiceClient.RemoveAsync(roomId);
        }

        public async Task InviteRoomParticipants(Guid roomId, IEnumerable<Guid> participants)
        {
            ChatInviteEvent outgoingMessage = new ChatInviteEvent
            {
                RoomId = roomId
            };

            await _connectionManager.SendEventToPeersAsyncByUserId("CHAT_INVITE", participants, outgoingMessage);
        }

        public async Task HandleRoomRemoved(Guid roomId, CancellationToken cancellationToken)
        {
            // Room removal is handled here by moving the room's chat data to the archive through
            // the provider.
            await _chatServiceDataProvider.MoveToArchive(roomId, cancellationToken);
        }

        public async Task PublishRoomParticipants(Guid roomId)
        {
            Room? room = await GetRoom(null, roomId);
            if (room == null)
            {
                _logger.LogError("PublishRoomParticipants(): failed to get room with ID {RoomId}", roomId);
                return;
            }

            // Every participant, the recipient included, receives the full list of the room's
            // participant ids.
            List<Guid> allParticipants = room.Participants.Select(participant => participant.UserId).ToList();
            ChatRoomUsersEvent outgoingMessage = new ChatRoomUsersEvent()
            {
                RoomId = room.Id,
                Participants = allParticipants
            };

            await _connectionManager.SendEventToPeersAsyncByUserId("CHAT_ROOM_USERS", allParticipants, outgoingMessage);
        }

        private static bool IsUserInRoom(Guid userId, IEnumerable<Guid>? participants)
        {
            // A null participant sequence counts as the user not being in the room.
            return participants?.Any(participant => userId == participant) ?? false;
        }
    }
}
