using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.Share.Model.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using RoomParticipant = Dratavo.Mellerex.Share.PubSub.Contract.Events.RoomParticipant;

namespace Dratavo.Mellerex.RoomService.Implementation.DataAccess;

/// <summary>
/// This class contains extension methods for converting between <see cref="RoomData"/> data access layer model,
/// external contract models <see cref="Share.Model.UniversalMessages.Room.RoomContract"/> and service layer models <see cref="Room "/>.
/// </summary>
public static class RoomDataConverter
{
    /// <summary>
    /// Converts a <see cref="RoomData"/> data access layer model to a <see cref="Room"/> service layer model.
    /// Optionally includes participants.
    /// </summary>
    /// <param name="roomData">The room data access layer model.</param>
    /// <param name="participantsData">The list of participant user ids.</param>
    /// <returns>The room service layer model.</returns>
    public static Room? ToContract(this RoomData? roomData, IEnumerable<Guid>? participantsData = null)
    {
        if (roomData is null) return null;

        var participants = participantsData?.Select(p => new Common.Contracts.RoomParticipant { UserId = p }).ToList();

        return new Room
        {
            Id = roomData.Id,
            Name = roomData.Name,
            RoomType = (Share.Model.Room.RoomType?)roomData.RoomType ?? default,
            OwnerId = roomData.OwnerId,
            IsP2P = roomData.IsP2P,
            CreationTime = roomData.CreationTime,
            Participants = participants,
            Configurations = new RoomConfigurations()
            {
                CallProfileId = roomData.CallProfileId,
                ChatProfileId = roomData.ChatProfileId,
                RoomProfileId = roomData.RoomProfileId,
            },
            SupportChannel = (Share.Model.SupportRequest.SupportChannel?)roomData.SupportChannel
        };
    }

    /// <summary>
    /// The room IEnumerable extension method converts a <see cref="RoomDataExt"/> IEnumerable to a <see cref="Room"/> IEnumerable.
    /// This list may be trimmed.
    /// </summary>
    /// <param name="roomData">The IEnumerable room's data.</param>
    /// <returns>The Room collection model.</returns>
    public static IEnumerable<Room>? ToContract(this IEnumerable<RoomDataExt>? roomData)
    {
        if (roomData is null) return null;

        var roomDictionary = roomData.GroupBy(r => r.Id);

        var roomList = roomDictionary.Select(g =>
        {
            var firstRoom = g.FirstOrDefault();
            if (firstRoom is null) return null;

            var participants = g.Where(r => r.ParticipantId.HasValue)
                                   .Select(r => new Common.Contracts.RoomParticipant { UserId = r.ParticipantId!.Value })
                                   .ToList();

            return new Room
            {
                Id = firstRoom.Id,
                Name = firstRoom.Name,
                RoomType = (Share.Model.Room.RoomType?)firstRoom.RoomType ?? default,
                OwnerId = firstRoom.OwnerId,
                IsP2P = firstRoom.IsP2P,
                CreationTime = firstRoom.CreationTime,
                Participants = participants,
                Configurations = new RoomConfigurations()
                {
                    CallProfileId = firstRoom.CallProfileId,
                    ChatProfileId = firstRoom.ChatProfileId,
                    RoomProfileId = firstRoom.RoomProfileId,
                },
                SupportChannel = (Share.Model.SupportRequest.SupportChannel?)firstRoom.SupportChannel
            };
        }).ToList();

        return roomList;
    }

    /// <summary>
    /// Converts a <see cref="Room"/> contract to a <see cref="RoomData"/> data model.
    /// </summary>
    /// <param name="room">The room contract.</param>
    /// <returns>A <see cref="RoomData"/> object.</returns>
    public static RoomData ToDataModel(this Room room) => room == null ? null! :
        new RoomData
        {
            Id = room.Id,
            Name = room.Name,
            RoomType = (int)room.RoomType,
            OwnerId = room.OwnerId,
            IsP2P = room.IsP2P,
            CreationTime = room.CreationTime,
            RoomProfileId = room.Configurations?.RoomProfileId,
            CallProfileId = room.Configurations?.CallProfileId,
            ChatProfileId = room.Configurations?.ChatProfileId,
            SupportChannel = (int?)room.SupportChannel
        };

    /// <summary>
    /// Converts a room service model to a Room contract model for response.
    /// </summary>
    /// <param name="room">This represents the service layer room model.</param>
    /// <returns> returns a room contract model containing the fields. </returns>
    public static Share.Model.UniversalMessages.Room.RoomContract ToRoomContract(this Room room) =>
        new()
        {
            Id = room.Id,
            Name = room.Name,
            RoomType = room.RoomType,
            OwnerId = room.OwnerId,
            CreationTime = room.CreationTime,
            SupportChannel = room.SupportChannel,
            Participants = ToParticipantsContract(room.Participants)
        };

    /// <summary>
    /// Converts a Room contract request model to a room service model.
    /// </summary>
    /// <param name="room">This represents the room contract model for requests.</param>
    /// <returns>Returns mapped values against the room service model.</returns>
    public static Room ToRoom(this Share.Model.UniversalMessages.Room.RoomContract room) =>
        new()
        {
            Id = room.Id,
            Name = room.Name,
            RoomType = room.RoomType,
            OwnerId = room.OwnerId,
            IsP2P = false,
            CreationTime = room.CreationTime,
            SupportChannel = room.SupportChannel,
            Participants = ToParticipants(room.Participants),
        };

    /// <summary>
    /// Converts a participant's service model to participant's contract model.
    /// </summary>
    /// <param name="participants">
    /// This represents the room participant service model.
    /// </param>
    /// <returns>the mapped values against CreateRoom contract model.</returns>
    public static List<RoomParticipant>? ToParticipantsContract(IList<Common.Contracts.RoomParticipant>? participants) =>
            participants?.Select(participant => new RoomParticipant
            {
                UserId = participant.UserId
            }).ToList();

    /// <summary>
    /// Converts a participant's contract model to participant's service model.
    /// </summary>
    /// <param name="participants">
    /// This represents the room participant contract model.
    /// </param>
    /// <returns>the mapped values against CreateRoom contract model.</returns>
    public static List<Common.Contracts.RoomParticipant>? ToParticipants(IEnumerable<RoomParticipant>? participants) =>
           participants?.Select(participant => new Common.Contracts.RoomParticipant
           {
               UserId = participant.UserId
           }).ToList();
}
