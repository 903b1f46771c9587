/*
 * Builds a task that finishes once every given participant has been seen joining the given room.
 * It does this by filtering the join subject that NotifyUserJoined feeds, so only joins reported
 * after the task is created are seen.
 */
namespace Dratavo.Mellerex.RoomService.Implementation.Services;

using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using ParticipantJoinEvent = Dratavo.Mellerex.Share.PubSub.Contract.Events.ParticipantJoinedEvent;
using RoomParticipant = Dratavo.Mellerex.RoomService.Common.Contracts.RoomParticipant;

public partial class RoomService
{
    /// <summary>
    /// CombineLatest emits only after each participant's filtered stream has produced an event, and
    /// Take(1) then ends the sequence on that first full set.
    /// </summary>
    private Task<IList<ParticipantJoinEvent>> CreateRoomParticipantsJoinTask(Guid roomId, IEnumerable<RoomParticipant> participants) => participants
        .Select(p =>
        {
            // The Select is lazy, so this log and the filter run when ToTask subscribes.
            RoomServiceLog.LogWaitingParticipantToJoin(_logger, p.UserId, roomId);
            return _participantJoinedSubject.Where(evt => evt.UserId == p.UserId && evt.RoomId == roomId);
        })
        .CombineLatest()
        .Take(1)
        .ToTask();
}
