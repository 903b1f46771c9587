/*
 * Converts room records between the database rows, the service's Room contract and the pub/sub
 * RoomContract and participant types. The single-row ToContract takes participant ids as a
 * separate list, while the collection overload expects one row per room and participant pair and
 * folds those rows by room id. ToDataModel goes the other way but writes no participants.
 * ToRoomContract and ToRoom copy the scalar fields and route participants through the two
 * participant helpers at the end; neither copies Configurations.
 */
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;
using Contracts = Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Implementation.DataAccess;

/// <summary>
/// Provides conversion between <see cref="RoomData"/> and <see cref="Contracts.Room"/>.
/// </summary>
public static class RoomDataConverter
{
    /// <summary>
    /// Convert <see cref="RoomData"/> to <see cref="Contracts.Room"/>.
    /// </summary>
    /// <param name="roomData"><see cref="RoomData"/> value.</param>
    /// <param name="participantsData">Room participants data.</param>
    /// <returns><see cref="Contracts.Room"/>.</returns>

    public static Contracts.Room? ToContract(this RoomData? roomData, IEnumerable<Guid>? participantsData = null)
    {
        // A null row yields a null room, so a lookup that found nothing can be passed straight
        // through.
        if (roomData == null)
            return null;

        // With no participant ids passed, Participants stays null rather than becoming an empty
        // list, while an empty sequence gives an empty list; each id, duplicates included, becomes
        // one RoomParticipant.
        var participants = participantsData?.Select(p => new RoomParticipant { UserId = p }).ToList();

        // A null RoomType in the row becomes the enum value 0 through GetValueOrDefault, whereas a
        // null SupportChannel stays null; both casts are unchecked, so a stored integer with no
        // matching enum member passes through as that raw value.
        return new Contracts.Room
        {
            Id = roomData.Id,
            Name = roomData.Name,
            RoomType = (Share.Model.Room.RoomType)roomData.RoomType.GetValueOrDefault(),
            OwnerId = roomData.OwnerId,
            CreationTime = roomData.CreationTime,
            Participants = participants,
            Configurations = new Share.Model.Configuration.RoomConfigurations
            {
                CallProfileId = roomData.CallProfileId,
                ChatProfileId = roomData.ChatProfileId,
                RoomProfileId = roomData.RoomProfileId
            },
            SupportChannel = (Share.Model.SupportRequest.SupportChannel?)roomData.SupportChannel
        };
    }

    /// <summary>
    /// Convert <see cref="RoomData"/> collection to a collection of <see cref="Contracts.Room"/>.
    /// </summary>
    /// <param name="roomData">A <see cref="RoomData"/> collection.</param>
    /// <returns>A <see cref="Contracts.Room"/> collection.</returns>

    public static IEnumerable<Contracts.Room>? ToContract(this IEnumerable<RoomDataExt>? roomData)
        => roomData == null ? null : roomData.GroupBy(r => r.Id).Select(g => {
            // Every row in a group repeats the room's own columns, so the first row supplies them
            // and the room columns of the other rows are not read.
            RoomDataExt? firstRoom = g.FirstOrDefault();
            if (firstRoom is null)
                return null;

            // Rows with a null ParticipantId are dropped, so a room whose only row has no
            // participant gets an empty list, not null. Example: rows (A,u1), (A,u2), (B,null)
            // give room A with two participants and room B with none, in order of each id's first
            // appearance.
            var participants = g.Where(r => r.ParticipantId is not null).Select(r => new RoomParticipant { UserId = r.ParticipantId!.Value }).ToList();

            // Same field mapping as the single-row overload, including RoomType 0 for a null
            // value; ToList then runs the grouping once.
            return new Contracts.Room
            {
                Id = firstRoom.Id,
                Name = firstRoom.Name,
                RoomType = (Share.Model.Room.RoomType)firstRoom.RoomType.GetValueOrDefault(),
                OwnerId = firstRoom.OwnerId,
                CreationTime = firstRoom.CreationTime,
                Participants = participants,
                Configurations = new Share.Model.Configuration.RoomConfigurations
                {
                    CallProfileId = firstRoom.CallProfileId,
                    ChatProfileId = firstRoom.ChatProfileId,
                    RoomProfileId = firstRoom.RoomProfileId
                },
                SupportChannel = (Share.Model.SupportRequest.SupportChannel?)firstRoom.SupportChannel
            };
        }).ToList()!;

    /// <summary>
    /// Convert <see cref="Contracts.Room"/> to <see cref="RoomData"/>.
    /// </summary>
    /// <param name="room"><see cref="Contracts.Room"/> value.</param>
    /// <returns><see cref="RoomData"/>.</returns>

    public static RoomData? ToDataModel(this Contracts.Room? room)
    {
        // Null in gives null out, matching the reverse conversion.
        if (room is null)
            return null;

        // Participants are not carried into the row, and a null Configurations leaves all three
        // profile ids null.
        return new RoomData
        {
            Id = room.Id,
            Name = room.Name,
            RoomType = (int)room.RoomType,
            OwnerId = room.OwnerId,
            CreationTime = room.CreationTime,
            RoomProfileId = room.Configurations?.RoomProfileId,
            CallProfileId = room.Configurations?.CallProfileId,
            ChatProfileId = room.Configurations?.ChatProfileId,
            SupportChannel = (int?)room.SupportChannel
        };
    }

    /// <summary>
    /// Convert <see cref="Contracts.Room"/> to <see cref="RoomContract"/>.
    /// </summary>
    /// <param name="room"><see cref="Contracts.Room"/> value.</param>
    /// <returns><see cref="RoomContract"/>.</returns>
    public static RoomContract ToRoomContract(this Contracts.Room room)
        => new()
        {
            Id = room.Id,
            Name = room.Name,
            RoomType = room.RoomType,
            OwnerId = room.OwnerId,
            CreationTime = room.CreationTime,
            SupportChannel = room.SupportChannel,
            Participants = ToParticipantsContract(room.Participants)!,
        };

    /// <summary>
    /// Convert <see cref="RoomContract"/> to <see cref="Contracts.Room"/>.
    /// </summary>
    /// <param name="room"><see cref="RoomContract"/> value.</param>
    /// <returns><see cref="Contracts.Room"/>.</returns>
    public static Contracts.Room ToRoom(this RoomContract room)
        => new()
        {
            Id = room.Id,
            Name = room.Name,
            RoomType = room.RoomType,
            OwnerId = room.OwnerId,
            CreationTime = room.CreationTime,
            SupportChannel = room.SupportChannel,
            Participants = ToParticipants(room.Participants)!,
        };

    /// <summary>
    /// Convert <see cref="Contracts.RoomParticipant"/> to <see cref="Share.PubSub.Contract.Events.RoomParticipant"/>.
    /// </summary>
    /// <param name="participants"><see cref="Contracts.RoomParticipant"/> value.</param>
    /// <returns><see cref="Share.PubSub.Contract.Events.RoomParticipant"/>.</returns>
    public static List<Share.PubSub.Contract.Events.RoomParticipant>? ToParticipantsContract(IList<Contracts.RoomParticipant>? participants)
        => participants?.Select(participant => new Share.PubSub.Contract.Events.RoomParticipant()
        {
            UserId = participant.UserId
        })?.ToList();

    /// <summary>
    /// Convert  <see cref="Share.PubSub.Contract.Events.RoomParticipant"/> to <see cref="Contracts.RoomParticipant"/>.
    /// </summary>
    /// <param name="participants"><see cref="Share.PubSub.Contract.Events.RoomParticipant"/> value.</param>
    /// <returns><see cref="Contracts.RoomParticipant"/>.</returns>
    public static List<Contracts.RoomParticipant>? ToParticipants(IEnumerable<Share.PubSub.Contract.Events.RoomParticipant>? participants)
        => participants?.Select(participant => new Contracts.RoomParticipant()
        {
            UserId = participant.UserId
        })?.ToList();
}
