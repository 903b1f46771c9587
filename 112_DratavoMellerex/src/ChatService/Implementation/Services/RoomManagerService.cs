/*
 * Manages chat rooms by combining the room service client, the signaling connection manager and
 * the chat data provider. It creates group rooms, looks them up, adds participants, closes and
 * archives rooms, and notifies users through signaling events. GetGroupRoom acts as the access
 * gate: it rejects missing and P2P rooms. When a caller is given, it returns the room only to the
 * owner, to a participant, or to anyone if the room's profile allows public join.
 * PublishRoomParticipants calls that lookup with no caller, so it skips the access check and then
 * broadcasts the participant list to those participants.
 */
namespace Dratavo.Mellerex.ChatService.Implementation.Services
{
    using Dratavo.Mellerex.ChatService.Entities.Interfaces;
    using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;
    using Dratavo.Mellerex.SignalingService.Common.Interfaces;
    using Dratavo.Mellerex.RoomService.Client.Interfaces;
    using Dratavo.Mellerex.RoomService.Common.Contracts;
    using Share.Model.Profiles;
    using ChatService.Implementation.Interfaces;
    using Microsoft.Extensions.Logging;

    /// <inheritdoc />
    public class RoomManagerService : IRoomManagerService
    {
        private IRoomServiceClient roomServiceClient;

        private IConnectionManager connectionManager;

        private IChatServiceDataProvider chatServiceDataProvider;

        private ILogger<RoomManagerService> logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoomManagerService"/> class.
        /// </summary>
        /// <param name="roomServiceClient">Room service client instance.</param>
        /// <param name="connectionManager">Signaling service connection manager instance.</param>
        /// <param name="chatServiceDataProvider">Chat service data source provider implementation instance.</param>
        /// <param name="logger">Logger instance.</param>
        public RoomManagerService(
            IRoomServiceClient roomServiceClient,
            IConnectionManager connectionManager,
            IChatServiceDataProvider chatServiceDataProvider,
            ILogger<RoomManagerService> logger)
        {
            this.roomServiceClient = roomServiceClient;
            this.connectionManager = connectionManager;
            this.chatServiceDataProvider = chatServiceDataProvider;
            this.logger = logger;
        }

        /// <inheritdoc />
        public async Task<Room> AddGroupRoom(Guid caller, RoomConstraints roomConstraints)
        {
            // The caller becomes owner and the room starts with an empty participant list;
            // participants are added later through AddParticipants.
            var room = new Room
            {
                OwnerId = caller,
                Participants = new List<RoomParticipant>(),
            };

            return await this.roomServiceClient.CreateAsync(room);
        }

        public async Task<List<ChatRoomHistory>> GetUserHistory(Guid userId)
        {
            return await this.chatServiceDataProvider.GetUserHistory(userId);
        }

        /// <inheritdoc />
        public bool AddParticipants(
            Guid roomId,
            IEnumerable<Guid> participants)
        {
            // Waits synchronously on the client task through Result and passes back whatever bool
            // the client reports.
            return this.roomServiceClient.AddParticipantsAsync(roomId, participants).Result;
        }

        /// <inheritdoc />
        public async Task<Room> GetOrCreateP2PRoom(Guid callerId, Guid calleeId)
        {
            return await this.roomServiceClient.GetOrCreateP2PRoomAsync(callerId, calleeId);
        }

        /// <inheritdoc />
        public async Task<Room> GetGroupRoom(Guid? callerId, Guid roomId)
        {
            var room = await this.roomServiceClient.GetAsync(roomId);
            // A missing room and a P2P room both give null, so callers cannot tell the two cases
            // apart.
            if (room == null || room.IsP2P)
            {
                return null;
            }

            // A null caller means no access check at all; PublishRoomParticipants relies on this.
            if (!callerId.HasValue)
            {
                return room;
            }

            var participantIds = room.Participants.Select(p => p.UserId);

            // The || operator evaluates in order, so the remote profile lookup runs only for a
            // caller who is neither owner nor participant. For example, an outsider gets the room
            // only if its profile has AllowPublicJoin set to true.
            bool hasAccess = room.OwnerId == callerId ||
                participantIds.Any(participant => callerId.Value == participant) || 
                await this.IsRoomAccessible(room);

            return hasAccess ? room : null;
        }

        /// <inheritdoc />
        public async Task<bool> CloseRoom(Guid roomId)
        {
            return await this.roomServiceClient.RemoveAsync(roomId);
        }

        /// <inheritdoc />
        public async Task InviteRoomParticipants(Guid roomId, IEnumerable<Guid> participants)
        {
            var chatInviteEvent = new ChatInviteEvent
            {
                RoomId = roomId,
            };

            // The event carries only the room ID and goes to the given user IDs; the list is not
            // checked against the room's members.
            await this.connectionManager.SendEventToPeersAsyncByUserId("CHAT_INVITE", participants, chatInviteEvent);
        }

        /// <inheritdoc />
        public async Task HandleRoomRemoved(Guid roomId, CancellationToken cancellationToken)
        {
            // The cancellation token is passed through, so the archive move can be cancelled by
            // the caller.
            await this.chatServiceDataProvider.MoveToArchive(roomId, cancellationToken);
        }

        /// <inheritdoc />
        public async Task PublishRoomParticipants(Guid roomId)
        {
            // The default of Guid? is null, which skips the access check; only a missing or P2P
            // room leads to the error below.
            var room = await this.GetGroupRoom(default, roomId);

            if (room == null)
            {
                this.logger.LogError("PublishRoomParticipants(): failed to get room with ID {RoomId}", roomId);
                
                return;
            }

            // The same ID list is both the event payload and the recipient list. The owner is
            // included only if also listed as a participant.
            var participants = room.Participants.Select(participant => participant.UserId).ToList();
            
            var chatRoomUsersEvent = new ChatRoomUsersEvent
            {
                RoomId = room.Id,
                Participants = participants,
            };

            await this.connectionManager.SendEventToPeersAsyncByUserId(
                "CHAT_ROOM_USERS",
                participants,
                chatRoomUsersEvent);
        }

        /// <summary>
        /// Determines if the specified room is publicly accessible by checking its profile settings.
        /// </summary>
        /// <param name="room">Chat room instance.</param>
        /// <returns>The resulting value.</returns>
        private async Task<bool> IsRoomAccessible(Room room)
        {
            // Without a profile ID the room counts as private, and no remote call is made.
            if (!room.Configurations.RoomProfileId.HasValue)
            {
                return false;
            }

            var profile = await this.roomServiceClient.GetProfileByIdAsync(room.Configurations.RoomProfileId.Value);

            // A profile that cannot be found is treated as not allowing public join.
            return profile != null && profile.AllowPublicJoin;
        }
    }
}
